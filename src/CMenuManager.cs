/*
 * Binds menu values to ini entries and to parsed interpreter expressions. SVariableRealTime names
 * an ini entry and SVariableStatic a plain number. CCfg points either at one ini entry, with
 * section and name that can be redirected through "$" variables at each access, or at a numbered
 * chain of CParam objects, each holding an expression tree. Index -1 in the Get/Set methods means
 * the entry. ParseParam reads one token from a text buffer, builds the tree for the chosen
 * parameter, and reports through the static m_ParseOk whether it found one.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SMenuVariable
{
    public string Name;
}

/// <summary>
/// A named menu variable whose value lives in its own ini entry, read and written as a string.
/// </summary>
public class SVariableRealTime : SMenuVariable
{
    public CTooIni.CEntry Entry = new CTooIni.CEntry();

    // Accessors
    ////////////

    public string Value
    {
        get
        {
            return Entry.GetString(string.Empty, false);
        }
        set
        {
            Entry.SetValue(value);
        }
    }

    public override string ToString()
    {
        return Name == null ? "--null--" : Name;
    }

    public void Clear()
    {
        Entry.Clear();
    }
}

public class SVariableStatic : SMenuVariable
{
    public double Value;

    public override string ToString()
    {
        return Name == null ? "--null--" : Name;
    }

    public void Clear()
    {
        Name = string.Empty;
        Value = 0;
    }
}

/// <summary>
/// One parameter of a CCfg, stored as an interpreter tree. Each accessor treats a missing tree as
/// the constant 0.
/// </summary>
public class CParam : CChainElement
{
    /**** VARs ****/
    public CInterpreter.CTreeLeaf m_Tree;

    /**** Methods ****/

    public static CParam New(CCfg pCfg = null)
    {
        // Every new parameter is handed to a CLinkedStack built on CMenuItem.m_pParamStack,
        // whether or not it joins a config.
        CParam pParam = new CParam();

        new CLinkedStack(ref CMenuItem.m_pParamStack, pParam);

        // Update Cfg
        if (pCfg != null)
        {
            // The first parameter becomes the head of the config's chain. Later ones are added
            // with AddEnd on that head, and the count is bumped so that GetParam can reach them.
            if (pCfg.m_NbParam == 0)
                pCfg.m_pParam = pParam; // new first param (list empty)
            else
                pParam.AddEnd(pCfg.m_pParam);

            pCfg.m_NbParam++;
        }

        return pParam;
    }
        
    public void CopyFrom(CParam Other)
    {
        m_Tree = Other.m_Tree;
    }

    public CInterpreter.ELeaf GetType()
    {
        if (m_Tree == null)
            return CInterpreter.ELeaf.e_Constant;

        return m_Tree.GetType();
    }

    public double GetValue()
    {
        if (m_Tree == null)
            return 0;

        return m_Tree.GetValue();
    }

    public float GetFloat()
    {
        if (m_Tree == null)
            return 0.0f;

        return (float)m_Tree.GetValue();
    }

    public int GetInt()
    {
        if (m_Tree == null)
            return 0;

        return m_Tree.GetValueInt();
    }

    public string GetString(CCfg pCfg = null)
    {
        // Matches GetValue, which returns 0 for a missing tree.
        if (m_Tree == null)
            return "0";

        if (m_Tree.IsString())
        {
            return m_Tree.GetString();
        }
        else
        {
            return m_Tree.GetValue().ToString();
        }
    }

    public virtual bool IsString()
    {
        if (m_Tree == null)
            return false;

        return m_Tree.IsString();
    }

    /// <summary>
    /// Reuses the single static CMenuItem.m_FakeCfg and makes this parameter its only one. Because
    /// the offset is e_New, the whole of Buf becomes the expression. The result is the unchanged
    /// offset -2, and m_ParseOk tells success.
    /// </summary>
    public int Parse(string Buf, CMenuItem Item, CMenu pMenu = null)
    {
        CCfg FakeCfg = CMenuItem.m_FakeCfg;

        FakeCfg.m_pParam = this;
        FakeCfg.m_NbParam = 1;

        return FakeCfg.ParseParam(Buf, (int)CCfg.EParam.e_New, Item, pMenu, 0);
    }

    /// <summary>
    /// Writes through only when the tree refers to an ini entry. For any other tree the value is
    /// dropped.
    /// </summary>
    public void SetValue(float Value)
    {
        var Node = m_Tree as CInterpreter.CTreeLeafIni;
        if (Node != null)
            Node.m_Cfg.SetValue(Value);
    }

    public void SetValue(bool Value)
    {
        SetValue(Value ? 1.0f : 0.0f);
    }

    public void SetString(string Str)
    {
        var Node = m_Tree as CInterpreter.CTreeLeafIni;
        if (Node != null)
            Node.m_Cfg.SetString(Str);
    }
}

/// <summary>
/// Binding to a value: an ini entry, optionally addressed through "$" variables, plus a chain of
/// m_NbParam parameters starting at m_pParam.
/// </summary>
public class CCfg : CChainElement
{
    /// <summary>
    /// e_New asks for a newly appended parameter and e_Ini selects the entry. Values from 0 upward
    /// are parameter indices.
    /// </summary>
    public enum EParam
    {
        e_New = -2,
        e_Ini = -1,
        e_Param_0,
        e_Param_1,
        e_Param_2,
        e_Param_3,
        e_Param_4,
        e_Param_5,
        e_Param_6
    };

    public enum EMode
    {
        e_Mode_Normal = 0,

        e_Mode_ShowIf,
        e_Mode_SelectableIf,

        e_Mode_Max,
    };

    public enum EFlag
    {
        e_None = 0,
        e_Flag_IfNot = 0x4,
        e_Flag_IfOr = 0x8,
        e_Expression = 0x10
    };

    /**** VARs ****/
    public CTooIni.CEntry m_pEntry = CMenuItem.m_FakeEntry;
    /// <summary>
    /// When set, the section or name is read from this variable each time UpdateEntry runs, so the
    /// entry follows the variable's current value.
    /// </summary>
    public SVariableRealTime m_pSection;
    public SVariableRealTime m_pName;
    public string m_Localize;
    public CParam m_pParam; // First Param
    public EMode m_Mode;
    public EFlag m_Flag;
    public int m_NbParam;
    /// <summary>
    /// False means m_pEntry was fetched read-only. EnsureWritable fetches it again for writing
    /// before the first write.
    /// </summary>
    public bool m_ForWrite = true;

    /// <summary>
    /// Static and shared by every config. It holds the outcome of the latest ParseParam call, so
    /// read it right after that call.
    /// </summary>
    public static bool m_ParseOk = false;

    public CCfg()
    {
    }

    public CCfg(CTooIni.CEntry Entry)
    {
        m_pEntry = Entry;
    }

    public CCfg(string[] Token, string Localize, bool ForWrite)
    {
        Init(Token, Localize, ForWrite);
    }

    // Methods
    //////////

    public CParam GetParam(int Num)
    {
        // The uint cast turns negative indices into huge numbers. So -1 or -3 fail the range
        // check, just as indices at or past m_NbParam do, and fall back to the first parameter
        // after the assert.
        if (Num == (int)EParam.e_New)
            return NewParam();
        
        if ((uint)Num >= m_NbParam)
        {
            CAssert.Check(false); // Param not existing (don't access id directly, use NeedParam if you are sure about it)
            return m_pParam;
        }

        CParam pParam = m_pParam;
        // Walks the chain Num steps: index 2 follows m_Next twice.
        while (Num != 0)
        {
            pParam = pParam.m_Next as CParam;
            Num--;
        }
        return pParam;
    }

    /// <summary>
    /// Returns false for a single token, which names a menu variable. Returns true for a section
    /// and name pair, whose entry is fetched at once.
    /// </summary>
    public bool Init(string[] Token, string Localize = null, bool ForWrite = true)
    {
        m_Localize = Localize;
        m_ForWrite = ForWrite;

        string Section = Token[0];
        if (Token.Length == 1)
        {
            // -- No Section, it's a Var Name !

            SVariableRealTime pVar = CMenu.GetVariableRT(Section);
            if (pVar != null)
            {
                m_pEntry = pVar.Entry;
            }
            else
            {
                // An unknown variable name falls back to the first real-time variable's entry
                // instead of leaving the fake entry in place.
                m_pEntry = CMenu.m_VariableRT[0].Entry;
                Debug.LogWarningFormat("Warning: unknown Variable '{0}' {1}\n", Section, CMenuItem.GetCurrentParsedItemInfo());
            }

            return false;
        }
        else
        {
            string Name = Token[1];

            // -- Get Variables
            if (Section[0] == '$')
            {
                m_pSection = CMenu.GetVariableRT(Section);
                if (m_pSection == null) Debug.LogWarningFormat("Warning: unknown Variable '{0}' {1}\n", Section, CMenuItem.GetCurrentParsedItemInfo());
            }
            if (Name[0] == '$')
            {
                m_pName = CMenu.GetVariableRT(Name);
                if (m_pName == null) Debug.LogWarningFormat("Warning: unknown Variable '{0}' {1}\n", Name, CMenuItem.GetCurrentParsedItemInfo());
            }

            // -- Get Entry
            if (m_pSection != null) Section = m_pSection.Value;
            // The variables' current values give the first entry. UpdateEntry repeats this lookup
            // on later accesses.
            if (m_pName != null) Name = m_pName.Value;

            m_pEntry = CGameSys.GetEntry(Section, Name, 0, ForWrite);
            return true;
        }
    }

    /// <summary>
    /// Does nothing unless a "$" variable is involved. When one is, it runs a full GetEntry lookup
    /// on every call, after passing both names through GetIniText.
    /// </summary>
    public void UpdateEntry()
    {
        if (m_pSection != null || m_pName != null)
        {
            string Section = m_pSection != null ? m_pSection.Value : m_pEntry.m_Section.m_Name;
            string Name = m_pName != null ? m_pName.Value : m_pEntry.m_Name;
            CAssert.Check(Section != null);
            CAssert.Check(Name != null);
            // Fallback names that keep the lookup going after an assert fails on a null section or
            // name.
            if (Section == null)
                Section = "Intern";
            if (Name == null)
                Name = "Bug";
            m_pEntry = CGameSys.GetEntry(CMenuManagerSys.GetIniText(Section), CMenuManagerSys.GetIniText(Name), 0, true);
        }
    }

    /// <summary>
    /// Param -1 reads the entry. With m_Localize set to "Lvl" and an entry value of 3, it looks up
    /// the text "Lvl03" and parses it as a number. An empty m_Localize uses the entry's string as
    /// the text code. Out-of-range indices give 0 without any assert.
    /// </summary>
    public double GetValue(int Param = -1)
    {
        if (Param == -1)
        {
            // Look & Resolve Entry
            CAssert.Check(m_pEntry != CMenuItem.m_FakeEntry);
            UpdateEntry();

            if (m_Localize == null)
            {
                return m_pEntry.GetValue(false);
            }
            else
            {
                if (m_Localize.Length > 0)
                    return CInterpreter.ParseValue(CMenuSys.GetText(m_Localize + string.Format("{0:00}", m_pEntry.GetInt(true)), true, CInterpreter.m_AlternateText));
                else
                    return CInterpreter.ParseValue(CMenuSys.GetText(m_pEntry.GetString(string.Empty, false), true, CInterpreter.m_AlternateText));
            }
        }
        else
        {
            // Get Param
            if ((uint)Param >= m_NbParam)
                return 0;

            return GetParam(Param).GetValue();
        }
    }

    public int GetInt(int Param = -1)
    {
        if (Param == -1)
        {
            // Look & Resolve Entry
            CAssert.Check(m_pEntry != CMenuItem.m_FakeEntry);
            UpdateEntry();

            // Truncates the entry's value toward zero, so 2.9 gives 2.
            return (int)m_pEntry.GetValue(false);
        }
        else
        {
            // Get Param
            if ((uint)Param >= m_NbParam)
                return 0;

            return GetParam(Param).GetInt();
        }
    }

    public float GetFloat(int Param = -1)
    {
        return (float)GetValue(Param);
    }

    public bool GetBool(int Param = -1)
    {
        return (GetInt(Param) == 0) ? false : true;
    }

    /// <summary>
    /// Only logs. An entry with no section and a two-character name is what the warning treats as a
    /// menu variable. Nothing is blocked.
    /// </summary>
    public void DisallowMenuParam(string ActionName, int ParamNum = -1)
    {
        CTooIni.CEntry Entry = null;
        if (ParamNum == -1)
        {
            Entry = m_pEntry;
        }
        else
        {
            CParam Param = GetParam(ParamNum);
            var Leaf = Param.m_Tree as CInterpreter.CTreeLeafIni;
            if (Leaf != null)
                Entry = Leaf.m_Cfg.m_pEntry;
        }

        if (Entry != null && Entry.m_Section == null && Entry.m_Name.Length==2) // WARNING: hard-coded 2 !
        {
            Debug.LogWarningFormat("Action '{0}' use the Menu Variable {1} for a delayed action ; it will likely not work ! Use a standard Ini Entry instead.\n", ActionName, Entry.m_Name);
        }
    }

    /// <summary>
    /// Runs once: the flag is set even when the section is marked not to be saved, in which case
    /// the read-only entry stays.
    /// </summary>
    public void EnsureWritable()
    {
        // -- Dirty Copy for ro-entry
        if (!m_ForWrite)
        {
            m_ForWrite = true;
            if (!m_pEntry.m_Section.m_DoNotSave)
                m_pEntry = CGameSys.GetEntry(m_pEntry.m_Section.m_Name, m_pEntry.m_Name, 0, m_ForWrite);
        }
    }

    public void SetValue(double Value, int ParamNum = -1)
    {
        if (ParamNum == -1)
        {
            // Look & Resolve Entry
            EnsureWritable();
            CAssert.Check(m_pEntry != CMenuItem.m_FakeEntry);
            UpdateEntry();

            m_pEntry.SetValue(Value);

            // MANAGE UPDATE OF PARAM <MENU>
            float fValue = (float)Value;
            // Tells the menu system about the change so that a current menu parameter bound to
            // this entry can follow it.
            CMenuManagerSys.CheckCurrentMenuParam(m_pEntry, null, fValue);
        }
        else
        {
            // Set Param
            CAssert.Check(m_ForWrite, "Trying to write to a read-only CCfg !");

            // Writing to a parameter replaces any expression or ini reference with a constant,
            // unless the tree is already a numeric leaf. No parameter is created, so the index
            // must already exist.
            CParam Param = GetParam(ParamNum);
            var pValue = Param.m_Tree as CInterpreter.CTreeLeafNum;
            if (pValue == null)
                Param.m_Tree = new CInterpreter.CTreeLeafNum(Value);
            else
                pValue.m_Value = Value;
        }
    }

    public void SetValue(bool b, int ParamNum = -1)
    {
        SetValue(b? 1.0f : 0.0f, ParamNum);
    }

    public string GetString(int Param = -1)
    {
        if (Param == -1)
        {
            // Look & Resolve Entry
            CAssert.Check(m_pEntry != CMenuItem.m_FakeEntry);
            UpdateEntry();

            if (m_Localize == null)
            {
                return m_pEntry.GetString(string.Empty, false);
            }
            else
            {
                if (m_Localize.Length > 0)
                    return CMenuSys.GetText(m_Localize + string.Format("{0:00}", m_pEntry.GetInt(true)), true, CInterpreter.m_AlternateText);
                else
                    return CMenuSys.GetText(m_pEntry.GetString(string.Empty, false), true, CInterpreter.m_AlternateText);
            }
        }
        else
        {
            // Get Param
            if ((uint)Param >= m_NbParam)
                return string.Empty;

            // Passes this config along, though CParam.GetString does not use it.
            return GetParam(Param).GetString(this);
        }
    }

    public void SetString(string Str, int ParamNum = -1, bool NeedStatic=false)
    {
        if (ParamNum == -1)
        {
            // Look & Resolve Entry
            EnsureWritable();
            CAssert.Check(m_pEntry != CMenuItem.m_FakeEntry);
            // Bon, ici faudrait fair Update() mais la procédure est trop lourde en ressource, on verra ... see SetValue();
            m_pEntry.SetValue(Str);

            // MANAGE UPDATE OF PARAM <MENU>
            CMenuManagerSys.CheckCurrentMenuParam(m_pEntry, Str, 0.0f);
        }
        else
        {
            // Set Param
            CAssert.Check(m_ForWrite, "Trying to write a string to a read-only CCfg !");
            CParam Param = GetParam(ParamNum);

            // Replaces any non-text tree with a literal text leaf. An existing text leaf is
            // updated in place.
            var pValue = Param.m_Tree as CInterpreter.CTreeLeafText;
            if (pValue == null)
                Param.m_Tree = new CInterpreter.CTreeLeafText(Str);
            else
                pValue.m_Value = Str;
        }
    }

    public void SetCodeText(string Str, int ParamNum)
    {
        CAssert.Check(m_ForWrite, "Trying to write a CodeText to a read-only CCfg !");
        CAssert.Check(ParamNum != -1);
        CParam Param = GetParam(ParamNum);

        // Stores a text code to be localized later, not the final text.
        var pValue = Param.m_Tree as CInterpreter.CTreeLeafLocalizedText;
        if (pValue == null)
            Param.m_Tree = new CInterpreter.CTreeLeafLocalizedText(Str);
        else
            pValue.m_TextCode = Str;
    }

    public bool IsString(int Param = -1)
    {
        if (Param == -1) // Don't resolve cfg and ignore param input
        {
            UpdateEntry();
            // Unlike the Get methods, there is no fake-entry assert here, only a check on whether
            // the entry holds a number.
            return !m_pEntry.IsNumber();
        }
        else
        {
            return GetParam(Param).IsString();
        }
    }

    public CParam NewParam()
    {
        return CParam.New(this);
    }

    /// <summary>
    /// Appends parameters until index Num exists. With m_NbParam at 1 and Num at 2, two are added
    /// and the count becomes 3.
    /// </summary>
    public void NeedParam(int Num)
    {
        while (m_NbParam<=Num)
            NewParam();
    }

    /// <summary>
    /// Offset e_New makes the whole of Buf the expression instead of reading a token from it.
    /// </summary>
    public int ParseParam(string Buf, CMenuItem Item, CMenu pMenu = null, int ParamNum = (int)EParam.e_New)
    {
        return ParseParam(Buf, (int)EParam.e_New, Item, pMenu, ParamNum, false);
    }
    
    public int ParseParam(string Buf, int Offset, CMenuItem Item, CMenu pMenu = null, int ParamNum = (int)EParam.e_New, bool GrabAll = false)
    {
        string Str;
        // A real offset reads one token, or the rest of the line when GrabAll is set, and skips
        // any leading blanks first.
        if (Offset >= (int)EParam.e_Ini)
        {
            int StartOffset = Offset = CToo.GoTo1stChar(Buf, Offset);

            Str = GrabAll ? CToo.GetLine(Buf, ref Offset) : CToo.GetString(Buf, ref Offset);

            // An empty token not written as "" or a token starting with '!' counts as a comment.
            // No parameter is touched, m_ParseOk is false, and the token's start offset is
            // returned.
            if ((Str.Length == 0 && CToo.GetChar(Buf, StartOffset) != '"') || (Str.Length > 0 && Str[0] == '!')) // Comment for nul-String ""
            {
                m_ParseOk = false;
                return StartOffset;
            }
        }
        else
        {
            Str = Buf;
        }

        CAssert.Check((ParamNum >= (int)EParam.e_New) && (ParamNum < m_NbParam));
        if (ParamNum != (int)EParam.e_New)
            NeedParam(ParamNum);

        CParam pParam = GetParam(ParamNum);
        m_ParseOk = true;

        // With e_New, GetParam has just appended a parameter, so its index is the last one.
        if (ParamNum == (int)EParam.e_New)
            ParamNum = m_NbParam - 1;

        char First = CToo.GetChar(Str, 0);
        if (First == '{')
        {
            pParam.m_Tree = CInterpreter.EvalTree(Str);
        }
        else if (First == '/')
        {
            Str = CToo.AutoConvertToNewIni(Str);
            if (Str[0] == '{')
            {
                pParam.m_Tree = CInterpreter.EvalTree(Str);
            }
            else
            {
                // Text after the leading '/' must split into exactly two parts, section and name,
                // as in "/Video/Width". Any other count gives the constant 0 with a warning.
                string[] Bloc = CToo.GetToken(Str.Substring(1), '/');
                if (Bloc.Length != 2)
                {
                    Debug.LogWarningFormat("Warning: wrong format for '{0}' {1}\n", Str, CMenuItem.GetCurrentParsedItemInfo());
                    m_ParseOk = false;
                    pParam.m_Tree = new CInterpreter.CTreeLeafNum(0.0);
                }
                else
                {
                    pParam.m_Tree = new CInterpreter.CTreeLeafIni(Bloc, null);
                }
            }
        }
        else
        {
            // "$Sec$Name" with no spaces becomes "Sec : $Name", because the second '$' at position
            // 4 splits it, before it is evaluated.
            if (First == '$' && Str.IndexOf(' ') == -1)
            {
                int VarEnd;
                if ((VarEnd = Str.IndexOf('$', 1)) >= 0)
                    Str = Str.Substring(1, VarEnd - 1) + " : " + Str.Substring(VarEnd);
            }
            pParam.m_Tree = CInterpreter.EvalTree(Str);
        }

        // After a buffer read, this is the position just past the token. For e_New it is still -2.
        return Offset;
    }
}
