using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keys and axes over Unity's Input. The game keys (EKey) are set in the ini section [Keys0], one entry a key:
/// a key name, then " N" when modifiers must be held, N being the modifier flag (1: Modifier1, 2: Modifier2).
/// </summary>
public static class CInput
{
    public struct SKey
    {
        public KeyCode m_KeyCode;
        public int m_Modifier;
    }

    public const string es_KeySection = "Keys0";

    /// <summary>Entry names in [Keys0], indexed by EKey.</summary>
    public static readonly string[] m_KeyName =
    {
        "Modifier1", "Modifier2", "Escape", "Replay", "ChangeSide", "KmhMph", "MatchStat", "ReplayToStart", "ReplayToEnd",
        "ReplaySpeed0", "ReplaySpeed1", "ReplaySpeed2", "ReplaySpeed3", "ReplaySpeed4", "ReplaySpeed5", "ReplaySpeed6",
        "ReplaySpeed7", "ReplaySpeed8", "ReplaySpeed9", "StatPlayer1", "StatPlayer2", "StatPlayer3", "StatPlayer4",
        "ChangeLoD", "Screenshot", "Pause", "ShowServeImpact", "SkipToNextPoint", "SkipToNextImportantPoint",
        "SkipToNextGame", "SkipToNextSet", "SendBugReport", "Save2dCourt", "HideGui", "BlockChat",
        "QuickChat01", "QuickChat02", "QuickChat03", "QuickChat04", "QuickChat05", "QuickChat06", "QuickChat07",
        "QuickChat08", "QuickChat09", "QuickChat10", "QuickChat11", "QuickChat12", "QuickChat13", "QuickChat14",
        "QuickChat15", "QuickChat16", "QuickChat17", "QuickChat18", "QuickChat19", "QuickChat20", "QuickChat21",
        "QuickChat22", "QuickChat23", "QuickChat24", "AccelerateTime", "DecelerateTime", "CameraMoveUp",
        "CameraMoveDown", "CameraMoveForward", "CameraMoveBackward", "CameraLookUp", "CameraLookDown", "CameraZoom",
        "CameraUnzoom", "CameraSpeedUp", "CameraSpeedDown", "CameraSave", "CameraReset", "CustomCameraToggle",
        "ReloadAnimation"
    };

    /// <summary>Defaults of [Keys0] in pairs, indexed by EKey: [i * 2] the key name, [i * 2 + 1] the modifier flag.
    /// The modifiers stay off the menu keys (CGameSys.DftKeyIniString): no keyboard button acts while one is held.</summary>
    public static readonly string[] m_DefaultKey =
    {
        "LeftShift", "0", "RightControl", "0", "Escape", "0", "r", "0", "F4", "0", "k", "0", "F2", "0", "Home", "0",
        "End", "0", "Alpha0", "0", "Alpha1", "0", "Alpha2", "0", "Alpha3", "0", "Alpha4", "0", "Alpha5", "0",
        "Alpha6", "0", "Alpha7", "0", "Alpha8", "0", "Alpha9", "0", "F5", "0", "F6", "0", "F7", "0", "F8", "0",
        "F9", "0", "F12", "0", "Pause", "0", "i", "0", "n", "0", "n", "2", "g", "0", "g", "2", "F11", "0",
        "F10", "0", "h", "1", "b", "1",
        "F1", "1", "F2", "1", "F3", "1", "F4", "1", "F5", "1", "F6", "1", "F7", "1", "F8", "1", "F9", "1", "F10", "1",
        "F11", "1", "F12", "1", "F1", "2", "F2", "2", "F3", "2", "F4", "2", "F5", "2", "F6", "2", "F7", "2", "F8", "2",
        "F9", "2", "F10", "2", "F11", "2", "F12", "2",
        "KeypadPlus", "0", "KeypadMinus", "0", "PageUp", "0", "PageDown", "0", "Keypad8", "0", "Keypad2", "0",
        "Keypad9", "0", "Keypad3", "0", "KeypadMultiply", "0", "KeypadDivide", "0", "Keypad6", "0", "Keypad4", "0",
        "Keypad5", "1", "Keypad5", "0", "Keypad0", "0", "F9", "2"
    };

    /// <summary>Key names as written in the ini (KeyCode names, letters in lower case), any case read.</summary>
    public static Dictionary<string, KeyCode> m_KeyNameToCode = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase);
    public static Dictionary<KeyCode, string> m_KeyCodeToName = new Dictionary<KeyCode, string>();
    public static Array m_KeyCodeValue = Enum.GetValues(typeof(KeyCode));
    public static SKey[] m_KeyCode = new SKey[(int)EKey.e_Nb];

    /// <summary>Modifiers held (bit 0: Modifier1, bit 1: Modifier2), set by Process.</summary>
    public static int m_ModifierFlag;
    /// <summary>Frames left during which game keys (past e_Escape) and typed text are ignored.</summary>
    public static int m_IgnoreKey;
    /// <summary>Text typed this frame; the text field that takes it clears it.</summary>
    public static string m_InputString = string.Empty;

    private static long m_ProcessFrame = -1;

    public static void Init(CTooIni Ini)
    {
        m_KeyNameToCode.Clear();
        m_KeyCodeToName.Clear();
        foreach (KeyCode Code in m_KeyCodeValue)
        {
            string Name = Code.ToString();
            if (Name.Length == 1)
            {
                Name = Name.ToLowerInvariant();
            }
            m_KeyNameToCode[Name] = Code;
            if (!m_KeyCodeToName.ContainsKey(Code))
            {
                m_KeyCodeToName[Code] = Name;
            }
        }
        InitKeys(Ini);
        // Every key is in the ini from now on, so a key name can be looked up there (CGameSys.StringKey2Ini).
        Save(Ini);
    }

    public static void InitKeys(CTooIni Ini)
    {
        for (int i = 0; i < m_KeyName.Length; ++i)
        {
            string Default = m_DefaultKey[i * 2];
            if (m_DefaultKey[i * 2 + 1] != "0")
            {
                Default += " " + m_DefaultKey[i * 2 + 1];
            }
            string Name = Ini.GetString(es_KeySection, m_KeyName[i], Default);
            int Modifier = 0;
            if (Name.Length > 2 && Name[Name.Length - 2] == ' ' && Name[Name.Length - 1] >= '0' && Name[Name.Length - 1] <= '3')
            {
                Modifier = Name[Name.Length - 1] - '0';
                Name = Name.Substring(0, Name.Length - 2);
            }
            KeyCode Code;
            if (!m_KeyNameToCode.TryGetValue(Name, out Code))
            {
                Debug.LogWarningFormat("Warning: '{0}' isn't a key name (for [{1}]->{2})", Name, es_KeySection, m_KeyName[i]);
            }
            m_KeyCode[i].m_KeyCode = Code;
            m_KeyCode[i].m_Modifier = Modifier;
        }
    }

    /// <summary>Writes the keys the ini does not hold yet; a key set there (by the key menus) stays as it is.</summary>
    public static void Save(CTooIni Ini)
    {
        for (int i = 0; i < m_KeyName.Length; ++i)
        {
            if (Ini.FindEntry(es_KeySection, m_KeyName[i]) != null)
            {
                continue;
            }
            string Name;
            if (!m_KeyCodeToName.TryGetValue(m_KeyCode[i].m_KeyCode, out Name))
            {
                Name = m_KeyCode[i].m_KeyCode.ToString();
            }
            if (m_KeyCode[i].m_Modifier != 0)
            {
                Name += " " + m_KeyCode[i].m_Modifier;
            }
            Ini.SetValue(es_KeySection, m_KeyName[i], Name);
        }
    }

    /// <summary>Once a frame: counts m_IgnoreKey down and takes the typed text. The modifiers are read on each call.</summary>
    public static void Process()
    {
        if (Time.frameCount != m_ProcessFrame)
        {
            m_ProcessFrame = Time.frameCount;
            if (m_IgnoreKey > 0)
            {
                --m_IgnoreKey;
            }
            m_InputString = m_IgnoreKey > 0 ? string.Empty : Input.inputString;
        }
        m_ModifierFlag = 0;
        for (int i = 0; i <= (int)EKey.e_LastModifier; ++i)
        {
            if (m_KeyCode[i].m_KeyCode != KeyCode.None && Input.GetKey(m_KeyCode[i].m_KeyCode))
            {
                m_ModifierFlag |= 1 << i;
            }
        }
    }

    public static bool IsModifier(KeyCode Code)
    {
        for (int i = 0; i <= (int)EKey.e_LastModifier; ++i)
        {
            if (m_KeyCode[i].m_KeyCode == Code)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Puts the names of the modifiers in Flag before Name: "LeftShift+x".</summary>
    public static string AddModifierDesc(string Name, int Flag)
    {
        string Desc = string.Empty;
        for (int i = 0; i <= (int)EKey.e_LastModifier; ++i)
        {
            string ModifierName;
            if ((Flag & (1 << i)) != 0 && m_KeyCodeToName.TryGetValue(m_KeyCode[i].m_KeyCode, out ModifierName))
            {
                Desc += ModifierName + "+";
            }
        }
        return Desc + Name;
    }

    public static bool GetKey(KeyCode Code)
    {
        return Input.GetKey(Code);
    }

    public static bool GetKeyDown(KeyCode Code)
    {
        return Input.GetKeyDown(Code);
    }

    /// <summary>A game key goes down with exactly its modifiers held; modifiers themselves need none.</summary>
    public static bool GetKeyDown(EKey Key)
    {
        SKey K = m_KeyCode[(int)Key];
        if (K.m_KeyCode == KeyCode.None || (m_IgnoreKey > 0 && Key > EKey.e_Escape))
        {
            return false;
        }
        return Input.GetKeyDown(K.m_KeyCode) && (Key <= EKey.e_LastModifier || K.m_Modifier == m_ModifierFlag);
    }

    public static bool AnyKeyDown()
    {
        return Input.anyKeyDown;
    }

    /// <summary>Name of an axis in the input manager: joystick and axis counted from 0, named from 1.</summary>
    public static string GetJoyAxisName(int Joystick, int Axis)
    {
        return "Joy" + (Joystick + 1) + "Axis" + (Axis + 1);
    }

    public static float GetJoyAxis(string Name)
    {
        return Input.GetAxisRaw(Name);
    }

    public static float GetJoyAxis(int Joystick, int Axis)
    {
        return Input.GetAxisRaw(GetJoyAxisName(Joystick, Axis));
    }

    /// <summary>-1, 0 or 1 after the sign of the axis.</summary>
    public static float GetBinaryAxis(string Name)
    {
        float Value = Input.GetAxisRaw(Name);
        return Value > 0f ? 1f : (Value < 0f ? -1f : 0f);
    }
}
