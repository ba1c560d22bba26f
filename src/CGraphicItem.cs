/*
 * Builds and draws one menu element, which can be text, an image, a 3D object or a mix of these,
 * with optional backgrounds, selection symbols and arrows. Render runs every frame. It refreshes
 * the position from parameters and draws the background item first. It then loads either the
 * selected font or the normal font into the shared CGui state and re-runs Justify so that m_Pos is
 * offset for alignment. Next it draws the image, the object and the text, records selection
 * symbols and caret and edge values in CMenuManagerSys, renders arrow items recursively, and
 * finishes with a mouse test. Justify depends on CGui.m_Font already holding this item's font, so
 * SetFont has to come before it. GetTextWithArgs and GetHelpText build display strings from CParam
 * arguments, and the formatted text is cached.
 */
using UnityEngine;

public class CGraphicItem
{
    /// <summary>
    /// Pairs a graphic item with a border. Render places m_pGi at the owner's m_Pos minus the
    /// border and sizes its zone to m_Size plus twice the border. Justify writes m_Size from the
    /// owner's measured text or zone size.
    /// </summary>
    public class CBackground
    {
        public CGraphicItem m_pGi;
        public Vector2 m_BgBorder;
        public Vector2 m_Size;
    };

    public static float m_Percent = 0f;
    public string m_Name = string.Empty;
    /// <summary>
    /// Set to true whenever CheckMouse hands this item to the help box. While it stays true, a
    /// later selectable item under the cursor does not clear the help text.
    /// </summary>
    public static bool m_HelpTextSetThisFrame = false;
    /// <summary>
    /// Set by GetSpecialArg to the item whose argument is about to be evaluated, before the CParam
    /// is read.
    /// </summary>
    public static CGraphicItem m_pCurrent;

    public CCodeText m_pText;
    public CCodeText m_pHelpText;
    /// <summary>
    /// When not null, GetText prefers it over m_pText. GetHelpText also overwrites it with the
    /// formatted help string.
    /// </summary>
    public string m_InternalText;
    public string m_InternalHelpText;

    /// <summary>
    /// Copied into CGui.m_MaxPixelPerLine while text is measured in Justify and while it is printed
    /// in Render.
    /// </summary>
    public float m_MaxTextPixelPerLine;
    /// <summary>
    /// Passed to CGui.Print as the shrink size. UpdatePos recomputes it from the zone width when
    /// the font auto-shrinks.
    /// </summary>
    public float m_ShrinkToSize;
    public float m_Rotate;
    public float m_AspectRatio;
    /// <summary>
    /// Drawing offset relative to the menu position. After Justify it already has the alignment
    /// offset in m_Justify subtracted.
    /// </summary>
    public Vector2 m_Pos;
    /// <summary>
    /// Last position read from m_pParamPos, kept so that UpdatePos applies only the change and
    /// leaves other offsets in m_Pos alone.
    /// </summary>
    public Vector2 m_LastParamPos;
    /// <summary>
    /// Holds the measured size during Justify and the alignment offset afterwards. Justify adds the
    /// old offset back to m_Pos before measuring again, so repeated calls do not drift.
    /// </summary>
    public Vector2 m_Justify;

    public CTooFontEx m_pFont;
    public CVarFont m_pSelectedFont;
    public CImage m_pFontBg;
    public CCfg m_pAlphaCfg;
    /// <summary>
    /// Configured font values. Render copies them into m_pFont each frame, and the timed fade
    /// scales its alpha temporarily.
    /// </summary>
    public CTooFont m_FontParam = new CTooFont();

    public CParam m_pTextArg;
    public CParam m_pHelpTextArg;
    /// <summary>
    /// Two parameters read as x and y (or width and height for m_pParamSize) by UpdatePos.
    /// </summary>
    public CParam[] m_pParamPos;
    public CParam[] m_pParamSize;

    public float m_ShaderTime;

    public CBackground m_pBackground;
    public CBackground m_pSelectedBackground;
    public CImage m_pShader;
    public CImage m_pSelectedShader;
    /// <summary>
    /// Image or hit area relative to m_Pos. For mixed text-and-image items Justify moves its
    /// position so the image keeps its own alignment.
    /// </summary>
    public Rect m_Zone;
    public ERenderFlag m_Flag;
    
    public CMenuObject3d m_Object3d;
    public CInterpreter.CTreeLeaf m_ObjectName;
    /// <summary>
    /// When set, LoadImage goes through this cache instead of releasing the old CImage and fetching
    /// a new one.
    /// </summary>
    public CImageCache m_ImageCache;
    /// <summary>
    /// Four slots: the format string, the first argument, the second argument and the formatted
    /// result.
    /// </summary>
    public string[] m_CachedText;

    /// <summary>
    /// Rectangle of the last item CheckMouse found under the cursor.
    /// </summary>
    public static Rect m_LastMouseIn = new Rect();
    /// <summary>
    /// Used both for the item's configured flags in m_Flag and for the per-call flags passed to
    /// Render, so some bits matter in only one of those roles.
    /// </summary>
    [System.Flags]
    public enum ERenderFlag
    {
        e_Rf_NormalSelect           = 1 << 0,
        e_Rf_InvertedSelect         = 1 << 1,
        /// <summary>
        /// Both bits together; checks use a nonzero mask, so either a normal or an inverted
        /// selection counts as selected.
        /// </summary>
        e_Rf_Selected = e_Rf_NormalSelect | e_Rf_InvertedSelect,
        e_Rf_Justify                = 1 << 2,
        e_Rf_FontNoChange           = 1 << 3,
        e_Rf_FontNoSizeChange       = 1 << 4,
        e_Rf_FontOnlyBgChange       = 1 << 5,
        e_Rf_ImageRounded           = 1 << 6,
        e_Rf_NoImageSelected        = 1 << 7,
        e_Rf_Selectable             = 1 << 8,
        e_Rf_PropotionalWidth       = 1 << 9,
        e_Rf_PropotionalHeight      = 1 << 10,
        e_Rf_ShowIfUnselectable     = 1 << 11,
        e_Rf_IniNumber              = 1 << 12,
        e_Rf_HelpTextNumber         = 1 << 13,
        e_Rf_TimeAlpha              = 1 << 14,
        e_Rf_NoSymbolSelected       = 1 << 15,
        e_Rf_Vertical               = 1 << 16,
        e_Rf_Uppercase              = 1 << 18,
        e_Rf_Background             = 1 << 19,
        e_Rf_NoRenderPosUpdate      = 1 << 20,
        e_Rf_ArrowLeft              = 1 << 21,
        e_Rf_ArrowRight             = 1 << 22,
        /// <summary>
        /// Mask for either arrow; Render draws arrows when any of them is set and the caller passes
        /// e_Rf_Selectable.
        /// </summary>
        e_Rf_Arrow = e_Rf_ArrowLeft | e_Rf_ArrowRight,
        e_Rf_NoMousePercent         = 1 << 24,
        e_Rf_CouldBeSelectable      = 1 << 25,
        e_Rf_ImageGiKeepSize        = 1 << 26,
        e_Rf_ImageEx                = 1 << 27,
        e_Rf_NbSys = 1 << 28
    };
    public CGraphicItem()
    {
    }
    public override string ToString()
    {
        return m_Name != null ? m_Name : "--null--";
    }
    /// <summary>
    /// Copies only layout and font settings, not text, images, flags or zone. The font parameters
    /// are copied by value, while m_pFont and m_pFontBg become shared references.
    /// </summary>
    public void CopyBaseFrom(CGraphicItem Other)
    {
        m_MaxTextPixelPerLine = Other.m_MaxTextPixelPerLine;
        m_ShrinkToSize = Other.m_ShrinkToSize;
        m_Pos = Other.m_Pos;
        m_pFont = Other.m_pFont;
        m_FontParam.CopyFrom(Other.m_FontParam);
        m_pFontBg = Other.m_pFontBg;
        m_Justify = Other.m_Justify;
    }
    /// <summary>
    /// Turns a measured length into an offset along one axis: half for centre, zero for left, and
    /// the full length for any other alignment. Example: width 120 centred gives 60, right-aligned
    /// gives 120.
    /// </summary>
    public static float Justify(float v, CGui.EAlign Justify)
    {
        switch (Justify)
        {
            case CGui.EAlign.e_Center: return v * 0.5f;
            case CGui.EAlign.e_Left: return 0f;
        }
        return v;
    }
    /// <summary>
    /// Recomputes the alignment offset from text or zone size using the current CGui font
    /// alignment, then subtracts it from m_Pos. Example: text 100x20, centred horizontally and left
    /// on the vertical axis, with no padding, gives m_Justify (50,0), so m_Pos moves 50 left. Str,
    /// when given, is measured in place of the item's own content.
    /// </summary>
    public void Justify(string Str = null, bool DoUpDatePos = true)
    {
        if (DoUpDatePos)
        {
            UpdatePos();
        }

        // Undoes the previous offset so the new one replaces it instead of adding to it.
        m_Pos += m_Justify;
        CGui.m_MaxPixelPerLine = m_MaxTextPixelPerLine;

        bool HasText = this.HasText();
        // True for image or 3D object items. HasText can be true at the same time, and then the
        // item is mixed.
        bool HasNoText = m_pShader != null || m_ObjectName != null;

        if (Str != null)
        {
            CGui.StrSurf(out m_Justify, Str);
        }
        else if (HasNoText)
        {
            m_Justify = m_Zone.size;
        }
        else if (HasText)
        {
            // Number items measure the raw internal text, with no uppercase and no arguments.
            if ((m_Flag & ERenderFlag.e_Rf_IniNumber) != 0)
            {
                CGui.StrSurf(out m_Justify, m_InternalText);
            }
            else
            {
                CGui.StrSurf(out m_Justify, (m_Flag & ERenderFlag.e_Rf_Uppercase) != 0, GetTextWithArgs());
            }
        }
        else
        {
            m_Justify = m_Zone.size;
        }

        // Backgrounds get the unaligned measured size, taken before padding and alignment are
        // applied.
        if (m_pBackground != null)
        {
            m_pBackground.m_Size = m_Justify;
        }
        if (m_pSelectedBackground != null)
        {
            m_pSelectedBackground.m_Size = m_Justify;
        }

        m_Justify.x = Justify(m_Justify.x, CGui.m_Font.m_JustifyH);
        m_Justify.y = Justify(m_Justify.y, CGui.m_Font.m_JustifyV);
        // For mixed items the zone is first placed at minus the zone-based offset, then moved by
        // the text offset, because m_Pos ends up aligned to the text. Example: zone 200x100
        // centred gives (-100,-50); text 80x20 centred gives (40,10); zone position becomes
        // (-60,-40), so the image stays centred on the same anchor.
        if (HasText && HasNoText && Str == null)
        {
            // refresh zone size & justify if it's a mixed item
            m_Zone.position = -m_Justify;

            CGui.StrSurf(out m_Justify, (m_Flag & ERenderFlag.e_Rf_Uppercase) != 0, GetTextWithArgs());
            m_Justify.x = Justify(m_Justify.x, CGui.m_Font.m_JustifyH);
            m_Justify.y = Justify(m_Justify.y, CGui.m_Font.m_JustifyV);

            m_Zone.position += m_Justify;
        }

        if (HasText)
        {
            // Only left or right alignment picks up padding, with its sign set so the text moves
            // inward. The vertical axis reuses e_Left and e_Right for top and bottom. Centred text
            // gets none.
            Vector2 Padding = Vector2.zero;
            switch(CGui.m_Font.m_JustifyH)
            {
                case CGui.EAlign.e_Left: Padding.x = m_FontParam.m_Padding.xl; break;
                case CGui.EAlign.e_Right: Padding.x = -m_FontParam.m_Padding.xr; break;
            }
            switch(CGui.m_Font.m_JustifyV)
            {
                case CGui.EAlign.e_Left: Padding.y = m_FontParam.m_Padding.yu; break;
                case CGui.EAlign.e_Right: Padding.y = -m_FontParam.m_Padding.yd; break;
            }

            // Subtracting here shifts m_Pos by the padding. Example: left alignment with xl 6
            // moves the text 6 to the right. Mixed items move their zone back so the image does
            // not shift with the text.
            m_Justify -= Padding;
            if (HasNoText)
            {
                m_Zone.position -= Padding;
            }
        }

        m_Pos -= m_Justify;
        // Reset so later printing or measuring is not limited by this item's line width.
        CGui.m_MaxPixelPerLine = 0f;
    }
    /// <summary>
    /// Num 0 returns the first text argument; any other Num returns the second argument, which is
    /// the next CParam in the chain. Returns an empty string when the needed argument is missing.
    /// </summary>
    public string GetSpecialArg(int Num = 0)
    {
        if (m_pTextArg != null)
        {
            CGraphicItem.m_pCurrent = this;

            if (Num != 0)
            {
                if (m_pTextArg.m_Next != null)
                {
                    return (m_pTextArg.m_Next as CParam).GetString();
                }
            }
            else
            {
                return m_pTextArg.GetString();
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Scratch array shared by all instances; GetTextWithArgs fills and reads it within a single
    /// call.
    /// </summary>
    static readonly string[] m_CurrentText = new string[3];

    /// <summary>
    /// Turns a '+'-joined input binding into readable text, one lookup per token. "AnalogAxeNeg X"
    /// looks up "AxeX&lt;" and falls back to "Axe X &lt;". "Button 3" looks up "Button" and gives
    /// its text plus " 3", or the raw token if there is no text. A token with no space and a found
    /// text ends with a trailing space.
    /// </summary>
    public static string FillJoyInputName(CTooIni.CEntry pCfgEntry)
    {
        string[] Tokens = CToo.GetToken(pCfgEntry.GetString(), '+');
        string ReadableString = string.Empty;

        for (int TokenId = 0; TokenId < Tokens.Length; TokenId++)
        {
            string Token = Tokens[TokenId];
            if (TokenId > 0)
                ReadableString += " + ";

            if (CToo.StartsWith(Token, "Analog"))
            {
                string TextId = "Axe";
                string AxeName = string.Empty;
                int FirstSpace = Token.IndexOf(' ');
                if (FirstSpace >= 0)
                {
                    AxeName = Token.Substring(FirstSpace + 1);
                    TextId += AxeName;
                }
                // Only tokens starting with "AnalogAxeNeg" get '<'; every other Analog token gets
                // '>'.
                char Sign = CToo.StartsWith(Token, "AnalogAxeNeg") ? '<' : '>';
                TextId += Sign;
                string DisplayText = CMenuManagerSys.GetTextDirect(TextId);
                ReadableString += DisplayText != null ? DisplayText : "Axe" + ' ' + AxeName + ' ' + Sign;
            }
            else
            {
                string KeyName = Token;
                string Value = string.Empty;
                int FirstSpace = Token.IndexOf(' ');
                if (FirstSpace >= 0)
                {
                    KeyName = Token.Substring(0, FirstSpace);
                    Value = Token.Substring(FirstSpace + 1);
                }
                string DisplayText = CMenuManagerSys.GetTextDirect(KeyName);
                ReadableString += DisplayText != null ? DisplayText + ' ' + Value : Token;
            }
        }

        return ReadableString;
    }

    /// <summary>
    /// Falls back to the normal background when there is no selected one, and may return null.
    /// </summary>
    public CBackground GetBackground(bool Selected)
    {
        return Selected && m_pSelectedBackground != null ? m_pSelectedBackground : m_pBackground;
    }
    /// <summary>
    /// Replaces m_pShader with the named image, then syncs e_Rf_ImageRounded with the loaded image
    /// so selection rendering knows whether it is rounded.
    /// </summary>
    public void LoadImage(string Name)
    {
        if (m_ImageCache != null)
        {
            m_pShader = m_ImageCache.Load(Name);
        }
        else
        {
            if (m_pShader != null)
                m_pShader.Release();
            m_pShader = CImage.Get(Name);
        }

        if (m_pShader.IsRounded())
        {
            m_Flag |= CGraphicItem.ERenderFlag.e_Rf_ImageRounded;
        }
        else
        {
            m_Flag &= ~CGraphicItem.ERenderFlag.e_Rf_ImageRounded;
        }
    }
    /// <summary>
    /// Draws the item at menu origin Pos and returns the mouse result: -2, -1 or 1 from CheckMouse,
    /// otherwise the background item's result, or 0. Shared CGui font and colour state is changed
    /// along the way and restored before returning, except on the early fade-out return.
    /// </summary>
    public int Render(CMenu pMenu, Vector2 Pos, ERenderFlag Flag = 0)
    {
        Vector2 MenuPos = Pos;
        bool ReleasedCacheForceSize = false;
        bool NeedRestoreFont = false;
        int SelectType = 0;
        int BackgroundSelectType = 0;

        CImage pShader = null;
        float LastColorA = -1f;
        float LastColorRef = 0f;
        float LastColorRefBg = 0f;
        // With ImageEx the object name is read as an image name and reloaded only when it changes.
        // The font and alignment are then restored and justified again at the end, since the zone
        // may have changed.
        if (m_ObjectName != null && (m_Flag & ERenderFlag.e_Rf_ImageEx) != 0)
        {
            string Name = m_ObjectName.GetString();
            if (m_pShader == null || m_pShader.m_Name != Name)
            {
                LoadImage(Name);
                NeedRestoreFont = true;
            }
        }

        // Must run before the background is placed, because the background copies m_Pos.
        UpdatePos();

        bool Selected = (Flag & ERenderFlag.e_Rf_Selected) != 0;
        CBackground pBackground = GetBackground(Selected);
        // Drawn first so that it sits beneath the item. Example: size (100,20) with border (4,2)
        // gives a zone of (108,24) starting 4 left and 2 up. The selected bits are passed only
        // when a selected background exists.
        if (pBackground != null)
        {
            CGraphicItem Gi = pBackground.m_pGi;
            Gi.m_Pos = m_Pos;
            Gi.m_Pos -= pBackground.m_BgBorder;
            Gi.m_Zone.size = pBackground.m_Size + (pBackground.m_BgBorder * 2f);
            BackgroundSelectType = Gi.Render(pMenu, Pos, (m_pSelectedBackground != null ? (Flag & ERenderFlag.e_Rf_Selected) : 0) | ERenderFlag.e_Rf_Background);
        }

        // The item's own selected font wins; otherwise the menu's selected font is used, if there
        // is a menu.
        CVarFont CurrentSelectedFont = m_pSelectedFont != null ? m_pSelectedFont : (pMenu != null ? pMenu.m_pSelectFont : null);
        // in case there is a selected font
        if (Selected && CurrentSelectedFont != null && (m_Flag & (ERenderFlag.e_Rf_FontNoChange | ERenderFlag.e_Rf_FontOnlyBgChange)) == 0 && (Flag & ERenderFlag.e_Rf_Background) == 0)
        {
            // Taken only when selected, when the item allows font changes, and when this call is
            // not rendering a background item. The selected font's settings are reloaded into its
            // font object every time.
            CurrentSelectedFont.m_pFont.CopyFrom(CurrentSelectedFont);
            // need to manually set background of the font
            CurrentSelectedFont.m_pFont.m_pShaderBg = CurrentSelectedFont.m_Background;

            // The item's GUIStyle is swapped in only for SetFont, then the selected font's own
            // style is put back.
            GUIStyle pSaveGuiStyle = CurrentSelectedFont.m_pFont.m_GuiStyle;
            CurrentSelectedFont.m_pFont.m_GuiStyle = m_pFont.m_GuiStyle;

            // Items with internal text only or no text keep their own sizes, as do items flagged
            // FontNoSizeChange; the selected font then only changes colour and background.
            if ((m_Flag & ERenderFlag.e_Rf_FontNoSizeChange) != 0 || m_pText == null)
            {
                CurrentSelectedFont.m_pFont.m_Width = m_FontParam.m_Width;
                CurrentSelectedFont.m_pFont.m_Height = m_FontParam.m_Height;
                CurrentSelectedFont.m_pFont.m_LineHeight = m_FontParam.m_LineHeight;
                CurrentSelectedFont.m_pFont.m_LineUp = m_FontParam.m_LineUp;
                CurrentSelectedFont.m_pFont.m_AddSpace = m_FontParam.m_AddSpace;
                CurrentSelectedFont.m_pFont.m_MaxWidth = m_FontParam.m_MaxWidth;
            }

            CGui.SetFont(CurrentSelectedFont.m_pFont);
            // Alignment always comes from the item's parameters, never from the selected font.
            CGui.m_Font.m_JustifyH = m_FontParam.m_JustifyH;
            CGui.m_Font.m_JustifyV = m_FontParam.m_JustifyV;
            CurrentSelectedFont.m_pFont.m_GuiStyle = pSaveGuiStyle;
            // Measuring again is needed because the selected font can have a different size.
            // NeedRestoreFont makes the end of Render measure again with the normal font.
            Justify(null, false);
            NeedRestoreFont = true;
        }
        else
        {
            m_pFont.CopyFrom(m_FontParam);

            // FontOnlyBgChange keeps the normal font but takes the selected font's background
            // image.
            if (Selected && (m_Flag & ERenderFlag.e_Rf_FontOnlyBgChange) != 0 && CurrentSelectedFont != null && CurrentSelectedFont.m_Background != null)
            {
                m_pFont.m_pShaderBg = CurrentSelectedFont.m_Background;
            }
            else
            {
                m_pFont.m_pShaderBg = m_pFontBg;
            }

            CGui.SetFont(m_pFont);
            // Argument text can change width between frames, but a left-aligned item has a zero
            // horizontal offset whatever its width, so only other alignments or an explicit
            // e_Rf_Justify trigger a new measurement.
            if ((m_pTextArg != null && CGui.m_Font.m_JustifyH != CGui.EAlign.e_Left) || (Flag & ERenderFlag.e_Rf_Justify) != 0)
            {
                Justify(null, false);
            }
        }
       
        // Pos is now the item's absolute origin; MenuPos keeps the menu origin for the relative
        // values stored below.
        Pos += m_Pos;

        // Config value 0 is used as a start time and value 1 as a delay. TimeDif below zero skips
        // drawing, the arrows and the mouse test entirely. Between zero and the delay, alpha
        // scales by TimeDif/Delay. Example: start 10, delay 2, time 11.5 gives 0.5/2 = 0.25.
        // Larger values draw at full alpha.
        if ((m_Flag & ERenderFlag.e_Rf_TimeAlpha) != 0 && m_pAlphaCfg != null)
        {
            float Delay = m_pAlphaCfg.GetFloat(1);
            float TimeDif = (float)((m_pAlphaCfg.GetValue(0) + Delay) - CToo.m_Time);

            if (TimeDif < 0f)
            {
                return SelectType;
            }
            else if (TimeDif < Delay)
            {
                float NewAlpha = TimeDif / Delay;

                // Original alphas are kept so they can be put back after drawing; LastColorA >= 0
                // marks that this happened.
                LastColorA = m_FontParam.m_Color.a;
                LastColorRef = CGui.m_Font.m_Color.a;
                LastColorRefBg = CGui.m_Font.m_BackgroundColor.a;
                CGui.m_Font.m_Color.a = (CGui.m_Font.m_Color.a * NewAlpha);
                m_FontParam.m_Color.a = (m_FontParam.m_Color.a * NewAlpha);
                CGui.m_Font.m_BackgroundColor.a = (CGui.m_Font.m_BackgroundColor.a * NewAlpha);
            }
        }

        // Absolute rectangle used for drawing, edge reporting, mouse percent, selection symbols
        // and the final mouse test.
        Rect Screen = m_Zone;
        Screen.position += Pos;

        if (m_ObjectName != null && (m_Flag & ERenderFlag.e_Rf_ImageEx) == 0)
        {
            RenderObject3d(Pos);
        }

        if (m_pShader != null)
        {
            // A selected image is used when the item is selected, or when it has one and is
            // hovered in the top menu while neither selectable flag is set. Otherwise the shared
            // m_pImageSelected borrows this image's texture, unless the item is rounded or flagged
            // NoImageSelected.
            pShader = m_pShader;

            // render selected options (configed or replaced with "noimage")
            if (((Flag & ERenderFlag.e_Rf_Selected) != 0 || (m_pSelectedShader != null && CMenuManagerSys.m_RenderingTopMenu && (Flag & ERenderFlag.e_Rf_Selectable) == 0 &&
                (m_Flag & ERenderFlag.e_Rf_CouldBeSelectable) == 0 && Screen.Contains(CMenuManagerSys.m_Cursor))))
            {
                if (m_pSelectedShader != null)
                {
                    pShader = m_pSelectedShader;
                }
                else if ((m_Flag & CGraphicItem.ERenderFlag.e_Rf_NoImageSelected) == 0 && CMenuManagerSys.m_pImageSelected != null &&
                            (m_Flag & CGraphicItem.ERenderFlag.e_Rf_ImageRounded) == 0)
                {
                    ReleasedCacheForceSize = true;
                    pShader = CMenuManagerSys.m_pImageSelected;
                    if ((m_Flag & ERenderFlag.e_Rf_ImageRounded) != 0)
                    {
                        pShader.m_RoundSize = m_pShader.m_RoundSize;
                        pShader.m_RoundSizeVertical = m_pShader.m_RoundSizeVertical;
                        pShader.m_RoundScreenRatio = m_pShader.m_RoundScreenRatio;
                        pShader.m_RoundScreenRatioVertical = m_pShader.m_RoundScreenRatioVertical;
                    }
                    // The shared selected image takes this item's texture for this draw only; its
                    // texture is set back to null right after drawing.
                    pShader.SetMainTexture(m_pShader.GetMainTexture());
                }
            }
            // Invisible images are skipped, but position reporting and mouse handling still use
            // their rectangle.
            if (pShader.Is(CImage.EFlag.e_Invisible))
            {
                // nothing
            }
            else
            {
                pShader.Draw(Screen, this);
            }

            // update first position and last position for popups
            if (pBackground == null && (m_Flag & ERenderFlag.e_Rf_NoRenderPosUpdate) == 0)
            {
                // Stored relative to the menu origin. Example: Screen.xMax 420 with MenuPos.x 100
                // stores 320.
                CMenuManagerSys.m_pItemXr.SetValue(Screen.xMax - MenuPos.x);
                CMenuManagerSys.m_pItemYd.SetValue(Screen.yMax - MenuPos.y);
            }
            if (ReleasedCacheForceSize)
            {
                CMenuManagerSys.m_pImageSelected.SetMainTexture(null);
            }
            // Mirrored images may have negative sizes. Draw has already received the signed
            // rectangle; here it is made positive so that the containment and percent tests work.
            if (Screen.width < 0f)
            {
                float yMax = Screen.xMax;
                Screen.width = -Screen.width;
                Screen.x = yMax;
            }
            if (Screen.height < 0f)
            {
                float yMax = Screen.yMax;
                Screen.height = -Screen.height;
                Screen.y = yMax;

                // Text printed below starts from the normalized top edge rather than the flipped
                // one.
                Pos.y -= Screen.height;
            }
        }
        // Records the cursor's fraction along the item. Example: x 100, width 200, cursor at 150
        // gives 0.25. If the cursor is outside the span the previous value stays, and it is set to
        // -1 only if that value lies outside 0..1.
        if (Selected && (Flag & ERenderFlag.e_Rf_NoMousePercent) == 0)
        {
            if ((m_Flag & ERenderFlag.e_Rf_Vertical) != 0)
            {
                if (CMenuManagerSys.m_Cursor.y >= Screen.y && CMenuManagerSys.m_Cursor.y <= Screen.yMax)
                {
                    CMenuManagerSys.m_MousePercent = (CMenuManagerSys.m_Cursor.y - Screen.y) / Screen.height;
                }
            }
            else
            {
                if (CMenuManagerSys.m_Cursor.x >= Screen.x && CMenuManagerSys.m_Cursor.x <= Screen.xMax)
                {
                    CMenuManagerSys.m_MousePercent = (CMenuManagerSys.m_Cursor.x - Screen.x) / Screen.width;
                }
            }
            if (CMenuManagerSys.m_MousePercent < 0f || CMenuManagerSys.m_MousePercent > 1f)
            {
                CMenuManagerSys.m_MousePercent = -1f;
            }
        }

        bool HasText = this.HasText();

        // render font
        if (HasText || ((Flag & ERenderFlag.e_Rf_Selected) != 0 && (pShader != null || (!HasText && (m_Flag & ERenderFlag.e_Rf_NoImageSelected) != 0))))
        {
            // Entered for text items, or for selected items that have an image or are image-less
            // with NoImageSelected. Font width and auto-shrink are saved here and restored at the
            // end of the block.
            float LastFontWidth = CGui.m_Font.m_Width;
            bool AutoShrink = CGui.m_AutoShrinkText;
            m_pFont.m_ShaderTime = m_ShaderTime;
            if (HasText)
            {
                CGui.m_MaxPixelPerLine = m_MaxTextPixelPerLine;

                // fading effect for text entry
                if (this == CMenuManagerSys.m_TextInputGi)
                {
                    // The real colour and position are handed to the text input code before the
                    // alpha is zeroed.
                    CMenuManagerSys.m_TextInputColor = CGui.m_Font.m_Color;
                    CMenuManagerSys.m_TextInputPos = Pos;

                    // black text + fade + keeping selection => invisible... fixed by setting alpha to 0 after saving real color
                    CGui.m_Font.m_Color.a = 0f;
                }

                // Text starts at the aligned absolute position, with optional uppercase and
                // shrinking to m_ShrinkToSize.
                CGui.SetTextPos(Pos);
                CGui.Print(GetTextWithArgs(), (m_Flag & ERenderFlag.e_Rf_Uppercase) != 0, true, m_ShrinkToSize);

                Vector2 TextZoneSize = CGui.m_TextZone.size;
                // The caret values are where CGui left its text position after printing, relative
                // to the menu origin.
                CMenuManagerSys.m_pCarretX.SetValue(CGui.m_TextPos.x - MenuPos.x);
                CMenuManagerSys.m_pCarretY.SetValue(CGui.m_TextPos.y - MenuPos.y);

                // The text extent is reported only when neither a background nor an image has
                // already reported its edges.
                if (pBackground == null && pShader == null && (m_Flag & ERenderFlag.e_Rf_NoRenderPosUpdate) == 0)
                {
                    CMenuManagerSys.m_pItemXr.SetValue((Pos.x + (TextZoneSize.x + CGui.m_Font.m_Padding.xr)) - MenuPos.x);
                    CMenuManagerSys.m_pItemYd.SetValue((Pos.y + (TextZoneSize.y + CGui.m_Font.m_Padding.yd)) - MenuPos.y);
                }

                // For text-only items the hit rectangle becomes the printed extent plus padding,
                // which both the selection symbols and CheckMouse then use.
                if (pShader == null)
                {
                    Screen.x = CGui.m_LastPrintLx - CGui.m_Font.m_Padding.xl;
                    Screen.xMax = CGui.m_LastPrintRx + CGui.m_Font.m_Padding.xr;
                    Screen.y = Pos.y - CGui.m_Font.m_Padding.yu;
                    Screen.yMax = Pos.y + (TextZoneSize.y + CGui.m_Font.m_Padding.yd);
                }
            }
            if ((Flag & ERenderFlag.e_Rf_Selected) != 0)
            {
                // Symbols are placed when the item has text, when the shared selected image was
                // not used, or when the selection is inverted. A selected background or
                // NoSymbolSelected suppresses them.
                if (HasText || !ReleasedCacheForceSize || (Flag & ERenderFlag.e_Rf_InvertedSelect) != 0)
                {
                    if (m_pSelectedBackground == null && (m_Flag & ERenderFlag.e_Rf_NoSymbolSelected) == 0)
                    {
                        Vector2 Size;
                        float LastHeight = CGui.m_Font.m_Height;
                        float fOneCharSizeV;
                        string SelectLeft;
                        string SelectRight;
                        float fRectX = Screen.x;
                        float fRectY = Screen.y;

                        // Symbols are measured at the menu's select scale with auto-shrink off.
                        // Height is restored once they are placed, and width and auto-shrink when
                        // the block ends.
                        CGui.m_AutoShrinkText = false;
                        Size = (pShader != null || HasText) ? Screen.size : m_Zone.size;
                        float fSelectScale = pMenu != null ? pMenu.m_SelectScale : 1f;
                        CGui.m_Font.m_Width = LastFontWidth * fSelectScale;
                        CGui.m_Font.m_Height *= fSelectScale;
                        // Vertical items put the up and down symbols above and below, and an
                        // inverted selection swaps which string goes on which side.
                        if ((m_Flag & ERenderFlag.e_Rf_Vertical) != 0)
                        {
                            if ((Flag & ERenderFlag.e_Rf_InvertedSelect) != 0)
                            {
                                SelectRight = CMenuManagerSys.m_SelectUp;
                                SelectLeft = CMenuManagerSys.m_SelectDown;
                            }
                            else
                            {
                                SelectLeft = CMenuManagerSys.m_SelectUp;
                                SelectRight = CMenuManagerSys.m_SelectDown;
                            }
                            Vector2 LeftSize;
                            CGui.StrSurf(out LeftSize, SelectLeft);
                            float SelectLeftHeight = LeftSize.y;
                            float fRectRC = Screen.y;
                            CGui.m_Font.m_BackgroundColor = CGui.es_Color_Transparent;
                            // Wiggle swings between 0.1 and 0.5 symbol heights at time rate 10,
                            // and the border is 0.5 heights. Example: height 20 gives a wiggle of
                            // 2 to 10 and a border of 10.
                            float fWiggle = SelectLeftHeight * 0.2f * (Mathf.Sin((float)(CToo.m_Time * 10f)) + 1.5f);
                            float fRectBorder = SelectLeftHeight * 0.2f * 2.5f;

                            // The hit rectangle grows upward by the top symbol plus the border,
                            // and downward by the bottom symbol plus the border.
                            Screen.y = (Pos.y - LeftSize.y) - fRectBorder;
                            CMenuManagerSys.m_SelectedLeft.Pos.y = (Pos.y - fWiggle) - LeftSize.y;
                            CGui.StrSurf(out LeftSize, SelectRight);
                            Screen.yMax = (fRectRC + Size.y + fRectBorder) + LeftSize.y;
                            // LeftSize now holds the second symbol's size, so the horizontal
                            // centring uses that symbol's width.
                            CMenuManagerSys.m_SelectedLeft.Pos.x = (Pos.x + (Size.x * 0.5f)) - (LeftSize.x * 0.5f * fSelectScale);

                            CMenuManagerSys.m_SelectedRight.Pos.x = CMenuManagerSys.m_SelectedLeft.Pos.x;
                            CMenuManagerSys.m_SelectedRight.Pos.y = (fRectRC + fWiggle) + Size.y;
                        }
                        else
                        {
                            if ((Flag & ERenderFlag.e_Rf_InvertedSelect) != 0)
                            {
                                SelectRight = CMenuManagerSys.m_SelectLeft;
                                SelectLeft = CMenuManagerSys.m_SelectRight;
                            }
                            else
                            {
                                SelectLeft = CMenuManagerSys.m_SelectLeft;
                                SelectRight = CMenuManagerSys.m_SelectRight;
                            }
                            Vector2 LeftSize;
                            CGui.StrSurf(out LeftSize, SelectLeft);
                            float SelectLeftWidth = LeftSize.x;
                            float fRectX2 = Screen.x;
                            CGui.m_Font.m_BackgroundColor = CGui.es_Color_Transparent;
                            // Horizontal wiggle is 0.25 symbol widths times (sin + 1.5), from
                            // 0.125 to 0.625 widths; the border is 0.625 widths. Example: width 16
                            // gives 2 to 10, with a border of 10.
                            float fWiggle = (SelectLeftWidth * 0.25f) * (Mathf.Sin(((float)CToo.m_Time) * 10f) + 1.5f);
                            float fRectBorder = (SelectLeftWidth * 0.25f) * 2.5f;

                            // Screen grows left by the left symbol plus the border, and right by
                            // the right symbol plus the border, so hovering over a symbol still
                            // hits the item.
                            Screen.x = (fRectX - LeftSize.x) - fRectBorder;
                            CMenuManagerSys.m_SelectedLeft.Pos.x = fRectX - LeftSize.x - fWiggle;
                            CGui.StrSurf(out LeftSize, SelectRight);
                            Screen.xMax = (fRectX2 + Size.x + fRectBorder) + LeftSize.x;
                            // Vertical centring uses the right symbol's height, since LeftSize was
                            // just remeasured for it.
                            CMenuManagerSys.m_SelectedLeft.Pos.y = (fRectY + (Size.y * 0.5f)) - (LeftSize.y * 0.5f * fSelectScale);

                            CMenuManagerSys.m_SelectedRight.Pos.x = (fRectX2 + Size.x) + fWiggle;
                            CMenuManagerSys.m_SelectedRight.Pos.y = CMenuManagerSys.m_SelectedLeft.Pos.y;
                        }
                        // Symbols are not drawn here; their strings, positions, font and style are
                        // recorded in CMenuManagerSys.
                        CMenuManagerSys.m_DrawSelected = true;
                        CMenuManagerSys.m_SelectedLeft.String = SelectLeft;
                        CMenuManagerSys.m_SelectedRight.String = SelectRight;
                        CMenuManagerSys.m_pSelectedFont = CGui.m_Font;
                        // The pointer refers to the live CGui font, while this copy keeps the
                        // scaled size before the height is put back.
                        CMenuManagerSys.m_SelectedFontParam.CopyFrom(CGui.m_Font);
                        CMenuManagerSys.m_SelectedStyle = m_pFont.m_GuiStyle;
                        CGui.m_Font.m_Height = LastHeight;
                    }
                }
            }
            CGui.m_AutoShrinkText = AutoShrink;
            CGui.m_Font.m_Width = LastFontWidth;
        }

        // show left and right arrows for vertical/horizontal menu
        if ((m_Flag & ERenderFlag.e_Rf_Arrow) != 0 && (Flag & ERenderFlag.e_Rf_Selectable) != 0)
        {
            // Arrows render without the selected and justify bits and never update the mouse
            // percent; selection is added back separately for each arrow.
            ERenderFlag SubFlag = (Flag & ~(ERenderFlag.e_Rf_Selected | ERenderFlag.e_Rf_Justify)) | ERenderFlag.e_Rf_NoMousePercent;
            Rect Tmp = new Rect();

            // Vertical arrows sit at the top centre and bottom centre, sized to the item width
            // over their aspect ratio. Example: width 40, aspect 2 gives height 20. Screen is
            // extended to include them.
            if ((m_Flag & ERenderFlag.e_Rf_Vertical) != 0)
            {
                CGraphicItem Arrow = CMenuManagerSys.m_pArrowUp.m_gi;
                CGraphicItem Arrow2 = CMenuManagerSys.m_pArrowDown.m_gi;
                Vector2 Pos1;
                Pos1.x = Screen.x + Screen.width * 0.5f;
                Pos1.y = Screen.y;
                Vector2 Pos2;
                Pos2.x = Pos1.x;
                Pos2.y = Screen.yMax;
                float Size = Screen.width;

                if ((m_Flag & ERenderFlag.e_Rf_ArrowLeft) != 0)
                {
                    // square
                    Arrow.m_Zone.height = Size / Arrow.m_AspectRatio;
                    Arrow.m_Zone.width = Size;
                    Screen.yMin -= Arrow.m_Zone.height;
                }
                if ((m_Flag & ERenderFlag.e_Rf_ArrowRight) != 0)
                {
                    // square
                    Arrow2.m_Zone.height = Size / Arrow2.m_AspectRatio;
                    Arrow2.m_Zone.width = Size;
                    Screen.height += Arrow2.m_Zone.height;
                }

                // Tested against the item extended by both arrows.
                bool MouseIn = Screen.Contains(CMenuManagerSys.m_Cursor);

                if ((m_Flag & ERenderFlag.e_Rf_ArrowLeft) != 0)
                {
                    Arrow.m_pFont.CopyFrom(Arrow.m_FontParam);
                    CGui.SetFont(Arrow.m_pFont);

                    // SetFont comes first because Justify measures with CGui.m_Font; this call
                    // also updates the arrow's position from its parameters.
                    Arrow.Justify(null);
                    Tmp = Arrow.m_Zone;
                    Tmp.position += Pos1 + Arrow.m_Pos;

                    // The arrow is selected when the cursor is on it, or inside the item and
                    // either it is the only arrow or the cursor is in the upper half. With the
                    // cursor outside, it follows the item's own selection.
                    if (Tmp.Contains(CMenuManagerSys.m_Cursor) || (MouseIn && ((m_Flag & ERenderFlag.e_Rf_ArrowRight) == 0 || CMenuManagerSys.m_Cursor.y < Screen.y + Screen.height * 0.5f)))
                    {
                        CMenuManagerSys.m_ArrowLeftZone = Tmp;
                        SubFlag |= ERenderFlag.e_Rf_Selected;
                    }
                    else if (!MouseIn && (Flag & ERenderFlag.e_Rf_Selected) != 0)
                    {
                        SubFlag |= ERenderFlag.e_Rf_Selected;
                    }

                    // The arrow's mouse result is ignored; only the zone stored in CMenuManagerSys
                    // marks it as hit.
                    Arrow.Render(pMenu, Pos1, SubFlag);
                }
                if ((m_Flag & ERenderFlag.e_Rf_ArrowRight) != 0)
                {
                    Arrow2.m_pFont.CopyFrom(Arrow2.m_FontParam);
                    CGui.SetFont(Arrow2.m_pFont);

                    Arrow2.Justify(null);
                    Tmp = Arrow2.m_Zone;
                    Tmp.position += Pos2 + Arrow2.m_Pos;

                    if (Tmp.Contains(CMenuManagerSys.m_Cursor) || (MouseIn && ((m_Flag & ERenderFlag.e_Rf_ArrowLeft) == 0 || CMenuManagerSys.m_Cursor.y > Screen.y + Screen.height * 0.5f)))
                    {
                        CMenuManagerSys.m_ArrowRightZone = Tmp;
                        SubFlag |= ERenderFlag.e_Rf_Selected;
                    }
                    else if (!MouseIn && (Flag & ERenderFlag.e_Rf_Selected) != 0)
                    {
                        SubFlag |= ERenderFlag.e_Rf_Selected;
                    }
                    else
                    {
                        // Clears a selection the first arrow may have added, since both arrows
                        // share SubFlag.
                        SubFlag &= ~ERenderFlag.e_Rf_Selected;
                    }
                    Arrow2.Render(pMenu, Pos2, SubFlag);
                }
            }
            else
            {
                // Horizontal arrows sit at the left-middle and right-middle, sized to the item
                // height times their aspect ratio. Example: height 30, aspect 0.5 gives width 15.
                CGraphicItem Arrow = CMenuManagerSys.m_pArrowLeft.m_gi;
                CGraphicItem Arrow2 = CMenuManagerSys.m_pArrowRight.m_gi;
                Vector2 Pos1;
                Pos1.x = Screen.x;
                Pos1.y = Screen.y + Screen.height * 0.5f;
                Vector2 Pos2;
                Pos2.x = Screen.xMax;
                Pos2.y = Pos1.y;
                float Size = Screen.height;

                if ((m_Flag & ERenderFlag.e_Rf_ArrowLeft) != 0)
                {
                    Arrow.m_Zone.height = Size;
                    Arrow.m_Zone.width = Size * Arrow.m_AspectRatio;
                    Screen.xMin -= Arrow.m_Zone.width;
                }
                if ((m_Flag & ERenderFlag.e_Rf_ArrowRight) != 0)
                {
                    Arrow2.m_Zone.height = Size;
                    Arrow2.m_Zone.width = Size * Arrow2.m_AspectRatio;
                    Screen.width += Arrow2.m_Zone.width;
                }

                bool MouseIn = Screen.Contains(CMenuManagerSys.m_Cursor);

                if ((m_Flag & ERenderFlag.e_Rf_ArrowLeft) != 0)
                {
                    Arrow.m_pFont.CopyFrom(Arrow.m_FontParam);
                    CGui.SetFont(Arrow.m_pFont);

                    Arrow.Justify(null);
                    Tmp = Arrow.m_Zone;
                    Tmp.position += Pos1 + Arrow.m_Pos;

                    if (Tmp.Contains(CMenuManagerSys.m_Cursor) || (MouseIn && ((m_Flag & ERenderFlag.e_Rf_ArrowRight) == 0 || CMenuManagerSys.m_Cursor.x < Screen.x + Screen.width * 0.5f)))
                    {
                        CMenuManagerSys.m_ArrowLeftZone = Tmp;
                        SubFlag |= ERenderFlag.e_Rf_Selected;
                    }
                    else if (!MouseIn && (Flag & ERenderFlag.e_Rf_Selected) != 0)
                    {
                        SubFlag |= ERenderFlag.e_Rf_Selected;
                    }

                    Arrow.Render(pMenu, Pos1, SubFlag);
                }
                if ((m_Flag & ERenderFlag.e_Rf_ArrowRight) != 0)
                {
                    Arrow2.m_pFont.CopyFrom(Arrow2.m_FontParam);
                    CGui.SetFont(Arrow2.m_pFont);

                    Arrow2.Justify(null);
                    Tmp = Arrow2.m_Zone;
                    Tmp.position += Pos2 + Arrow2.m_Pos;

                    if (Tmp.Contains(CMenuManagerSys.m_Cursor) || (MouseIn && ((m_Flag & ERenderFlag.e_Rf_ArrowLeft) == 0 || CMenuManagerSys.m_Cursor.x > Screen.x + Screen.width * 0.5f)))
                    {
                        CMenuManagerSys.m_ArrowRightZone = Tmp;
                        SubFlag |= ERenderFlag.e_Rf_Selected;
                    }
                    else if (!MouseIn && (Flag & ERenderFlag.e_Rf_Selected) != 0)
                    {
                        SubFlag |= ERenderFlag.e_Rf_Selected;
                    }
                    else
                    {
                        SubFlag &= ~ERenderFlag.e_Rf_Selected;
                    }
                    Arrow2.Render(pMenu, Pos2, SubFlag);
                }
            }
        }

        // m_Rotate is read as radians. The hit rectangle shrinks on each side by (1 -
        // max(|cos|,|sin|))/2 of its size. Example: pi/4 gives about 0.146, so a width of 200
        // becomes about 141.
        if (m_Rotate != 0f)
        {
            float MaxSize = (1 - Mathf.Max(Mathf.Abs(Mathf.Cos(m_Rotate)), Mathf.Abs(Mathf.Sin(m_Rotate)))) * 0.5f;

            float Value = Screen.width * MaxSize;
            Screen.x += Value;
            Screen.xMax -= Value;
            Value = Screen.height * MaxSize;
            Screen.y += Value;
            Screen.yMax -= Value;
        }

        // Uses the final rectangle, which includes symbol, arrow and rotation adjustments.
        SelectType = CheckMouse(Screen, Flag);

        if (LastColorA >= 0f)
        {
            m_FontParam.m_Color.a = LastColorA;
            CGui.m_Font.m_Color.a = LastColorRef;
            CGui.m_Font.m_BackgroundColor.a = LastColorRefBg;
        }

        // Puts back the normal font and alignment after a selected font or a new image, so later
        // measurements of this item see its normal state.
        if (NeedRestoreFont)
        {
            m_pFont.CopyFrom(m_FontParam);
            CGui.SetFont(m_pFont);
            Justify(null, false);
        }

        return SelectType != 0 ? SelectType : BackgroundSelectType;
    }
    /// <summary>
    /// Loads the named object, replacing and destroying the previous one when the name changes, on
    /// the Menu3D layer with probes off. It then places the object in front of the menu 3D camera
    /// so its larger extent, times 1.25, fills the view, and aims the camera's pixel rectangle at
    /// this item's zone.
    /// </summary>
    public void RenderObject3d(Vector2 Pos)
    {
        string Name = m_ObjectName.GetString();
        if (m_Object3d == null || m_Object3d.name != Name)
        {
            if (m_Object3d != null)
            {
                Object.Destroy(m_Object3d.gameObject);
            }

            GameObject pGo = CGameSys.LoadObject(Name, CGameSys.EObjectType.e_Menu);
            m_Object3d = pGo.AddComponent<CMenuObject3d>();
            m_Object3d.name = Name;

            CToo.SetLayerRecursively(m_Object3d.transform, LayerMask.NameToLayer("Menu3D"));
            CToo.SetLightAndReflectionProbes(m_Object3d.transform, UnityEngine.Rendering.LightProbeUsage.Off, UnityEngine.Rendering.ReflectionProbeUsage.Off);
        }
        else
        {
            m_Object3d.SetVisible();
        }

        Camera pCamera = CGameSys.m_pCurrent.m_CameraMenu3D;

        if (CGameSys.m_VisibilityCameraMenu3D.SetVisible())
        {
            GameObject Go = m_Object3d.gameObject;
            Vector3 Size = CToo.GetCurrentSize(Go);
            float SizeMax = Mathf.Max(Mathf.Abs(Size.x), Mathf.Abs(Size.y));
            const float Fit = 1.25f;
            // The distance fits half the padded size to half the field of view. Example: extent 2,
            // field of view 60 gives 1.25 / tan(30) ≈ 2.17.
            float Distance = (SizeMax * Fit * 0.5f) / Mathf.Tan(pCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);

            Go.transform.localPosition = pCamera.transform.localPosition + new Vector3(0f, 0f, Distance);

            Rect Zone;
            Zone = m_Zone;
            Zone.position = Pos;
            // The y value is flipped because the camera's pixel rectangle counts from the bottom
            // of the screen.
            Zone = CGui.GetRect(Zone);
            Zone.y = Screen.height - Zone.yMax;
            // The three steps together leave a rectangle 1.25 times larger around the same centre.
            // Example: 100x100 at (0,0) becomes 125x125 at (-12.5,-12.5).
            Zone.position = Zone.center - (Zone.size * Fit) * 0.5f;
            Zone.size *= Fit;
            Zone.position = Zone.center - Zone.size * 0.5f;
            Zone.position -= new Vector2(0.5f, 0.5f);   // need to ajust for using "new Rect(x, y, width, height)" with 0 < x, y < 1
            pCamera.pixelRect = Zone;

            // Clipping is kept within 2 units of the object's distance, with the near plane no
            // closer than 0.1.
            pCamera.nearClipPlane = Mathf.Max(0.1f, Distance - 2f);
            pCamera.farClipPlane = Distance + 2f;
        }
    }
    public string GetText()
    {
        // Internal text wins; otherwise m_pText is read.
        return m_InternalText != null ? m_InternalText : m_pText.GetText();
    }
    /// <summary>
    /// The format and both arguments are compared with the cached ones, and the result is formatted
    /// again only when one of them changed. From the first changed slot onward, the cache is
    /// overwritten, so later slots match and the result is not formatted twice.
    /// </summary>
    public string GetTextWithArgs()
    {
        if (m_pTextArg != null)
        {
            if (m_CachedText == null)
            {
                m_CachedText = new string[4];
            }
            m_CurrentText[0] = GetText();
            m_CurrentText[1] = GetSpecialArg(0);
            m_CurrentText[2] = GetSpecialArg(1);

            for (int i = 0; i < 3; i++)
            {
                if (m_CurrentText[i] != m_CachedText[i])
                {
                    for (int j = i; j < 3; j++)
                    {
                        m_CachedText[j] = m_CurrentText[j];
                    }
                    m_CachedText[3] = string.Format(m_CurrentText[0], m_CurrentText[1], m_CurrentText[2]);
                }
            }

            return m_CachedText[3];
        }
        return GetText();
    }
    public bool HasText()
    {
        return m_pText != null || m_InternalText != null;
    }
    public bool HasHelp()
    {
        return m_pHelpText != null || m_InternalHelpText != null;
    }
    /// <summary>
    /// Internal help text wins over m_pHelpText.
    /// </summary>
    public string GetHelpText()
    {
        return m_InternalHelpText != null ? m_InternalHelpText : m_pHelpText.GetText();
    }
    /// <summary>
    /// Returns 0 outside the top menu, for a zero-width or negative-width rectangle, or when the
    /// cursor misses. It returns -2 when hovered without mouse focus. Otherwise it returns -1 for
    /// the first half and 1 for the second half along the item's axis, and it updates the help box.
    /// </summary>
    public int CheckMouse(Rect Check, ERenderFlag Flag)
    {
        int SelectType = 0;

        if (CMenuManagerSys.m_RenderingTopMenu && Check.width > 0f)
        {
            bool MouseIn = Check.Contains(CMenuManagerSys.m_Cursor);

            if (!MouseIn)
            {
                // test if there is a 3d object that need mouse test
                C3dMenuObject pObject = CMenuItem.m_CurrentParsedItem.GetConnected3dObject(EItemLink.e_IL_None, true);

                // A connected 3D object's own hover state counts as hovering the item.
                if (pObject != null)
                {
                    MouseIn = pObject.m_MouseIn;
                }
            }

            if (MouseIn)
            {
                m_LastMouseIn = Check;
                if (!CMenuManagerSys.m_MouseCheckFocus)
                {
                    SelectType = -2;
                    // Without focus, help is shown only for items not rendered as selectable that
                    // are flagged ShowIfUnselectable.
                    if (HasHelp() && CMenuManagerSys.m_pHelpBox != null && ((Flag & ERenderFlag.e_Rf_Selectable) == 0) && ((m_Flag & ERenderFlag.e_Rf_ShowIfUnselectable) != 0))
                    {
                        CMenuManagerSys.m_pHelpBox.GetHelpText(this);
                        m_HelpTextSetThisFrame = true;
                    }
                }
                // test mouse succeeded
                else
                {
                    if (HasHelp() && CMenuManagerSys.m_pHelpBox != null && (((Flag & ERenderFlag.e_Rf_Selectable) != 0) || ((m_Flag & ERenderFlag.e_Rf_ShowIfUnselectable) != 0)))
                    {
                        CMenuManagerSys.m_pHelpBox.GetHelpText(this);
                        m_HelpTextSetThisFrame = true;
                    }
                    else if ((Flag & ERenderFlag.e_Rf_Selectable) != 0 && CMenuManagerSys.m_pHelpBox != null && !m_HelpTextSetThisFrame)
                    {
                        // A selectable item without help clears the box only if no other item set
                        // help text this frame.
                        CMenuManagerSys.m_pHelpBox.ClearHelpText();
                    }

                    if ((m_Flag & ERenderFlag.e_Rf_Vertical) != 0)
                    {
                        // Example: Check.y 100, height 40, cursor y 110 gives -1, while 130 gives
                        // 1.
                        if (CMenuManagerSys.m_Cursor.y < Check.y + Check.height * 0.5f)
                        {
                            SelectType = -1;
                        }
                        else
                        {
                            SelectType = 1;
                        }
                    }
                    else
                    {
                        if (CMenuManagerSys.m_Cursor.x < Check.x + Check.width * 0.5f)
                        {
                            SelectType = -1;
                        }
                        else
                        {
                            SelectType = 1;
                        }
                    }
                }
            }
        }

        return SelectType;
    }
    /// <summary>
    /// Writes help text into this item, which serves as the display, taken from BaseGi or, for
    /// image-selection items, from the sibling item for the current value. The result is stored in
    /// m_InternalText, or in m_pText when the help has no arguments.
    /// </summary>
    public string GetHelpText(CGraphicItem BaseGi, CMenuItem pItem = null)
    {
        CMenuManagerSys.m_LookingForDynamicTooltip = null;
        CGraphicItem pHelper = null;

        // there are image selections... we need to find the selected image, not the main graphic item
        if (pItem != null && pItem.m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_ImageGI)
        {
            int CurrentValue;
            float Delta = (float)pItem.m_pCfg.GetValue(-1);
            // With config values v, a, b and c read here, Percent = (v - a)/(b - a), and Max is c,
            // or |b - a| when c is 0. Example: a 0, b 10, c 0, v 4 gives Percent 0.4, Max 10 and
            // index 4.
            float Percent = (Delta - (float)pItem.m_pCfg.GetValue(0)) / ((float)pItem.m_pCfg.GetValue(1) - (float)pItem.m_pCfg.GetValue(0));
            float Max = (float)pItem.m_pCfg.GetValue(2);
            if (Max == 0f)
            {
                Max = Mathf.Abs((float)pItem.m_pCfg.GetValue(1) - (float)pItem.m_pCfg.GetValue(0));
            }

            bool AbsMode = pItem.IsAbsDelta();
            if (AbsMode)
            {
                CurrentValue = (int)((Delta - (float)pItem.m_pCfg.GetValue(0)) / Mathf.Abs((float)pItem.m_pCfg.GetValue(2)));
            }
            else
            {
                CurrentValue = Mathf.RoundToInt(Max * Percent);
            }
            // Together with the decrement, an index that is negative, or above Max in non-absolute
            // mode, becomes 0, and every other value stays unchanged.
            if (CurrentValue < 0 || (!AbsMode && CurrentValue > Max))
            {
                CurrentValue = 1;
            }
            else
            {
                CurrentValue++;
            }
            CurrentValue--;

            // Index 0 keeps BaseGi. Any other index is added to the last two digits of the item's
            // name. Example: "Img05" plus 7 gives '5'+7 past '9', so it wraps to '2' and carries,
            // producing "Img12".
            if (CurrentValue != 0 && CMenuManagerSys.m_pCurrentMenu != null)
            {
                m_Sb.Length = 0;
                m_Sb += pItem.m_gi.m_Name;
                int Len = m_Sb.Length;
                m_Sb.m_Sb[Len - 1] += (char)(CurrentValue % 10);
                if (m_Sb.m_Sb[Len - 1] > '9')
                {
                    m_Sb.m_Sb[Len - 1] -= (char)10;
                    m_Sb.m_Sb[Len - 2]++;
                }
                m_Sb.m_Sb[Len - 2] += (char)(CurrentValue / 10);
                pItem = CMenuManagerSys.m_pCurrentMenu.GetItem(m_Sb.ToString(), false, false);
                if (pItem != null)
                {
                    pHelper = pItem.m_gi;
                }
            }
        }

        BaseGi = pHelper != null ? pHelper : BaseGi;

        if ((BaseGi.m_Flag & ERenderFlag.e_Rf_HelpTextNumber) != 0)
        {
            // Number mode passes the argument's value to the format instead of its string.
            m_InternalText = string.Format(BaseGi.GetHelpText(), BaseGi.m_pHelpTextArg.GetValue());
            return m_InternalText;
        }
        else if (BaseGi.m_pHelpTextArg != null)
        {
            // The second format argument is the next CParam's string, or empty when there is none.
            m_InternalText = string.Format(BaseGi.GetHelpText(), BaseGi.m_pHelpTextArg.GetString(), BaseGi.m_pHelpTextArg.m_Next != null ? (BaseGi.m_pHelpTextArg.m_Next as CParam).GetString() : string.Empty);
            return m_InternalText;
        }
        else if (BaseGi.m_InternalHelpText != null)
        {
            m_InternalText = BaseGi.m_InternalHelpText;
            return m_InternalText;
        }
        else
        {
            m_InternalText = null;
            // Without arguments or internal text, this item shows BaseGi's help CCodeText
            // directly.
            m_pText = BaseGi.m_pHelpText;
            return m_pText.GetText();
        }
    }
    /// <summary>
    /// Position parameters move m_Pos by their change since the last call. Example: last (10,0) and
    /// now (25,5) add (15,5). Size parameters overwrite the zone, and with auto-shrink the text
    /// limit becomes the width minus the paddings, so 200 with 8 on each side gives 184.
    /// </summary>
    public void UpdatePos()
    {
        if (m_pParamPos != null)
        {
            Vector2 Pos = new Vector2(m_pParamPos[0].GetFloat(), m_pParamPos[1].GetFloat());
            m_Pos += Pos - m_LastParamPos;
            m_LastParamPos = Pos;
        }
        if (m_pParamSize != null)
        {
            m_Zone.width = m_pParamSize[0].GetFloat();
            m_Zone.height = m_pParamSize[1].GetFloat();

            if (m_FontParam.m_AutoShrink)
            {
                m_ShrinkToSize = (m_Zone.width - (m_FontParam.m_Padding.xl + m_FontParam.m_Padding.xr));
            }
        }
    }
    /// <summary>
    /// Shared builder reused by GetHelpText to form sibling item names.
    /// </summary>
    static CStringBuilder m_Sb = new CStringBuilder();
};
