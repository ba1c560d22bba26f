/*
 * Provides two small fixed-size caches, one for textures and one for images, and a layer that maps
 * raw device input onto numbered logical inputs. Each cache keeps a running counter: a name that
 * is already cached is returned with its stamp refreshed, and a miss reloads the slot with the
 * oldest stamp. For input, CTooInterface owns one CInputData per logical input, and each
 * CInputData holds the flags and the CInputCombination of buttons and axes that trigger it. Calls
 * must run in order: bind with SetInputData or SetDefaultKeys, then FinalInit to build the
 * per-context usage tables and bitmasks, then Process once per frame, then read GetState,
 * GetImpulse or GetDeltaState. An interface built with a twin shares the twin's button and axis
 * arrays instead of polling the device itself.
 */
using UnityEngine;

#region Sources

/// <summary>
/// Fixed-capacity texture cache that evicts the slot with the lowest run stamp when a file name is
/// not found.
/// </summary>
public class CTextureCache
{
    /// <summary>
    /// One slot of the cache; m_IsAsset is kept so that the matching release mode is passed to
    /// CToo.Free on eviction or Uninit.
    /// </summary>
    public class CCache
    {
        #region Var

        public Texture2D    m_Texture;
        public string       m_FileName;
        /// <summary>
        /// Value of the owner's counter at the slot's last use. Higher means more recent, and 0
        /// means the slot has never been filled.
        /// </summary>
        public int          m_RunFlag;
        public bool         m_IsAsset;

        #endregion
        #region Method

        public CCache() {}

        #endregion
    }

    #region Var

    /// <summary>
    /// The slots. Their number is fixed at construction and never grows.
    /// </summary>
    public CCache[] m_Cache;
    /// <summary>
    /// Incremented before every stamp, so each hit or load gets a larger value than all earlier
    /// ones.
    /// </summary>
    public int m_RunFlag;

    #endregion
    #region Method

    /// <summary>
    /// Nb sets the slot count and defaults to six. Load indexes slot 0 unconditionally, so Nb must
    /// be at least 1.
    /// </summary>
    public CTextureCache(int Nb = 6)
    {
        m_Cache = CArray.New<CCache>(Nb);
    }

    /// <summary>
    /// Frees every slot's texture and drops the array. A second call does nothing because of the
    /// null check.
    /// </summary>
    public void Uninit()
    {
        if (m_Cache != null)
        {
            for (int i = 0; i < m_Cache.Length; ++i)
            {
                CCache Cache = m_Cache[i];
                CToo.Free(ref Cache.m_Texture, Cache.m_IsAsset);
            }
            m_Cache = null;
        }
    }

    /// <summary>
    /// Scans all slots in one pass, returning at the first name match and otherwise tracking the
    /// slot with the smallest stamp. Example: with stamps [5, 2, 7] and no match, slot 1 is freed
    /// and reloaded, and it gets stamp 8.
    /// </summary>
    public Texture2D Load(string FileName, bool Needed)
    {
        // Index of the least recently used slot seen so far. It starts at slot 0, and the strict
        // comparison below keeps the earliest slot on ties, so empty slots fill in order 0, 1, 2
        // and so on.
        int MinRunFlag = 0;
        for (int i = 0; i < m_Cache.Length; ++i)
        {
            CCache Cache = m_Cache[i];
            // A hit only refreshes the stamp, and nothing is reloaded.
            if (Cache.m_FileName == FileName)
            {
                Cache.m_RunFlag = ++(m_RunFlag);
                return Cache.m_Texture;
            }

            // Only slots before a match are compared, but that does not matter because a match
            // returns before MinRunFlag is used.
            if (Cache.m_RunFlag < m_Cache[MinRunFlag].m_RunFlag)
                MinRunFlag = i;
        }

        // The old texture is released before its reference is overwritten, with the asset flag it
        // was loaded with.
        CCache UseCache = m_Cache[MinRunFlag];
        CToo.Free(ref UseCache.m_Texture, UseCache.m_IsAsset);

        // The asset flag is read right after the load because CTooFile reports it through a static
        // field that the next load will overwrite.
        UseCache.m_Texture = CTooFile.LoadTexture(FileName, Needed, false, true);
        UseCache.m_IsAsset = CTooFile.m_LastFileIsAnAsset;
        UseCache.m_FileName = FileName;
        UseCache.m_RunFlag = ++(m_RunFlag);
        return UseCache.m_Texture;
    }

    #endregion
}

/// <summary>
/// Same least-recently-used scheme as CTextureCache, but it stores CImage objects and releases them
/// through CImage.Release.
/// </summary>
public class CImageCache
{
    public class CCache
    {
        #region Var

        public CImage   m_Image;
        public string   m_Name;
        public int      m_RunFlag;

        #endregion
        #region Method

        public CCache() {}

        #endregion
    }

    #region Var

    public CCache[] m_Cache;
    public int m_RunFlag;

    #endregion
    #region Method

    /// <summary>
    /// Default of six slots. At least one slot is needed because Load starts from slot 0.
    /// </summary>
    public CImageCache(int Nb = 6)
    {
        m_Cache = CArray.NewCImageCacheCCache(Nb);
    }

    /// <summary>
    /// Releases every image that is present and drops the slot array.
    /// </summary>
    public void Uninit()
    {
        if (m_Cache != null)
        {
            for (int i = 0; i < m_Cache.Length; ++i)
            {
                if (m_Cache[i].m_Image != null)
                    m_Cache[i].m_Image.Release();
            }
            m_Cache = null;
        }
    }

    public CImage Load(string Name) { return Load(Name, true); }

    /// <summary>
    /// Returns the cached image on a name hit after restamping it. Otherwise the slot with the
    /// smallest stamp is released and refilled through CImage.Get, and Needed is passed through to
    /// that call.
    /// </summary>
    public CImage Load(string Name, bool Needed)
    {
        int MinRunFlag = 0;
        for (int i = 0; i < m_Cache.Length; ++i)
        {
            CCache Cache = m_Cache[i];
            if (Cache.m_Name == Name)
            {
                Cache.m_RunFlag = ++(m_RunFlag);
                return Cache.m_Image;
            }

            if (Cache.m_RunFlag < m_Cache[MinRunFlag].m_RunFlag)
                MinRunFlag = i;
        }

        // The earliest slot with the lowest stamp is reused, so empty slots are filled in index
        // order.
        CCache UseCache = m_Cache[MinRunFlag];
        if (UseCache.m_Image != null)
            UseCache.m_Image.Release();
        UseCache.m_Image = CImage.Get(Name, Needed);
        UseCache.m_Name = Name;
        UseCache.m_RunFlag = ++(m_RunFlag);
        return UseCache.m_Image;
    }

    #endregion
}

/// <summary>
/// Describes what triggers one logical input: a list of buttons and a list of signed axes, plus the
/// masks that CTooInterface.FinalInit derives from them.
/// </summary>
public class CInputCombination
{
    #region Var

    /// <summary>
    /// Absolute KeyCode values. SetButton stores a raw device-relative index, and
    /// CTooInterface.SetInputData then adds the device's first button code to it.
    /// </summary>
    public int[]    m_Button;
    /// <summary>
    /// Each entry is the axis index plus one, negated for the negative direction. Readers decode it
    /// with Mathf.Abs(value) - 1.
    /// </summary>
    public int[]    m_Axis;
    /// <summary>
    /// Built by FinalInit: bit (i % 32) of word i / 32 is set for each device-relative button index
    /// i. Buttons of independent inputs are left out.
    /// </summary>
    public int[]    m_ButtonFlag;
    public int      m_AxisFlag;
    /// <summary>
    /// The same button bits limited to indices 0 to 63 in one long. Process compares it for
    /// non-keyboard devices.
    /// </summary>
    public long     m_FewButtonFlag;

    #endregion
    #region Method

    public CInputCombination() {}

    public CInputCombination(KeyCode Key)
    {
        Set(Key);
    }

    public CInputCombination(int ButtonIndex)
    {
        SetButton(ButtonIndex);
    }

    public CInputCombination(int AxisIndex, bool Negative)
    {
        SetAxis(AxisIndex, Negative);
    }

    public void Set(KeyCode Key)
    {
        m_Button = new int[1] { (int)Key };
    }

    public void SetButton(int Button)
    {
        m_Button = new int[1] { Button };
    }

    /// <summary>
    /// Stores a single signed axis and replaces any earlier axis list.
    /// </summary>
    public void SetAxis(int Axis, bool Negative)
    {
        // The shift by one lets axis 0 carry a sign. Axis 0 negative is stored as -1, and axis 2
        // positive as 3.
        ++Axis;
        m_Axis = new int[1] { Negative ? -Axis : Axis };
    }

    #endregion
}

/// <summary>
/// State and configuration of one logical input: its flags, its binding, the context it belongs to,
/// and the values Process writes every frame.
/// </summary>
public class CInputData
{
    public enum EType
    {
        // Axis or Nothing
        e_Nothing,

        // Button
        e_Button,

        // Axis neg
        e_BinAxeNeg,

        // Axis pos
        e_BinAxePos,

        // Analog neg
        e_AnalogAxeNeg,

        // Analog pos
        e_AnalogAxePos,

        // Analog
        e_AnalogAxe
    }

    /// <summary>
    /// Each value equals State * 2 + PrevState, which is how GetDeltaState builds it. For example,
    /// a state of 1 and a previous state of 0 give 2, es_Pushed.
    /// </summary>
    public enum EDeltaState
    {
        // State: 0, PreviousState: 1
        es_Released = 1,

        es_Unpress = 0,

        // State: 1, PreviousState: 0
        es_Pushed = 2,

        es_Press = 3
    }

    /// <summary>
    /// Bit flags combined with |. Set adds flags and Clear removes them, and Is is true when any of
    /// the tested bits is present.
    /// </summary>
    [System.Flags]
    public enum EFlag
    {
        // The input data we be interpreted as a direction and can't be analog
        e_Direction                 = 1 << 0,

        // The input data can be analog (the impulse length when pressing the button/the amplitude of the change), but input should accept to not be full press/full pos
        e_CanBeAnalog               = 1 << 1,

        // Don't care about the other axis/buttons, only take the one's that are important
        e_Independant               = 1 << 2,

        // If the alt key is pressed, and it's what's necessary to use the shortcut : don't use it
        e_PreventAlmostActivated    = 1 << 3,

        // Use e_Independant vs other Independant key too (for direction)
        e_CanUseIndependant         = 1 << 4,

        // Can ignore this input when other multiple input should use the same key (ex: when double-deufying, deufy button just not deufy the second time)
        e_CanIgnore                 = 1 << 5,

        // Used when e_CanIgnore, telling if currently being ignored or not
        e_UsingIgnorable            = 1 << 6
    }

    #region Var

    public int              m_State;            //< -1, 0, 1
    public int              m_PrevState;        //< -1, 0, 1
    /// <summary>
    /// Number of extra axes or buttons that are active but not part of this binding. Process resets
    /// it to 0 every frame and sets it only when the input is almost activated.
    /// </summary>
    public int              m_ActivationDistance;
    /// <summary>
    /// Index into CTooInterface.m_Context. It selects which usage table and masks this input is
    /// checked against.
    /// </summary>
    public int              m_Context;
    /// <summary>
    /// Strength written by Process. It is 1 for digital activation, and for analog axis inputs it
    /// is the axis value with its sign flipped for negative bindings.
    /// </summary>
    public float            m_Impulse;
    /// <summary>
    /// True when the input matched but other used controls were also active within the tolerated
    /// distance. GetState then reports 0 unless the caller opts in.
    /// </summary>
    public bool             m_AlmostActivated;
    public EFlag            m_Flag;
    public CInputCombination m_Combination;

    #endregion
    #region Method
    #region Main

    /// <summary>
    /// Starts from no flags and adds Flag, so e_Independant also brings e_CanUseIndependant.
    /// </summary>
    public CInputData(EFlag Flag = 0)
    {
        Set(Flag);
    }

    public CInputData(KeyCode Key, EFlag Flag = 0)
    {
        Set(Flag);
        m_Combination = new CInputCombination(Key);
    }

    public bool Is(EFlag Flag)
    {
        return (m_Flag & Flag) != 0;
    }

    /// <summary>
    /// Flags are only added, never replaced. Setting e_Independant also sets e_CanUseIndependant,
    /// while Clear(e_Independant) leaves e_CanUseIndependant in place.
    /// </summary>
    public void Set(EFlag Flag)
    {
        m_Flag |= Flag;
        if ((Flag & EFlag.e_Independant) != 0)
            m_Flag |= EFlag.e_CanUseIndependant;
    }

    public void Clear(EFlag Flag)
    {
        m_Flag &= ~Flag;
    }

    #endregion
    #region State

    /// <summary>
    /// Compares against absolute KeyCode values, which works once SetInputData has offset relative
    /// button indices. Inputs bound only to axes return false.
    /// </summary>
    public bool IsUsing(KeyCode Key)
    {
        if (m_Combination.m_Button != null)
        {
            for (int i = 0; i < m_Combination.m_Button.Length; ++i)
            {
                if (m_Combination.m_Button[i] == (int)Key)
                    return true;
            }
        }
        return false;
    }

    #endregion
    #endregion
}

/// <summary>
/// Per-device input mapper for the mouse, a keyboard or a joystick. It polls raw state, builds
/// per-context bitmasks of active controls, and resolves each logical input's state, impulse and
/// almost-activated status.
/// </summary>
public class CTooInterface
{
    /// <summary>
    /// The order matters. Process uses "&lt; e_Used" to skip e_NotUsed and e_UsedByIndependant,
    /// while e_UsedByIgnorable and the directional values count as used.
    /// </summary>
    public enum EInputUse
    {
        e_NotUsed,

        // Use by a button independant of a direction
        e_UsedByIndependant,

        // used and not an analog
        e_Used,

        e_UsedByIgnorable,

        // used to put positive analog value
        e_UsedPositive,

        // used to put negative analog value
        e_UsedNegative,

        // used to put both analog value
        e_UsedBoth
    }

    public enum EType
    {
        e_Mouse,
        e_Keyboard,
        e_Joystick
    }

    /// <summary>
    /// Per-context usage tables built by FinalInit and per-frame masks rebuilt by Process. Inputs
    /// in different contexts do not see each other's bindings when almost-activation is measured.
    /// </summary>
    public class CContext
    {
        #region Var

        /// <summary>
        /// One entry per axis, recording whether independent or directional bindings in this
        /// context use that axis.
        /// </summary>
        public EInputUse[]  m_AxisUse;
        public EInputUse[]  m_ButtonUse;
        /// <summary>
        /// Held buttons that are used in this context and not reserved by an independent input,
        /// packed 32 per int for the keyboard.
        /// </summary>
        public int[]        m_ButtonFlag;
        /// <summary>
        /// Like m_ButtonFlag, but buttons used by ignorable inputs are left out.
        /// </summary>
        public int[]        m_ButtonFlagWithoutIgnorable;
        /// <summary>
        /// Every held button that is used in this context, independent ones included.
        /// </summary>
        public int[]        m_AllButtonFlag;
        /// <summary>
        /// Axes beyond the dead zone that are not reserved by an independent input. m_AllAxisFlag
        /// includes those reserved ones too.
        /// </summary>
        public long         m_AxisFlag;
        public long         m_AllAxisFlag;
        public long         m_FewButtonFlag;
        public long         m_FewAllButtonFlag;
        /// <summary>
        /// The Few masks mirror the int-array masks as a single long, and they are filled instead
        /// of those arrays for non-keyboard devices.
        /// </summary>
        public long         m_FewButtonFlagWithoutIgnorable;
        public int          m_NbIgnorable;
        /// <summary>
        /// Device-relative indices of buttons bound by e_CanIgnore inputs. FinalInit refills it
        /// with -1 and resets the count, and it has room for eight entries.
        /// </summary>
        public int[]        m_Ignorable = new int[8];

        #endregion
        #region Method

        public CContext() {}

        #endregion
    }

    #region Var

    public bool             m_Available = true;
    public string           m_Name;
    public CInputData[]     m_Input;
    /// <summary>
    /// Axes count as active only when their absolute value is strictly above this. It also sets the
    /// threshold for axis-driven state.
    /// </summary>
    public float            m_DeadZone;
    public float            m_AimDeadZone = 0.5f;
    /// <summary>
    /// KeyCode of the device's first button. Button entries minus this value give indices into
    /// m_ButtonState. It stays at its default value for keyboards, so there the index equals the
    /// KeyCode.
    /// </summary>
    public KeyCode          m_FirstButtonIndex;
    public string[]         m_AxisName;
    public bool[]           m_ButtonState;
    public float[]          m_AxisValue;
    public CContext[]       m_Context;
    public EType            m_Type;
    public EInput           m_InputInterface;
    /// <summary>
    /// True after Process when at least one input that is neither directional nor independent was
    /// fully activated (not almost activated) this frame.
    /// </summary>
    public bool             m_SomethingActivated;

    /// <summary>
    /// When set, this interface reads the twin's button and axis arrays instead of polling the
    /// device.
    /// </summary>
    private CTooInterface   m_Twin;

    #endregion
    #region Method

    // Prevent duplication
    public CTooInterface(EInput Input, int NbInput = 14, int NbContext = 1, CTooInterface Twin = null)
    {
        m_InputInterface = Input;
        m_Input = new CInputData[NbInput];
        m_Twin = Twin;
        m_Context = CArray.New<CContext>(NbContext);
        // Sets up the device layout. The mouse gets two named axes and mouse buttons, a keyboard
        // gets 320 button slots and no axes, and every other EInput value is treated as a
        // joystick.
        switch (Input)
        {
            case EInput.e_Mouse:
                m_Type = EType.e_Mouse;
                m_AxisName = new string[2] { "Mouse X", "Mouse Y" };
                m_ButtonState = new bool[(int)EInButton.es_MaxMouseButtons];
                m_FirstButtonIndex = KeyCode.Mouse0;
                break;
            case EInput.e_Keyboard1:
            case EInput.e_Keyboard2:
                m_Type = EType.e_Keyboard;
                // With a twin, the button array is not allocated here because it is taken from the
                // twin below.
                if (m_Twin == null)
                    m_ButtonState = new bool[320];
                break;
            default:
                {
                    // Joystick number, counted from e_Joystick1.
                    int Index = Input - EInput.e_Joystick1;
                    m_Type = EType.e_Joystick;
                    if (m_Twin == null)
                    {
                        m_ButtonState = new bool[CGameSys.es_NbJoyButton];
                        // Joystick button codes are treated as consecutive blocks of
                        // es_NbJoyButton per joystick. For example, joystick index 1 starts
                        // es_NbJoyButton codes after Joystick1Button0.
                        m_FirstButtonIndex = KeyCode.Joystick1Button0 + Index * CGameSys.es_NbJoyButton;
                    }
                    m_AxisName = new string[CGameSys.es_NbJoystickAxis];
                    for (int i = 0; i < m_AxisName.Length; ++i)
                        m_AxisName[i] = CInput.GetJoyAxisName(Index, i);
                    break;
                }
        }
        // A twin shares these arrays by reference, so values polled by the twin's Process are
        // visible here without polling.
        if (Twin != null)
        {
            m_ButtonState = Twin.m_ButtonState;
            m_FirstButtonIndex = Twin.m_FirstButtonIndex;
            m_AxisValue = Twin.m_AxisValue;
        }
        else if (m_AxisName != null)
        {
            // Axis bits are tested with 32-bit int masks such as m_AxisFlag in CInputCombination,
            // which limits the number of axes.
            CAssert.Check(m_AxisName.Length <= 32, "Can't have more than 32 axis on a controller !");
            m_AxisValue = new float[m_AxisName.Length];
        }
    }

    /// <summary>
    /// Rebuilds every context's usage tables and every binding's masks from m_Input. It must run
    /// after bindings change and before Process, which indexes the arrays allocated here.
    /// </summary>
    public void FinalInit()
    {
        for (int i = 0; i < m_Context.Length; ++i)
        {
            CContext Ctx = m_Context[i];
            // Only devices with axes get an axis usage table. Existing arrays are cleared rather
            // than reallocated, so the method can be called again.
            if (m_AxisName != null)
            {
                if (Ctx.m_AxisUse == null)
                    Ctx.m_AxisUse = new EInputUse[m_AxisName.Length];
                else
                    CArray.Clear(Ctx.m_AxisUse);
            }
            // The mask arrays need ceil(buttons / 32) ints. For example, 320 keyboard buttons need
            // 10.
            if (Ctx.m_ButtonFlag == null)
            {
                Ctx.m_ButtonFlag = new int[(m_ButtonState.Length + 31) / 32];
                Ctx.m_AllButtonFlag = new int[Ctx.m_ButtonFlag.Length];
                Ctx.m_ButtonFlagWithoutIgnorable = new int[Ctx.m_ButtonFlag.Length];
                Ctx.m_ButtonUse = new EInputUse[m_ButtonState.Length];
            }
            else
                CArray.Clear(Ctx.m_ButtonUse);
            // The ignorable list is rebuilt from scratch by the input loop below.
            Ctx.m_NbIgnorable = 0;
            CArray.Fill(Ctx.m_Ignorable, -1);
        }
        // The result depends on input order. An input becomes e_UsingIgnorable only if a CanIgnore
        // input on the same button in the same context was processed earlier in m_Input.
        for (int i = 0; i < m_Input.Length; ++i)
        {
            CInputData Data = m_Input[i];
            if (Data != null)
            {
                CContext Ctx = m_Context[Data.m_Context];
                CInputCombination Combination = Data.m_Combination;
                // Cleared first so that a previous FinalInit does not leave this flag set.
                Data.Clear(CInputData.EFlag.e_UsingIgnorable);
                if (Combination.m_Button != null)
                {
                    if (Combination.m_ButtonFlag == null)
                        Combination.m_ButtonFlag = new int[(m_ButtonState.Length + 31) / 32];
                    else
                        CArray.Clear(Combination.m_ButtonFlag);
                    Combination.m_FewButtonFlag = 0;
                    for (int j = 0; j < Combination.m_Button.Length; ++j)
                    {
                        // Converts the absolute KeyCode back to a device-relative index for
                        // m_ButtonUse and the masks.
                        int BtnIndex = Combination.m_Button[j] - (int)m_FirstButtonIndex;
                        bool Independant = false;
                        // Independent inputs take priority. Their buttons are marked as such, and
                        // a later ignorable binding cannot downgrade that mark.
                        if (Data.Is(CInputData.EFlag.e_Independant))
                        {
                            Ctx.m_ButtonUse[BtnIndex] = EInputUse.e_UsedByIndependant;
                            Independant = true;
                        }
                        // Each button of an ignorable input is recorded in m_Ignorable, so Process
                        // can count held ignorable buttons for other inputs.
                        if (Data.Is(CInputData.EFlag.e_CanIgnore))
                        {
                            if (Ctx.m_ButtonUse[BtnIndex] != EInputUse.e_UsedByIndependant)
                                Ctx.m_ButtonUse[BtnIndex] = EInputUse.e_UsedByIgnorable;
                            Ctx.m_Ignorable[Ctx.m_NbIgnorable++] = BtnIndex;
                        }
                        else if (Ctx.m_ButtonUse[BtnIndex] == EInputUse.e_UsedByIgnorable)
                        {
                            // This input shares a button with an ignorable one, so Process
                            // compares it against the masks that include ignorable buttons.
                            Data.Set(CInputData.EFlag.e_UsingIgnorable);
                        }
                        // Any non-special use marks the button as used. Existing independent or
                        // ignorable marks are kept.
                        if (Ctx.m_ButtonUse[BtnIndex] == EInputUse.e_NotUsed)
                            Ctx.m_ButtonUse[BtnIndex] = EInputUse.e_Used;
                        // Independent buttons stay out of the combination mask because Process
                        // checks them directly through m_ButtonState.
                        if (!Independant)
                        {
                            Combination.m_ButtonFlag[BtnIndex / 32] |= 1 << (BtnIndex & 31);
                            if (BtnIndex < 64)
                                Combination.m_FewButtonFlag |= 1L << BtnIndex;
                        }
                    }
                }
                if (Combination.m_Axis != null)
                {
                    Combination.m_AxisFlag = 0;
                    for (int j = 0; j < Combination.m_Axis.Length; ++j)
                    {
                        // Decodes the signed, one-based axis entry. For example, -1 gives axis 0.
                        int AxisIndex = Mathf.Abs(Combination.m_Axis[j]) - 1;
                        Combination.m_AxisFlag |= 1 << AxisIndex;
                        if (Data.Is(CInputData.EFlag.e_Independant))
                            Ctx.m_AxisUse[AxisIndex] = EInputUse.e_UsedByIndependant;
                        else if (Ctx.m_AxisUse[AxisIndex] != EInputUse.e_UsedByIndependant)
                        {
                            // Opposite directions merge into e_UsedBoth. For example, axis 1 bound
                            // positive by one input and negative by another ends as e_UsedBoth,
                            // whatever the input order.
                            if (Combination.m_Axis[j] > 0)
                                Ctx.m_AxisUse[AxisIndex] = Ctx.m_AxisUse[AxisIndex] == EInputUse.e_UsedNegative || Ctx.m_AxisUse[AxisIndex] == EInputUse.e_UsedBoth ? EInputUse.e_UsedBoth : EInputUse.e_UsedPositive;
                            else
                                Ctx.m_AxisUse[AxisIndex] = Ctx.m_AxisUse[AxisIndex] == EInputUse.e_UsedPositive || Ctx.m_AxisUse[AxisIndex] == EInputUse.e_UsedBoth ? EInputUse.e_UsedBoth : EInputUse.e_UsedNegative;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Binds inputs 0 to 13 to a fixed key list in order. Existing inputs only have their button
    /// list replaced, and their flags, context and any axis binding remain.
    /// </summary>
    public void SetDefaultKeys()
    {
        // Absolute KeyCode values that are not offset by m_FirstButtonIndex, which matches
        // keyboards, where that index stays at its default.
        KeyCode[] FavoriteKey = new KeyCode[14]{
            KeyCode.Keypad8,
            KeyCode.Keypad5,
            KeyCode.Keypad4,
            KeyCode.Keypad6,
            KeyCode.A,
            KeyCode.S,
            KeyCode.D,
            KeyCode.F,
            KeyCode.Z,
            KeyCode.X,
            KeyCode.C,
            KeyCode.V,
            KeyCode.Return,
            KeyCode.Space
        };
        // Only as many keys as both arrays allow. For example, with 10 inputs only the first 10
        // keys are assigned.
        for (int i = 0; i < Mathf.Min(m_Input.Length, FavoriteKey.Length); ++i)
        {
            if (m_Input[i] != null)
            {
                m_Input[i].m_Combination.Set(FavoriteKey[i]);
            }
            else
            {
                m_Input[i] = new CInputData(FavoriteKey[i]);
            }
        }
    }

    /// <summary>
    /// Returns the position of AxisName in m_AxisName, or 0 with a warning when the device has no
    /// axes or the name is absent.
    /// </summary>
    public int GetAxisIndex(string AxisName)
    {
        if (m_AxisName == null)
        {
            Debug.LogWarningFormat("Interface {0} doesn't have any axis (asked for '{1}')\n", m_InputInterface, AxisName);
            // The fallback of 0 means an unknown name silently binds to the first axis after the
            // warning.
            return 0;
        }
        for (int i = 0; i < m_AxisName.Length; ++i)
        {
            if (m_AxisName[i] == AxisName)
                return i;
        }
        Debug.LogWarningFormat("Interface {0} doesn't have the axis '{1}'\n", m_InputInterface, AxisName);
        return 0;
    }

    // Don't use joystick/mouse/version
    public void SetInputData(int n, CInputCombination Combination, CInputData.EFlag Flag = 0, int Context = 0)
    {
        // Indices outside m_Input are ignored without error.
        if (n >= 0 && n < m_Input.Length)
        {
            if (m_Input[n] == null)
                m_Input[n] = new CInputData();
            // Directions are always allowed to be analog.
            if ((Flag & CInputData.EFlag.e_Direction) != 0)
                Flag |= CInputData.EFlag.e_CanBeAnalog;
            m_Input[n].Set(Flag);
            m_Input[n].m_Combination = Combination;
            m_Input[n].m_Context = Context;
            // The passed combination is modified in place: relative indices become absolute
            // KeyCodes. Passing the same combination object twice offsets it twice.
            if (Combination.m_Button != null)
            {
                for (int i = 0; i < Combination.m_Button.Length; ++i)
                    Combination.m_Button[i] += (int)m_FirstButtonIndex;
            }
        }
    }

    /// <summary>
    /// Binds input n to one named axis, which is resolved through GetAxisIndex, so an unknown name
    /// falls back to axis 0.
    /// </summary>
    public void SetInputData(int n, string AxisName, bool Negative = false, CInputData.EFlag Flag = 0, int Context = 0)
    {
        if (n >= 0 && n < m_Input.Length)
        {
            if (m_Input[n] == null)
                m_Input[n] = new CInputData();
            if ((Flag & CInputData.EFlag.e_Direction) != 0)
                Flag |= CInputData.EFlag.e_CanBeAnalog;
            m_Input[n].Set(Flag);
            m_Input[n].m_Combination = new CInputCombination(GetAxisIndex(AxisName), Negative);
            m_Input[n].m_Context = Context;
        }
    }

    /// <summary>
    /// Returns the state Process computed for input n. It returns 0 when n is out of range, the
    /// input is unbound, or the input is only almost activated and AllowAlmostActivated is false.
    /// </summary>
    public int GetState(int n, bool AllowAlmostActivated = false)
    {
        if (n >= 0 && n < m_Input.Length && m_Input[n] != null)
        {
            // Lets callers suppress an input while other used controls are also active, for
            // example a shortcut pressed with an extra key.
            if (!AllowAlmostActivated && m_Input[n].m_AlmostActivated)
                return 0;
            return m_Input[n].m_State;
        }
        return 0;
    }

    public float GetImpulse(int n)
    {
        if (n >= 0 && n < m_Input.Length && m_Input[n] != null)
        {
            return m_Input[n].m_Impulse;
        }
        return 0;
    }

    /// <summary>
    /// Out-of-range or unbound inputs report es_Unpress.
    /// </summary>
    public CInputData.EDeltaState GetDeltaState(int n)
    {
        if (n < 0 || n >= m_Input.Length)
            return CInputData.EDeltaState.es_Unpress;
        CInputData Input = m_Input[n];
        if (Input == null)
            return CInputData.EDeltaState.es_Unpress;
        CAssert.Check(Input.m_State == 0 || Input.m_State == 1);
        // For example, a state of 0 with a previous state of 1 gives (0 << 1) + 1 = 1,
        // es_Released.
        return (CInputData.EDeltaState)((Input.m_State << 1) + Input.m_PrevState);
    }

    /// <summary>
    /// Runs once per frame after FinalInit. It clears the context masks, fills them from the polled
    /// or twin-shared button and axis state, then resolves every bound input. It always returns
    /// true.
    /// </summary>
    public bool Process()
    {
        float Axis;

        // Clear flags
        for (int k = 0; k < m_Context.Length; ++k)
        {
            // The masks are rebuilt from nothing each frame, so releases need no special handling.
            CContext Ctx = m_Context[k];
            CArray.Clear(Ctx.m_ButtonFlag);
            CArray.Clear(Ctx.m_AllButtonFlag);
            CArray.Clear(Ctx.m_ButtonFlagWithoutIgnorable);
            Ctx.m_AxisFlag = Ctx.m_AllAxisFlag = 0;
            Ctx.m_FewButtonFlag = Ctx.m_FewAllButtonFlag = Ctx.m_FewButtonFlagWithoutIgnorable = 0;
        }
        // Non-keyboard devices use the single-long Few masks, and the keyboard uses the int-array
        // masks.
        m_SomethingActivated = false;

        // Fill flags
        bool Few = m_Type != EType.e_Keyboard;
        // Only an interface without a twin polls the device and writes m_ButtonState and
        // m_AxisValue. A twin reads what was last written there, so the polling interface must run
        // first in the frame for current values.
        if (m_Twin == null)
        {
            for (int i = m_ButtonState.Length, k = 0; k < i; ++k)
            {
                // AltGr is never polled, so its slot keeps its last value.
                if (m_Type == EType.e_Keyboard && k == (int)KeyCode.AltGr)
                    continue;
                m_ButtonState[k] = CInput.GetKey(m_FirstButtonIndex + k);
                if (m_ButtonState[k])
                {
                    for (int j = 0; j < m_Context.Length; ++j)
                    {
                        CContext Ctx = m_Context[j];
                        if (Ctx.m_ButtonUse[k] != EInputUse.e_NotUsed)
                        {
                            // Independent buttons go only into the All masks. Ignorable buttons
                            // are left out of the WithoutIgnorable masks.
                            if (Few)
                            {
                                if (Ctx.m_ButtonUse[k] != EInputUse.e_UsedByIndependant)
                                {
                                    Ctx.m_FewButtonFlag |= 1L << k;
                                    if (Ctx.m_ButtonUse[k] != EInputUse.e_UsedByIgnorable)
                                        Ctx.m_FewButtonFlagWithoutIgnorable |= 1L << k;
                                }
                                Ctx.m_FewAllButtonFlag |= 1L << k;
                            }
                            else
                            {
                                if (Ctx.m_ButtonUse[k] != EInputUse.e_UsedByIndependant)
                                {
                                    Ctx.m_ButtonFlag[k >> 5] |= 1 << (k & 31);
                                    if (Ctx.m_ButtonUse[k] != EInputUse.e_UsedByIgnorable)
                                        Ctx.m_ButtonFlagWithoutIgnorable[k >> 5] |= 1 << (k & 31);
                                }
                                Ctx.m_AllButtonFlag[k >> 5] |= 1 << (k & 31);
                            }
                        }
                    }
                }
            }

            if (m_AxisName != null)
            {
                for (int k = 0; k < m_AxisName.Length; ++k)
                {
                    // The polled value is stored for the twin and for the resolution step below,
                    // even when it is inside the dead zone.
                    Axis = m_AxisValue[k] = CInput.GetJoyAxis(m_AxisName[k]);
                    // Only axes strictly beyond the dead zone set context bits.
                    if (Mathf.Abs(Axis) > m_DeadZone)
                    {
                        for (int j = 0; j < m_Context.Length; ++j)
                        {
                            CContext Ctx = m_Context[j];
                            if (Ctx.m_AxisUse[k] != EInputUse.e_UsedByIndependant)
                                Ctx.m_AxisFlag |= 1L << k;
                            Ctx.m_AllAxisFlag |= 1L << k;
                        }
                    }
                }
            }
        }
        else
        {
            // Same mask building as the polling branch, but from the shared arrays without
            // touching the device.
            for (int i = m_ButtonState.Length, k = 0; k < i; ++k)
            {
                if (m_ButtonState[k])
                {
                    for (int j = 0; j < m_Context.Length; ++j)
                    {
                        CContext Ctx = m_Context[j];
                        if (Ctx.m_ButtonUse[k] != EInputUse.e_NotUsed)
                        {
                            if (Few)
                            {
                                if (Ctx.m_ButtonUse[k] != EInputUse.e_UsedByIndependant)
                                {
                                    Ctx.m_FewButtonFlag |= 1L << k;
                                    if (Ctx.m_ButtonUse[k] != EInputUse.e_UsedByIgnorable)
                                        Ctx.m_FewButtonFlagWithoutIgnorable |= 1L << k;
                                }
                                Ctx.m_FewAllButtonFlag |= 1L << k;
                            }
                            else
                            {
                                if (Ctx.m_ButtonUse[k] != EInputUse.e_UsedByIndependant)
                                {
                                    Ctx.m_ButtonFlag[k >> 5] |= 1 << (k & 31);
                                    if (Ctx.m_ButtonUse[k] != EInputUse.e_UsedByIgnorable)
                                        Ctx.m_ButtonFlagWithoutIgnorable[k >> 5] |= 1 << (k & 31);
                                }
                                Ctx.m_AllButtonFlag[k >> 5] |= 1 << (k & 31);
                            }
                        }
                    }
                }
            }

            if (m_AxisName != null)
            {
                for (int k = 0; k < m_AxisName.Length; ++k)
                {
                    // Reads the value last written by the twin's Process.
                    Axis = m_AxisValue[k];
                    if (Mathf.Abs(Axis) > m_DeadZone)
                    {
                        for (int j = 0; j < m_Context.Length; ++j)
                        {
                            CContext Ctx = m_Context[j];
                            if (Ctx.m_AxisUse[k] != EInputUse.e_UsedByIndependant)
                                Ctx.m_AxisFlag |= 1L << k;
                            Ctx.m_AllAxisFlag |= 1L << k;
                        }
                    }
                }
            }
        }

        // Activate input
        for (int i = 0; i < m_Input.Length; ++i)
        {
            // Unbound slots keep no state and are skipped.
            CInputData Data = m_Input[i];
            if (Data == null)
                continue;
            // The previous state is saved before the reset. This keeps GetDeltaState valid even
            // for inputs that are rejected below with continue, which leave state 0.
            Data.m_PrevState = Data.m_State;
            Data.m_State = 0;
            Data.m_Impulse = 0;
            Data.m_AlmostActivated = false;

            CInputCombination Combination = Data.m_Combination;
            CContext Ctx = m_Context[Data.m_Context];
            long Key = 0;
            // Inputs that may use independent controls see every active axis. For example, a
            // non-analog input on axes 0 and 1 is rejected unless both bits are in Axe.
            long Axe = Data.Is(CInputData.EFlag.e_CanUseIndependant) ? Ctx.m_AllAxisFlag : Ctx.m_AxisFlag;

            // No press whatsoever
            if (Combination.m_Axis != null && !Data.Is(CInputData.EFlag.e_CanBeAnalog) && (Combination.m_AxisFlag & Axe) != Combination.m_AxisFlag)
                continue;
            // One or more button are required
            if (Data.Is(CInputData.EFlag.e_Direction | CInputData.EFlag.e_Independant))
            {
                // Require all independant to be pushed, to be counted as pushed
                if (Combination.m_Button != null)
                {
                    // Directional and independent inputs need every listed button held, checked
                    // directly in m_ButtonState.
                    int j = 0;
                    for (; j < Combination.m_Button.Length; ++j)
                    {
                        if (!m_ButtonState[Combination.m_Button[j] - (int)m_FirstButtonIndex])
                            break;
                    }
                    if (j < Combination.m_Button.Length)
                        continue;
                }
            }
            // Required flags aren't all pushed
            else if (Combination.m_ButtonFlag != null)
            {
                // Key is the selected held-button mask. Every button of the combination must be in
                // it, and Key is reused by the distance check below.
                if (Few)
                {
                    // Ignorable-aware inputs compare against the mask that includes ignorable
                    // buttons. The others use the mask that excludes them, so an ignorable-only
                    // button cannot satisfy them.
                    Key = Data.Is(CInputData.EFlag.e_CanUseIndependant)
                        ? Ctx.m_FewAllButtonFlag
                        : Data.Is(CInputData.EFlag.e_CanIgnore | CInputData.EFlag.e_UsingIgnorable) ? Ctx.m_FewButtonFlag : Ctx.m_FewButtonFlagWithoutIgnorable;
                    if ((Combination.m_FewButtonFlag & Key) != Combination.m_FewButtonFlag)
                        continue;
                }
                else
                {
                    int[] Flags = Data.Is(CInputData.EFlag.e_CanUseIndependant)
                        ? Ctx.m_AllButtonFlag
                        : Data.Is(CInputData.EFlag.e_CanIgnore | CInputData.EFlag.e_UsingIgnorable) ? Ctx.m_ButtonFlag : Ctx.m_ButtonFlagWithoutIgnorable;
                    // The keyboard path delegates the comparison to CToo.IsSame on the int-array
                    // masks.
                    if (!CToo.IsSame(Combination.m_ButtonFlag, Flags))
                        continue;
                }
            }
            
            // Axis and keyboard aren't all pressed
            Data.m_ActivationDistance = 0;
            // Counts used axes, excluding independent and unused ones, that are active in Axe but
            // not part of this binding. Axes bound only positive or only negative count just when
            // deflected that way.
            if (m_AxisName != null && !Data.Is(CInputData.EFlag.e_Independant))
            {
                int dist = 0;
                for (int j = 0; j < m_AxisName.Length; ++j)
                {
                    if (Ctx.m_AxisUse[j] < EInputUse.e_Used)
                        continue;
                    if (Ctx.m_AxisUse[j] == EInputUse.e_UsedPositive)
                    {
                        if (m_AxisValue[j] < 0)
                            continue;
                    }
                    else if (Ctx.m_AxisUse[j] == EInputUse.e_UsedNegative)
                    {
                        if (m_AxisValue[j] > 0)
                            continue;
                    }
                    if ((Combination.m_AxisFlag & (1 << j)) == 0 && (Axe & (1 << j)) != 0)
                        ++dist;
                }

                // For example, a binding on axis 0 with axes 1 and 2 also deflected and used gives
                // a distance of 2, so it is almost activated. A distance of 5 or more rejects the
                // input.
                if (dist > 4)
                    continue;
                if (dist > 0)
                {
                    Data.m_AlmostActivated = true;
                    Data.m_ActivationDistance = dist;
                }
            }
            // will need to test if all button flag is right for it to be active or not
            if (Combination.m_Button != null && !Data.Is(CInputData.EFlag.e_Direction | CInputData.EFlag.e_Independant))
            {
                // Non-keyboard path: counts held, used buttons in Key that are not in this
                // combination. More than six rejects the input, and one to six marks it as almost
                // activated.
                if (Few)
                {
                    int dist = 0;
                    for (int j = 0; j < m_ButtonState.Length; ++j)
                    {
                        if (Ctx.m_ButtonUse[j] < EInputUse.e_Used)
                            continue;
                        // Key stays 0 when the combination has no button mask, so the count is 0
                        // then.
                        if ((Combination.m_FewButtonFlag & (1L << j)) == 0 && (Key & (1L << j)) != 0)
                            ++dist;
                    }
                    if (dist > 6)
                        continue;
                    if (dist > 0)
                    {
                        Data.m_AlmostActivated = true;
                        Data.m_ActivationDistance = dist;
                    }
                }
                else if (!Data.Is(CInputData.EFlag.e_CanIgnore | CInputData.EFlag.e_UsingIgnorable))
                {
                    // Keyboard path for inputs that are not ignorable-aware: each held ignorable
                    // button adds one. More than two rejects the input, and one or two mark it as
                    // almost activated.
                    int dist = 0;
                    for (int j = 0; j < Ctx.m_NbIgnorable; ++j)
                    {
                        if (m_ButtonState[Ctx.m_Ignorable[j]])
                            ++dist;
                    }
                    if (dist > 2)
                        continue;
                    if (dist > 0)
                    {
                        Data.m_AlmostActivated = true;
                        Data.m_ActivationDistance = dist;
                    }
                }
            }
            // Only fully activated ordinary inputs count. Almost-activated, directional and
            // independent ones do not set the flag.
            if (!Data.Is(CInputData.EFlag.e_Direction | CInputData.EFlag.e_Independant) && !Data.m_AlmostActivated)
                m_SomethingActivated = true;

            // Find axis
            if (Combination.m_Axis != null)
            {
                // Only the first axis of the binding drives state and impulse, even when several
                // are listed.
                int Index = Combination.m_Axis[0];
                Axis = m_AxisValue[Mathf.Abs(Index) - 1];
                if (Index < 0)
                {
                    if (Data.Is(CInputData.EFlag.e_CanBeAnalog))
                    {
                        // Analog inputs always report the signed impulse, which can fall below the
                        // dead zone or point the other way. When the menu state is not e_Running,
                        // directions become active without crossing the dead zone. For example,
                        // with a dead zone of 0.2, an axis value of -0.5 on a negative binding
                        // gives state 1 and impulse 0.5.
                        if (Axis <= -m_DeadZone || Data.Is(CInputData.EFlag.e_Direction) && CGameSys.m_Menu != EMenuState.e_Running)
                            Data.m_State = 1;
                        Data.m_Impulse = -Axis;
                    }
                    else if (Axis <= -m_DeadZone)
                    {
                        Data.m_State = 1;
                        Data.m_Impulse = 1;
                    }
                }
                else
                {
                    if (Data.Is(CInputData.EFlag.e_CanBeAnalog))
                    {
                        if (Axis >= m_DeadZone || Data.Is(CInputData.EFlag.e_Direction) && CGameSys.m_Menu != EMenuState.e_Running)
                            Data.m_State = 1;
                        Data.m_Impulse = Axis;
                    }
                    else if (Axis >= m_DeadZone)
                    {
                        Data.m_State = 1;
                        Data.m_Impulse = 1;
                    }
                }
            }
            else
            {
                // Button-only inputs that passed the checks above are fully on with impulse 1, and
                // this includes almost-activated ones.
                Data.m_State = 1;
                Data.m_Impulse = 1;
            }
        }
        return true;
    }

    #endregion
}

#endregion
