using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

public class CMenu : CChainElement {
	/// <summary>
	/// Round-robin cursor into m_ParamSetStack. A slot can be reclaimed from its owner once that
	/// owner has left the menu chain for more than one frame.
	/// </summary>
	private static int	m_NextParamSetInStack = 0;				// Next index where to find a free ParamSet in stack on enter() call
																// (we consider that it cannot be busy more than last es_MaxParams number of frames)
	public const int	es_MaxInitVariable = 256;
	public static int	m_NbInitVariable = 0;
	public static int	m_NbVarFont = 0;
	public static int	m_NbVariableRT = 0;
	public const int	es_MaxVarFont = 32;
	public const int	es_NbParam = 5;							// p1 p2 p3 p4 p5
	private const int	es_ParseEnd = -2;						// Parsing stopped by 'loopend'
	public static int	m_NbTotalItem;
	public static int	m_GlobalLoadCount;
	public static string	m_ParsedFile;
	public static bool	m_Background3D;
	// Script variables access:
	public static SVariableStatic[]						m_pInitVariable = CArray.New<SVariableStatic>(es_MaxInitVariable, true);
	public static SVariableRealTime[]					m_VariableRT = CArray.New<SVariableRealTime>(es_NbParam, true);
	public static Dictionary<string, SVariableStatic>	m_DicInitVar = new Dictionary<string, SVariableStatic>();
	public static Dictionary<string, SVariableRealTime>	m_DicVariableRT = new Dictionary<string, SVariableRealTime>();
	// Fonts of the menu being parsed:
	public static CVarFont[]							m_pVarFont = null;

	// Static ParamSet Stack
	//==========================
	public class CParamSet {
		public CMenu	m_Owner = null;										// == null if available for others
		public long		m_CurrentMenuOnFrame = -2;							// Last frame where the menu went current
		public CTooIni.CEntry[]	m_Param = CArray.New<CTooIni.CEntry>(es_NbParam, true);			// Parameter set for the menu

		// Constructor
		//-------------
		public CParamSet() {
			for (int i = 0; i < es_NbParam; i++) {
				m_Param[i].m_Name = m_VariableRT[i].Name;
			}
		}

		// To string
		//-----------
		public override string ToString() {
			return (m_Owner != null) ? m_Owner.m_Name : "--null--";
		}

		// Set Value
		//-----------
		public void SetValue(int To, double Value) {
			m_Param[To].SetValue(Value);
		}

		public void SetValue(int To, string Value) {
			m_Param[To].SetValue(Value);
		}
		public void SetValue(int To, CParam From) {
			if (From.IsString())
				m_Param[To].SetValue(From.GetString());
			else
				m_Param[To].SetValue(From.GetValue());
		}

		/// <summary>
		/// Returns true only when the value actually changed. A string source always overwrites an
		/// entry that holds a number, even when the text matches.
		/// </summary>
		public bool SetIfDifferent(int To, CParam From) {
			CTooIni.CEntry entry = m_Param[To];
			if (From.IsString()) {
				string toValue = From.GetString();
				if (entry.IsNumber() || entry.m_Value != toValue) {
					entry.SetValue(toValue);
					return true;
				}
			}
			else {
				double value = From.GetValue();
				if (entry.GetValue(false) != value) {
					entry.SetValue(value);
					return true;
				}
			}
			return false;
		}

		public void ClearParams() {
			for (int i = 0; i < es_NbParam; i++) {
				m_Param[i].SetValue(0d);
			}
		}
	}
	public static CParamSet[]	m_ParamSetStack;					// Static stack of ParamSet created at start


	// Enum
	//=========
	[System.Flags]
	public enum EFlag {
		es_NoRant			= 0x1,			// Block Rant menu #3
		es_InGame			= 0x2,			// Must be 'Selected' when 'Play' was hit
		es_AllowPreview		= 0x4,			// Allow rant preview when quitting
		es_RantPrevious		= 0x8,			// Rant former unless in race
		es_CamNoRotation	= 0x10,			// Force ShowRace camera 0 direction when this menu is in use
		es_GetFullVersion	= 0x20,			// Menu with CGetFullVersion menu set in 'Menu_Progress'
		es_BackFromSubMenu	= 0x40,			// Set if this menu is the return of a Sub menu
		es_BgRounded		= 0x80,			// Current background image has rounded borders
		es_BgGame			= 0x100,		// Background specified is the game
		es_RunGame			= 0x200,		// Needs to run the game (to be not active, must call m_pCurrentMenu.Override(NULL, CMenu::es_RunGame) from outside!!)
		es_OnlyInputFromMouse = 0x400,		// Inputs acceptable from the mouse only
		es_Entering			= 0x800,		// Just entering this menu
		es_SilentMode		= 0x1000,			// Mouse will not sweep over buttons when moving
		es_AlwaysOnEnter	= 0x2000,		// Do the "On Enter" of the menu on every loop
		es_WideScreen		= 0x4000,		// Menu aspect is locked to 16:9
		es_FitScreen		= 0x8000,		// Menu aspect is adjusted to the screen
		es_Crypted			= 0x10000,		// File is an encrypted file
		es_Background3D		= 0x20000,		// Display the background as a 3D switchable object
		es_DefaultBgSize	= 0x40000,		// When in BgGame mode, Background size is from screen borders to screen borders
		es_AutoInGame		= 0x80000		// Serie of items to call stack the ingame menus
	}
	[System.Flags]
	public enum EReload {
		e_Reloading			= 0x1,			// Load and cross references the menu with the menu manager
		e_Reload_Same		= 0x2,			// Don't create new items, keep the existing ones (to be associated with e_Reloading to reload the menu manager menu)
											//	-> reference of pItem[] array items can be copied to the parsed structure safely
		e_Reload_Sub		= 0x4,			// Reload all SubMenu specified in m_pItem
		e_Reload_Auto		= 0x8,			// RanLoad.def automatic reload
		e_Default			= (e_Reloading|e_Reload_Sub|e_Reload_Auto),			// Reload.def/ V-key
	}

	// Vars
	//=========
	public CMenuItem[]	m_pItem;				// All items
	public CMenuItem	m_pItemList;			// Current list of menu items when being parsed
	public CMenuItem	m_pSelectedOnEnter;		// Selected item on enter the menu
	public CMenuItem[]	m_pItemLink = new CMenuItem[(int)EItemLink.e_IL_Max];	// Links to the visible items
												//	link 0 specifies which one is selected : nw, ne, se, sw
												//	link 1 specifies menu management on_exit(), render() and on_enter()
												//	link 3 specifies the item which launched a Sub menu
	public CMenu[]		m_pMenuBackLink = new CMenu[(int)EItemLink.e_IL_Max];	// Parent menu for each m_pItemLink
	public CMenuItem	m_pDefaultHelpBox;		// If there's one, launch it to the CMenuManagerSys.m_pHelpBox when nothing is focused

	public Color		m_BackColor;			// Background color
	public int			m_NbItem;
	public int			m_FocusItemNum;			// Give which item is focussed
	public int			m_LoadCounted;			// =m_GlobalLoadCount at first loading
	public int			m_NbEnterParam;			// >= than this => as a menu parameter for 'Enter' action
	public int			m_TextSize;				// Menu file size
	public float		m_TimeBack;				// Time elapsed on the way back (menu_left_time_back variable)
	public float		m_ShrinkLx;
	public float		m_ShrinkRx;
	public float		m_SelectScale;			// Selected letters scale
	public CParamSet	m_ParamSet;				// Parameter set for this menu
	public EMusic		m_Music;				// Which Music for this menu
	public EFlag		m_Flag;
	public DateTime		m_FileTime;
	public CVarFont		m_pSelectFont;
	public CImage		m_pBackGround;
	public CImage		m_pBackGroundIfNoGame;	// Used to replace background if no game is present
	public string		m_BackgroundScene;		// Scene to call
	public bool			m_FullScreen;			// Background fill whole screen (except if not existing)
	public bool			m_Selected;
	public string		m_Name;
	public string		m_DirectPathName;		// Path:Name one
	public Rect			m_BackZone;

	// Init
	//=====
	public CMenu() {			// To be sure these pointer will be reset to 0 when the class is instantiated AFTER 1st Init()
		m_pBackGround = m_pBackGroundIfNoGame = null;
		m_pDefaultHelpBox = null;
		m_ShrinkLx = 0;
		m_ShrinkRx = 1280;
		m_SelectScale = 1;
		m_LoadCounted = 0;
	}
	/// <summary>
	/// Must run after the game system has created its 3D background objects, because the size of
	/// m_Current3dBackground is taken from them.
	/// </summary>
	public void StaticInit() {		// be sure that all GameSysExt_Init were done
		m_Current3dBackground = new CMenu[CGameSys.m_pCurrent.m_Background3D.Length];
		for (int i = 0; i < es_NbParam; i++) {
			// Builds the definitions "$1 0" to "$5 0" so that the real-time variables $1 to $5
			// exist, set to 0, before any menu is parsed.
			string pName = string.Format("${0} 0", (char)('1' + i));
			int	offset = 0;
			m_VariableRT[i] = ParseVariable(pName, ref offset) as SVariableRealTime;
		}
		// The number of parameter sets comes from /Menu/MaxStacked (default 35); they are
		// allocated once and reused for the whole run.
		m_ParamSetStack = CArray.New<CParamSet>(CToo.m_Ini.GetInt("Menu", "MaxStacked", 35), false);		// ALLOC 35 * (5*24+16) = 4 Ko!! forever...
	}

	// Set a slot in the 'ParamSet' array
	//------------------------------------
	public void SetParamSet() {
		if (m_ParamSet == null || m_ParamSet.m_Owner != this) {
			int entry = m_NextParamSetInStack;		// loop until an entry is found
			for (;;) {								// pick up next available entry
				CParamSet ParamSet = m_ParamSetStack[m_NextParamSetInStack];
				if (ParamSet.m_Owner == null) {							// if not in use, use this one
					m_ParamSet = ParamSet;
					break;
				}
				if (ParamSet.m_Owner.m_Prev == null && ParamSet.m_Owner.m_Next == null							// Not in CMenuManagerSys
					&& ParamSet.m_Owner != CMenuManagerSys.m_pTopMenu											// Not the top menu
					&& ParamSet.m_CurrentMenuOnFrame < CGameSys.m_NbFrame-1) {									// 'Stacked for 2 frames): if too short we cannot insure that it was automatically freed (consider SilentMode)
					m_ParamSet = ParamSet;
					break;
				}
				if (++m_NextParamSetInStack >= m_ParamSetStack.Length)	// try another one
					m_NextParamSetInStack = 0;

				if (m_NextParamSetInStack == entry) {					// haven't found any available entry
					Debug.LogErrorFormat("Error: not enough /Menu/MaxStacked ! (Current = {0})\n", m_ParamSetStack.Length);
					m_ParamSet = ParamSet;
					break;
				}
			}
		}
		// The frame stamp is refreshed on every call, even when the set was already owned, so that
		// an active menu's slot never looks stale.
		m_ParamSet.m_Owner = this;						// Make it current for this menu
		m_ParamSet.m_CurrentMenuOnFrame = CGameSys.m_NbFrame;
	}

	// Free a slot from the ParamSet array
	//-------------------------------------
	public void FreeParamSet() {
		m_ParamSet.m_Owner = null;						// Free the current ParamSet used
		m_ParamSet = null;
	}

	public override string ToString() {
		return m_Name ?? "--null--";
	}

	// ClearGui exit
	//---------------
	public void Dispose() { Uninit(); }

	// GetScreenMode
	//---------------
	public EScreenMode GetScreenMode() {
		if ((m_Flag & EFlag.es_FitScreen) != 0)
			return EScreenMode.e_FitHeight;
		if ((m_Flag & EFlag.es_WideScreen) != 0)
			return EScreenMode.e_Wide;
		return EScreenMode.e_Full;
	}

	// ParseVariable
	//===============
	public SMenuVariable ParseVariable(string Buf, ref int Offset) {		// Additional build-in variable
		SVariableStatic var = CMenuManagerSys.m_pCurrent.ParseVariable(this, Buf, ref Offset);
		if (var != null)
			return var;

		string pName = CToo.GetString(Buf, ref Offset, true);
		if (pName.Length == 0) {
			Debug.LogWarningFormat("Warning: no name specified after keyword 'def' in menu '{0}'\n", m_Name);
			return null;
		}
		if (pName[0] == '$') {												// Variable "$i/TooDc" specified
			SVariableRealTime	RealTime = GetVariableRT(pName);
			if (RealTime == null) {
				RealTime = new SVariableRealTime() { Name = pName };
				RealTime.Entry.m_Name = RealTime.Name;
				m_DicVariableRT.Add(pName.ToLowerInvariant(), RealTime);
				m_NbVariableRT++;
			}
			// When a real-time variable is redefined, its value and its back value are both
			// overwritten with the new text.
			RealTime.Value = RealTime.Entry.m_Back = CToo.GetString(Buf, ref Offset, true);			// Set if back ground to the new value
			return RealTime;
		}
		// Static variables are limited to es_MaxInitVariable (256) per parse; once the limit is
		// reached, further definitions are dropped and null is returned.
		if (m_NbInitVariable >= es_MaxInitVariable) {
			Debug.LogWarningFormat("Warning: too much InitVariables defined in menu '{0}' (Max = {1:D})\n", m_Name, es_MaxInitVariable);
			CAssert.Check(false);
			return null;
		}
		var = m_pInitVariable[m_NbInitVariable++];
		var.Name = pName;
		// Dictionary.Add throws if a static variable with the same lowercase name is already
		// defined; ParseDefAndAdd avoids this by looking the name up first.
		m_DicInitVar.Add(pName.ToLowerInvariant(), var);
		return var;
	}
	public static SVariableRealTime GetVariableRT(string Name, bool AlreaydLowercase = false) {
		if (!AlreaydLowercase)
			Name = Name.ToLowerInvariant();
		SVariableRealTime	var;
		if (m_DicVariableRT.TryGetValue(Name, out var))
			return var;
		return null;
	}
	public static SVariableStatic GetVariableStatic(string Name, bool AlreaydLowercase = false) {
		if (!AlreaydLowercase)
			Name = Name.ToLowerInvariant();
		SVariableStatic	var;
		if (m_DicInitVar.TryGetValue(Name, out var))
			return var;
		return null;
	}
	public static SMenuVariable GetVariable(string Name) {
		Name = Name.ToLowerInvariant();
		SVariableRealTime	RealTime;
		if (m_DicVariableRT.TryGetValue(Name, out RealTime))
			return RealTime;
		SVariableStatic		Static;
		if (m_DicInitVar.TryGetValue(Name, out Static))
			return Static;
		return null;
	}

	// GetVariableValue / Float
	//==========================
	public double GetVariableValue(string Name) {
		if (Name.Length == 0)
			return 0;
		return CInterpreter.Eval(CToo.AutoConvertToNewIni(Name));
	}
	public float GetVariableFloat(string Name) {
		if (Name.Length == 0)
			return 0;
		return (float)CInterpreter.Eval(CToo.AutoConvertToNewIni(Name));
	}

	// From hex
	//==========
	public static Color	GetColorFromVariable(string Name) {
		return GetColorFromHex((uint)CInterpreter.Eval(Name));
	}
	public static Color GetColorFromHex(string Col) {
		uint	ColHex;
		if (CToo.TryParseHex(Col, out ColHex, true))
			return GetColorFromHex(ColHex);
		// A literal "0" that is not accepted as hex means fully transparent black, not the white
		// fallback used for bad input.
		if (Col == "0")
			return new Color(0, 0, 0, 0);
		Debug.LogWarningFormat("Warning: {0} isn't a Hex color{1}", Col, CMenuItem.GetCurrentParsedItemInfo());
		return Color.white;
	}
	/// <summary>
	/// Shared scratch buffer, so this method is not reentrant across threads.
	/// </summary>
	static readonly float[]	m_Argb = new float[4];
	/// <summary>
	/// The packed value is read as 0xAARRGGBB: the loop stores the bytes from the lowest up (B, G,
	/// R, A) and then reorders them into RGBA. For example, 0x80FF0000 gives red with alpha
	/// 128/255.
	/// </summary>
	public static Color GetColorFromHex(uint ColHex) {
		for (int c = 0; c < 4; c++) {
			m_Argb[c] = (ColHex & 0xFF) / 255.0f;
			ColHex >>= 8;
		}
		return new Color(m_Argb[2], m_Argb[1], m_Argb[0], m_Argb[3]);
	}

	// GetVarFont
	//============
	public CVarFont GetVarFont(string Name) {
		for (int i=0; i<m_NbVarFont; i++)
			if (m_pVarFont[i].m_Name.Equals(Name, StringComparison.OrdinalIgnoreCase))
				return m_pVarFont[i];
		return null;
	}

	// Parse rects
	//=============
	static readonly string[]	es_ParseRectCorner = new string[] { "left x", "up y", "right x", "down y" };
	static readonly string[]	es_ParseRectDelta = new string[] { "x", "y", "width", "height" };
	/// <summary>
	/// Reads four values. With Delta, they are x, y, width and height. Otherwise they are corner
	/// coordinates, converted to a size: a left of 100 and a right of 300 give a width of 200. A
	/// missing value stops reading and leaves the remaining fields unchanged.
	/// </summary>
	public int ParseRect(string Buf, int Offset, ref Rect MyRect, string Keyword, string Menu, bool Delta = true) {
		for (int e = 0; e < 4; e++) {
			string pName = CToo.GetString(Buf, ref Offset, true);
			if (pName.Length == 0) {
				Debug.LogWarningFormat("Warning: no '{0}' specified for rectangle after '{1}' in '{2}'\n", Delta ? es_ParseRectDelta[e] : es_ParseRectCorner[e], Keyword, Menu);
				break;
			}
			float value = GetVariableFloat(pName);
			switch (e) {									// Position corner
				case 0: MyRect.x = value; break;
				case 1: MyRect.y = value; break;
				case 2: MyRect.width = value; break;
				case 3: MyRect.height = value; break;
			}
		}
		if (!Delta) {
			MyRect.width -= MyRect.x;
			MyRect.height -= MyRect.y;
		}
		return Offset;
	}

	// Parse a DEF or and add
	//========================
	public int ParseDefAndAdd(string Buf, int Offset = 0, bool ParsingAdd = false) {
		int OffsetBeg = Offset;
		string	VarName = CToo.GetString(Buf, ref OffsetBeg, true);
		SMenuVariable	var = GetVariable(VarName);
		if (var == null && !ParsingAdd)
			var = ParseVariable(Buf, ref Offset);
		else
			Offset = OffsetBeg;
		if (var == null) {
			if (ParsingAdd) {
				if (VarName.Length == 0)
					Debug.LogWarningFormat("Warning: no Variable specified after 'Add' {0}\n", CMenuItem.GetCurrentParsedItemInfo());
				else
					Debug.LogWarningFormat("Warning: Variable '{0}' is not defined (in 'Add' {1})\n", VarName, CMenuItem.GetCurrentParsedItemInfo());
			}
			return Offset;												// continue after the string ignored...
		}

		SVariableRealTime	RealTime = var as SVariableRealTime;
		if (RealTime != null) {
			// Offset == OffsetBeg means an existing variable was found, so the name has not been
			// consumed yet and the following word is the new value.
			if (!ParsingAdd && Offset == OffsetBeg) {
				VarName = CToo.GetString(Buf, ref Offset, true);
				RealTime.Entry.SetValue(VarName);
			}
			return Offset;
		}

		Offset = CToo.GoTo1stChar(Buf, Offset);									// Optimize in case we find whitespaces
		OffsetBeg = Offset;
		VarName = CToo.GetString(Buf, ref Offset, false);		// Evaluate math characters
		if (VarName.Length == 0) {
			Debug.LogWarningFormat("Warning: no Variable/Value specified after 'Add {0}' {1}\n", var.Name, CMenuItem.GetCurrentParsedItemInfo());
		}
		double		Result;
		string		pName2 = CToo.GetString(Buf, ref Offset, true);
		bool		Parse3rd = false;
		if (pName2.Length > 0) {
			char c = pName2[0];
			// A second word that starts like an operand ends the value only when nothing follows
			// it on the line. Anything else, or an operator character, means the whole rest of the
			// line is one expression.
			if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-') {			// First char of a possible math. expression ?
				Offset = CToo.GoTo1stChar(Buf, Offset);							// Optimize in case we find whitespaces
				char eol = CToo.GetChar(Buf, Offset);
				if (eol != '\r' && eol != '\n' && eol != '\0')
					Parse3rd = true;
			}
			else {
				Parse3rd = true;
			}
		}
		// With exactly two operands and no operator, the result is their product, so "def a 2 3"
		// sets a to 6.
		if (!Parse3rd) {
			Result = GetVariableValue(VarName);
			if (pName2.Length > 0)
				Result *= GetVariableValue(pName2);
		}
		else {
			Offset = Buf.IndexOf('\n', Offset);
			if (Offset < 0)
				Offset = Buf.Length;
			else if (Buf[Offset-1] == '\r')
				Offset--;
			Result = CInterpreter.Eval(Buf.Substring(OffsetBeg, Offset - OffsetBeg));
		}
		SVariableStatic		Static = var as SVariableStatic;
		// Static is non-null here because every variable that is not a real-time one comes from
		// the static pool.
		if (ParsingAdd)
			Static.Value += Result;
		else
			Static.Value = Result;
		return Offset;
	}

	// Parse Padding
	//===============
	public int ParsePad(string Buf, int Offset, CTooFont pFont, string pName) {
		int i = 0;
		for (; ; ) {
			int OffsetBeg = Offset;
			string	varName = CToo.GetString(Buf, ref OffsetBeg, true);
			if (varName.Length == 0)
				break;
			Offset = OffsetBeg;
			i++;
			if (varName != ".") {
				float Value = GetVariableFloat(varName);
				switch (i) {
					case 1: pFont.m_Padding.xl = Value; break;
					case 2: pFont.m_Padding.yu = Value; break;
					case 3: pFont.m_Padding.xr = Value; break;
					case 4: pFont.m_Padding.yd = Value; break;
				}
			}
		}
		if (i > 0) {
			if (i < 2)
				pFont.m_Padding.yu = pFont.m_Padding.xl;
			if (i < 3)
				pFont.m_Padding.xr = pFont.m_Padding.xl;
			if (i < 4)
				pFont.m_Padding.yd = pFont.m_Padding.yu;
		}
		else {
			Debug.LogWarningFormat("Warning: no padding value specified after 'Pad' for '{0}' in menu '{1}'\n", pName, m_Name);
		}
		return Offset;
	}
	// Add "GetFullVersion"
	// #GetFullVersion "" 704 87 39 200
	//======================
	public int AddGetFullVersion(CMenu.EReload Reload, string Name, int Depth = 0, string Buf = null, int Offset = 0) {
		if (CGameSys.m_Trial && !CMenuManagerSys.m_NeverGetFullVersion) {
			if (Depth < 10) {
				string inc = CTooFile.PutName(Name, "GetFullVersion.def");
				if (ParseFile(inc, Depth + 1) == 0)
					Debug.LogWarningFormat("Warning: can't open include file '{0}' in menu '{1}' ?!?\n", inc, m_Name);
			}
			else {
				Debug.LogWarning("Warning: too much include file depth !! (Max = 10)\n");
			}

			if (Buf != null) {
				string pName;
				pName = CToo.GetString(Buf, ref Offset, true);
				if (pName.Length > 0) {			// then add an "Item.def" item at the specified location
					CMenuItem	Item = NewItem(Reload);
					Item.ParsePos(Buf, ref Offset, this, false, "GetFullVersion");
					Item.m_gi.m_Justify = Vector2.zero;
					Item.LastInit(true);
				}
			}
		}
		return Offset;
	}

	// GetTimeBack
	//=============
	public float GetTimeBack() {											// Specify slider 'power' on back time (either from component or item type)
		// A negative m_TimeBack means the time is taken from parameter $1 of the menu's current
		// parameter set, so a set must be attached.
		if (m_TimeBack < 0)
			return m_ParamSet.m_Param[0].GetFloat();
		return m_TimeBack;
	}

	// NewItem
	//=========
	public CMenuItem NewItem(EReload Reload) {
		CMenuItem	item;
		if ((Reload & EReload.e_Reload_Same) == 0) {
			// New items are pushed onto the front of the list, so m_pItemList ends up in reverse
			// order; Init rebuilds the forward order into m_pItem.
			item = new CMenuItem(this) { m_Next = m_pItemList };
			m_pItemList = item;
			item.NewCfg(3);
		}
		else {
			item = m_pItem[m_NbItem];
			item.SetDefault();
		}
		return item;
	}

	// Pre-Processor
	//===============

	// Returns basically the next line to parse from
	// return -1 in case of error
	public int PreProcessIf(string Buf, ref int Offset, int NextLine, bool Not = false) {
		string a = CToo.GetString(Buf, ref Offset, true);
		float value1 = GetVariableFloat(a);
		a = CToo.GetString(Buf, ref Offset, true);
		bool bConditionOk;

		if (a.Length > 0) {
			float value2 = GetVariableFloat(a);
			bConditionOk = value1 == value2 ^ Not;
		}
		else 
			bConditionOk = value1 != 0f ^ Not;

		if (bConditionOk)
			return NextLine;
		// Only the next '#' directive is examined, so nested #if blocks inside a skipped branch
		// are not tracked.
		int endIf = Buf.IndexOf("\n#", Offset);
		if (endIf >= 0) {
			Offset = endIf + 1;
				
			a = CToo.GetStringLower(Buf, ref Offset, true);
			switch (a) {
				case "#endif":
				case "#else":
					return CToo.GoToNextLine(Buf, endIf + 1);
				case "#elif":
					return PreProcessIf(Buf, ref Offset, CToo.GoToNextLine(Buf, endIf + 1), false);
				case "#elifnot":
					return PreProcessIf(Buf, ref Offset, CToo.GoToNextLine(Buf, endIf + 1), true);
				default:
					Debug.LogWarningFormat("Warning: Unknown preprocessor command{0}", CMenuItem.GetCurrentParsedItemInfo());
					return -1;
			}
		}
		else {
			Debug.LogWarningFormat("No #endif found {0}", CMenuItem.GetCurrentParsedItemInfo());
			return NextLine;
		}
	}

	/// <summary>
	/// Returns null when the line was a preprocessor directive, which NextLine may have changed,
	/// and otherwise returns the lowercase keyword for the caller.
	/// </summary>
	public string Preprocess(string Buf, ref int Offset, ref int NextLine) {
		string	command = CToo.GetStringLower(Buf, ref Offset, true);
		if (command == "#if") {
			NextLine = PreProcessIf(Buf, ref Offset, NextLine);
		}
		else if (command == "#ifnot") {
			NextLine = PreProcessIf(Buf, ref Offset, NextLine, true);
		}
		else if (command == "#else" || command == "#elif" || command == "#elifnot") {
			// Reaching #else or #elif means an earlier branch was taken, so everything up to #endif
			// is skipped. If #endif is missing, NextLine becomes -1 and parsing stops.
			NextLine = Buf.IndexOf("\n#endif", Offset);
			if (NextLine >= 0)
				NextLine++;
			else {
				Debug.LogWarningFormat("Warning: no '#endif' after '#else' in menu {0}", m_Name);
			}
		}
		else if (command == "#endif") {
		}
		else { return command; }
		return null;
	}

	// Parse menu file
	//=================
	public int ParseFile(string Name, int Depth = 0, bool Buffered = false, EReload Reload = (EReload)0, int Offset = 0) {
		string pFile = null;
		string SaveParseFile = m_ParsedFile;
		if (!Buffered) {
			string Path = "";
			// First pass: the additional path if one is set, otherwise the default path. Second
			// pass: the default path, only when an additional path exists.
			for (int i = 0; i < 2; i++) {
				if (i != 0) {
					if (CMenuManagerSys.m_AdditionalPath == null)
						break;
					Path = CMenuManagerSys.m_Path;
				}
				else
					Path = CMenuManagerSys.m_AdditionalPath ?? CMenuManagerSys.m_Path;		// First, try AdditionalPath, then the default one
				Path = Path + CTooFile.GetName(Name);
				pFile = CTooFile.GetContent(Path);
				if (CTooFile.m_IsContent && pFile == null)
					break;
				if (pFile != null) {
					Name = Path;
					break;
				}
			}
			// Encrypted or packed content is not parsed here; the menu is only flagged es_Crypted
			// and the call reports success.
			if ((CTooFile.m_IsContent && pFile == null) || (pFile != null && (CToo.StartsWith(pFile, "TooDc", 0) || CToo.StartsWith(pFile, "TooDCeX", 0)))) {
				m_Flag |= EFlag.es_Crypted;
				return 1;												// Return with success
			}
			if (pFile == null)
				return 0;												// File not found

			// Only the top-level file records the path, timestamp and size used later to detect
			// edits for automatic reload.
			if (Depth == 0) {
				m_DirectPathName = CTooFile.m_LastFileDirectPath;
				m_FileTime = CTooFile.m_LastFileLastWriteTime;
				m_TextSize = pFile.Length;
			}

			pFile = CToo.RemoveComment(pFile, true, true, true);
			if (pFile.Length == 0)
				return 1;

			CMenuItem.m_CurrentParsedMenu = this;			// Maintains the current parsed menu & item (for debugging purposes)
			CMenuItem.m_CurrentParsedItem = null;
			m_ParsedFile = Name;
		}
		else {
			pFile = Name;
		}

		int NextLine = Offset;
		string Buf = pFile;

		for (;;) {
			Offset = NextLine;
			NextLine = CToo.GoToNextLine(Buf, Offset);
			if (Offset < 0)
				break;

			string cmd = Preprocess(Buf, ref Offset, ref NextLine);
			if (cmd == null || cmd.Length == 0) { }
			else if (cmd == "include") {
				if (Depth < 10) {
					cmd = CToo.GetString(Buf, ref Offset, true);
					if (cmd.Length > 0) {
						// Name is overwritten with the include path, so later includes, and the
						// final AddGetFullVersion call, resolve relative to the last included
						// file.
						Name = CTooFile.PutName(Name, cmd);		// Include from same path than current file
						if (ParseFile(Name, Depth + 1, false, Reload) == 0)
							Debug.LogWarningFormat("Warning: can't open include file '{0}' in menu '{1}' ?!?\n", Name, m_Name);
					}
					else {
						Debug.LogWarningFormat("Warning: no file name specified after Include in menu '{0}' ?!?\n", m_Name);
					}
				}
				else {
					Debug.LogWarning("Warning: too much include file depth !! (Max = 10)\n");
					CAssert.Check(false);
				}
			}
			else if (cmd == "break") {		// Debugging command
				Debug.LogWarningFormat("Break from '{0}'{1} [For Debugging]\n", cmd, CMenuItem.GetCurrentParsedItemInfo());
			}
			else if (cmd == "def") {					// Create a multi-purpose variable with the specified name and set it's value
				Offset = ParseDefAndAdd(Buf, Offset);
			}
			else if (cmd == "add") {					// Add to a Script Var
				Offset = ParseDefAndAdd(Buf, Offset, true);
			}
			else if (cmd == "rungame") {				// Avoid the 'Refusing engine review' flaw when using a menu without a game
				m_Flag |= EFlag.es_RunGame;
			}
			else if (cmd == "onlyinputfrommouse") {		// Hum...
				m_Flag |= EFlag.es_OnlyInputFromMouse;
			}
			else if (cmd == "defaultfontjustifies") {	// Make the default font align text whatever is specified in the menu file
				CMenuManagerSys.m_DefaultFontJustifies = true;
			}
			else if (cmd == "nevergetfullversion") {	// Make the whole app a non trial one
				CMenuManagerSys.m_NeverGetFullVersion = true;
			}
			else if (cmd == "background") {				// Specify a new background, if not specified, use the default one, if specified ".", then don't change the background
				// A 'background' line first releases any earlier images, so only the last
				// 'background' line in a menu takes effect.
				if (m_pBackGround != null) {
					m_pBackGround.Release();
					m_pBackGround = null;
				}
				if (m_pBackGroundIfNoGame != null) {
					m_pBackGroundIfNoGame.Release();
					m_pBackGroundIfNoGame = null;
				}
				m_BackgroundScene = null;
				cmd = CToo.GetString(Buf, ref Offset, true);
				string lowercaseCmd = cmd.ToLower();
				m_BackColor = Color.white;
				if (lowercaseCmd == "#3d") {						// must be "#3d" # "..." # ["..."]"
					m_Flag |= EFlag.es_Background3D;
					cmd = CToo.GetString(Buf, ref Offset, true);
					lowercaseCmd = cmd.ToLower();
				}
				else if (lowercaseCmd == "#scene") {				// must be "#scene" # "..." # "..." # ["..."]"
					m_BackgroundScene = CToo.GetString(Buf, ref Offset, true);
					cmd = CToo.GetString(Buf, ref Offset, true);
					lowercaseCmd = cmd.ToLower();
				}
				if (cmd.Length > 0) {							// must be "Background" {#3d}/{#scene "..."} # "..." [# "..." ["..." ["..."]]]
					bool	ParseNextArgs = false, GameInBackground = false;
					if (lowercaseCmd == "#previousmenu") {
						m_FullScreen = false;
						m_Flag |= EFlag.es_GetFullVersion;
					}
					else if (lowercaseCmd == "#game") {
						m_FullScreen = false;
						m_Flag |= EFlag.es_GetFullVersion | EFlag.es_BgGame;
						GameInBackground = true;
						cmd = CToo.GetString(Buf, ref Offset, true);
						ParseNextArgs = cmd.Length > 0;
					}
					else if (lowercaseCmd == "#none")
						m_FullScreen = true;								// automatically detect if full screen is opaque
					else {
						m_FullScreen = true;
						ParseNextArgs = true;
					}

					if (ParseNextArgs) {
						string pFileExt = cmd;
						int offset = Offset;
						cmd = CToo.GetString(Buf, ref offset, true);
						// With more arguments, the optional words are, in order: zone (four
						// values, or "."), color, "Rounded", and, for #game, an image for when no
						// game is present. Each "." keeps the default.
						if (cmd.Length > 0) {						// "Background" # ".." # ".." # ".." # ".."
							m_Flag |= EFlag.es_GetFullVersion;
							if (cmd != ".") {
								Offset = ParseRect(Buf, Offset, ref m_BackZone, "Background", m_Name);
								m_FullScreen = false;
							}
							else
								Offset = offset;
							cmd = CToo.GetString(Buf, ref Offset, true);
							if (cmd.Length > 0) {					// "Background" # ".." # ".." # ".." # "..", read next
								if (cmd != ".") {
									m_BackColor = GetColorFromHex(cmd);
								}
								cmd = CToo.GetString(Buf, ref Offset, true);
								if (cmd.Length > 0) {				// "Background" # ".." # ".." # ".." # "..", read next
									if (cmd == ".") {
									}
									else if (cmd.Equals("Rounded", StringComparison.OrdinalIgnoreCase)) {
										m_Flag |= EFlag.es_BgRounded;
									}
									else {
										Debug.LogWarningFormat("Warning: unknown parameter '{0}' specified after 'Background' in menu '{1}'\n", cmd, m_Name);
									}
									// Background fill parameters
									//----------------------------
									if (GameInBackground) {
										cmd = CToo.GetString(Buf, ref Offset, true);
										if (cmd.Length > 0)
											m_pBackGroundIfNoGame = CImage.Get(cmd);
									}
								}
							}
						}
						else {										// "Background" # ".." # ".." # ".." OR "Background" # ".."
							// Without a zone, the background covers the whole virtual screen:
							// 1280x720 when widescreen, otherwise 960x720.
							m_BackZone = new Rect(0, 0, (m_Flag & EFlag.es_WideScreen) != 0 ? 1280 : 960, 720);
							m_Flag |= EFlag.es_DefaultBgSize;
							if (!GameInBackground)
								m_FullScreen = true;
						}
						//----------------------
						// Background image file
						//----------------------
						if (pFileExt != ".")
							m_pBackGround = CImage.Get(pFileExt, true, (m_Flag & EFlag.es_Background3D) != 0);
						if (m_pBackGround != null && m_pBackGround.IsRounded() || m_pBackGroundIfNoGame != null && m_pBackGroundIfNoGame.IsRounded()) {
							m_Flag |= EFlag.es_BgRounded;
						}
					}
				}
				else {
					Debug.LogWarningFormat("Warning: nothing specified after 'Background' in menu '{0}'\n", m_Name);
				}
			}
			else if (cmd == "cursorzone") {				// Mouse cursor hotzone
				Offset = ParseRect(Buf, Offset, ref CMenuManagerSys.m_CursorZone, cmd, m_Name, false);
			}
			else if (cmd == "imageselected") {			// Menu item selected
				if (CMenuManagerSys.m_pImageSelected != null) {
					Debug.LogWarningFormat("Warning: 'ImageSelected' globally specified more than 1 time (from menu '{0}')\n", m_Name);
				}
				else {
					cmd = CToo.GetString(Buf, ref Offset, true);
					CMenuManagerSys.m_pImageSelected = CImage.Get(cmd);
				}
			}
			else if (cmd == "item") {
				// Create placeholder for new item
				CMenuItem	Item = NewItem(Reload);

				// New items start from the default font, m_pVarFont[0]; a missing font background
				// name means no background image.
				Item.m_Index = m_NbItem;			// Copy default font
				Item.m_gi.m_FontParam.CopyFrom(m_pVarFont[0]);
				Item.m_gi.m_pFont = m_pVarFont[0].m_pFont;
				Item.m_gi.m_pFontBg = (m_pVarFont[0].m_BackgroundName.Length > 0) ? CImage.Get(m_pVarFont[0].m_BackgroundName) : null;
				Item.m_gi.m_Name = CToo.GetString(Buf, ref Offset, true);					// Name for pparsing

				// Item.Init may consume several lines, so NextLine is moved past the item
				// definition.
				NextLine = Offset = Item.Init(Buf, Offset, this);				// Finishes the item parse depending its type

				// The first item that has an action becomes the initial selection.
				if (m_pItemLink[0] == null && Item.m_NbAction != 0) {
					m_pItemLink[0] = Item;
					m_FocusItemNum = m_NbItem;
				}

				m_NbTotalItem++;
				m_NbItem++;
				CMenuManagerSys.m_pCurrent.NewItemCreated(this);
			}
			else if (cmd == "font") {					// Specify a new font
				cmd = CToo.GetString(Buf, ref Offset, true);
				if (cmd.Length > 0) {				// Font variable name
					CVarFont	pFont = GetVarFont(cmd);				// search for an existing CVarFont with that Name
					if (pFont == null) {			// if not, create an entry if possible
						if (m_NbVarFont < es_MaxVarFont) {
							pFont = m_pVarFont[m_NbVarFont++];
						}
						else {
							Debug.LogWarningFormat("Warning: too much fonts defined in menu '{0}' (Max = {1:D})\n", m_Name, es_MaxVarFont);
						}
					}
					else if (!cmd.Equals("Default", StringComparison.OrdinalIgnoreCase) && !cmd.Equals("Selected", StringComparison.OrdinalIgnoreCase)) {
						Debug.LogFormat("Info: font '{0}' defined more than once in menu '{1}'\n", pFont.m_Name, m_Name);
					}

					if (pFont != null) {
						// Precedent values copied from last font found
						if (pFont != m_pVarFont[0])
							pFont.CopyFrom(m_pVarFont[0]);
						else {					// Default font
							pFont.m_BackgroundName = "RectangleBlend";
							pFont.m_BackgroundType = CTooFont.EBackgroundType.e_Specified;
							pFont.m_LineHeight = 1.15f;
							pFont.m_AddSpace = 3;
						}
						pFont.m_Name = cmd;
						cmd = CToo.GetString(Buf, ref Offset, true);		// Shader name
						if (cmd.Length > 0) {
							pFont.m_pFont = CMenuManagerSys.GetFont(cmd);
							cmd = CToo.GetString(Buf, ref Offset, true);	// Font size
							if (cmd.Length > 0) {
								pFont.m_Width = GetVariableFloat(cmd);
								cmd = CToo.GetString(Buf, ref Offset, true);	// Font size
								if (cmd.Length > 0) {
									pFont.m_Height = GetVariableFloat(cmd);
									cmd = CToo.GetString(Buf, ref Offset, true);	// Font color
									if (cmd.Length > 0) {
										pFont.m_ImageColor = pFont.m_Color = GetColorFromVariable(cmd);
										cmd = CToo.GetString(Buf, ref Offset, true);	// Background
										if (cmd.Length > 0) {
											bool	bLeftRightCentered = false;
											pFont.m_BackgroundColor = GetColorFromVariable(cmd);
											for (; ; ) {
												cmd = CToo.GetString(Buf, ref Offset, true);
												if (cmd.Length == 0)
													break;
												bool	Jump = false;
												if (cmd.Equals("NoSymbolSelected", StringComparison.OrdinalIgnoreCase))
													pFont.m_NoSymbolSelected = true;
												else if (cmd.Equals("NoAutoShrink", StringComparison.OrdinalIgnoreCase))
													pFont.m_AutoShrink = false;
												else if (cmd.Equals("#NoBg", StringComparison.OrdinalIgnoreCase)) {
													pFont.m_ImageColor = pFont.m_BackgroundColor;
													pFont.m_BackgroundColor = CGui.es_Color_Transparent;
													pFont.m_BackgroundName = string.Empty;
													pFont.m_BackgroundType = CTooFont.EBackgroundType.e_NoBg;
												}
												else if (cmd.Equals("Pad", StringComparison.OrdinalIgnoreCase)) {
													Offset = ParsePad(Buf, Offset, pFont, pFont.m_Name);
												}
												else if (cmd.Equals("ImgColor", StringComparison.OrdinalIgnoreCase)) {
													cmd = CToo.GetString(Buf, ref Offset, true);
													pFont.m_ImageColor = GetColorFromVariable(cmd);
												}
												else if (cmd.Equals("PropWidth", StringComparison.OrdinalIgnoreCase))
													pFont.m_Flag &= ~CTooFont.EFlag.e_FixedWidth;
												else if (cmd.StartsWithCase("FixedWidth")) {
													pFont.m_Flag |= CTooFont.EFlag.e_FixedWidth;
													float value = GetVariableFloat(cmd.Substring("FixedWidth".Length));
													if (value != 0)
														pFont.m_MaxWidth = value;
												}
												else if (cmd.StartsWithCase("AS"))
													pFont.m_AddSpace = GetVariableFloat(cmd.Substring(2));
												else if (cmd.StartsWithCase("LH"))
													pFont.m_LineHeight = GetVariableFloat(cmd.Substring(2));
												else if (cmd.StartsWithCase("Shadow")) {
													pFont.m_Shadow = 0.085f;
													if (cmd.Length > 6)
														pFont.m_Shadow *= GetVariableFloat(cmd.Substring(6));
												}
												else if (!bLeftRightCentered) {		// Left Center Right
													if (cmd.Equals("Center", StringComparison.OrdinalIgnoreCase))
														pFont.m_JustifyH = CGui.EAlign.e_Center;
													else if (cmd.Equals("Left", StringComparison.OrdinalIgnoreCase))
														pFont.m_JustifyH = CGui.EAlign.e_Left;
													else if (cmd.Equals("Right", StringComparison.OrdinalIgnoreCase))
														pFont.m_JustifyH = CGui.EAlign.e_Right;
													else
														Jump = true;
													if (!Jump)
														bLeftRightCentered = true;
												}
												else {														// Up Center Down
													if (cmd.Equals("Center", StringComparison.OrdinalIgnoreCase))
														pFont.m_JustifyV = CGui.EAlign.e_Center;
													else if (cmd.Equals("Up", StringComparison.OrdinalIgnoreCase) || cmd.Equals("Top", StringComparison.OrdinalIgnoreCase))
														pFont.m_JustifyV = CGui.EAlign.e_Left;
													else if (cmd.Equals("Down", StringComparison.OrdinalIgnoreCase) || cmd.Equals("Bottom", StringComparison.OrdinalIgnoreCase))
														pFont.m_JustifyV = CGui.EAlign.e_Right;
													else
														Jump = true;
												}

												if (Jump) {
													pFont.m_BackgroundName = cmd;
													pFont.m_BackgroundType = CTooFont.EBackgroundType.e_Specified;
												}
											}
										}
										else {
											Debug.LogWarningFormat("Warning: no background color specified for 'Font {0}' in menu '{1}'\n", pFont.m_Name, m_Name);
										}
									}
									else {
										Debug.LogWarningFormat("Warning: no color specified for 'Font {0}' in menu '{1}'\n", pFont.m_Name, m_Name);
									}
								}
								else {
									Debug.LogWarningFormat("Warning: no height specified for 'Font {0}' in menu '{1}'\n", pFont.m_Name, m_Name);
								}
							}
							else {
								Debug.LogWarningFormat("Warning: no width specified for 'Font {0}' in menu '{1}'\n", pFont.m_Name, m_Name);
							}
						}
						else {
							Debug.LogWarningFormat("Warning: no shader specified for 'Font {0}' in menu '{1}'\n", pFont.m_Name, m_Name);
						}

						// Deep copy of the item
						//-----------------------
						if (pFont.m_Name.Equals("Font3D", StringComparison.OrdinalIgnoreCase)) {				// The name must imply the font type (3d, bg...)
							if ((CMenuManagerSys.m_Font3dParam.m_Flag & (CTooFont.EFlag.e_Render3d)) != 0) {
								Debug.LogWarningFormat("Warning: '{0}' specified more than once (in {1})\n", pFont.m_Name, m_Name);
							}
							CMenuManagerSys.m_pFont3d = pFont.m_pFont;
							CMenuManagerSys.m_Font3dParam.CopyFrom(pFont);
							CMenuManagerSys.m_Font3dParam.m_Flag |= CTooFont.EFlag.e_Render3d;
							CMenuManagerSys.m_Font3dParam.m_Type = CTooFont.EType.e_Type_Extended;
						}
					}
				}
				else {
					Debug.LogWarningFormat("Warning: no name specified after keyword 'Font' in menu '{0}'\n", m_Name);
				}
			}
			else if (cmd == "fontsize") {
				cmd = CToo.GetString(Buf, ref Offset, true);
				if (cmd.Length > 0) {				// Font variable name
					CVarFont	pFont = GetVarFont(cmd);			// search for an existing CVarFont with that Name
					if (pFont != null) {										// if not, create an entry if possible
						cmd = CToo.GetString(Buf, ref Offset, true);		// Shader name
						if (cmd.Length == 0) {
							Debug.LogWarningFormat("Warning: no width specified for 'Font {0}' in menu '{1}'\n", pFont.m_Name, m_Name);
						}
						else {
							pFont.m_Width = GetVariableFloat(cmd);
							cmd = CToo.GetString(Buf, ref Offset, true);	// Font size
							if (cmd.Length == 0) {
								Debug.LogWarningFormat("Warning: no height specified for 'Font {0}' in menu '{1}'\n", pFont.m_Name, m_Name);
							}
							else {
								pFont.m_Height = GetVariableFloat(cmd);
								cmd = CToo.GetString(Buf, ref Offset, true);	// Font color
							}
						}
					}
					else {
						Debug.LogWarningFormat("Warning: Font '{0}' specified after 'FontSize' doesn't exist in menu '{1}'\n", cmd, m_Name);
					}
				}
				else {
					Debug.LogWarningFormat("Warning: no name specified after keyword 'FontSize' in menu '{0}'\n", m_Name);
				}
			}
			else if (cmd == "fontcolor") {
				cmd = CToo.GetString(Buf, ref Offset, true);
				if (cmd.Length > 0) {				// Font variable name
					CVarFont	pFont = GetVarFont(cmd);			// search for an existing CVarFont with that Name
					if (pFont != null) {										// if not, create an entry if possible
						bool	bParsingDone = false;
						cmd = CToo.GetString(Buf, ref Offset, true);
						if (cmd != ".") {
							pFont.m_Color = GetColorFromVariable(cmd);
						}
						cmd = CToo.GetString(Buf, ref Offset, true);
						if (cmd.Length > 0) {
							if (cmd != ".") {
								pFont.m_BackgroundColor = GetColorFromVariable(cmd);
							}
							cmd = CToo.GetString(Buf, ref Offset, true);
							if (cmd.Length > 0) {
								if (cmd != ".") {
									pFont.m_ImageColor = GetColorFromVariable(cmd);
								}
								bParsingDone = true;
							}
						}
						if (!bParsingDone) {
							pFont.m_ImageColor = pFont.m_Color;
						}
					}
					else {
						Debug.LogWarningFormat("Warning: Font '{0}' specified after 'FontColor' doesn't exist in menu '{1}'\n", cmd, m_Name);
					}
				}
				else {
					Debug.LogWarningFormat("Warning: no name specified after keyword 'FontColor' in menu '{0}'\n", m_Name);
				}
			}
			else if (cmd == "blockrant") {				// don't rant this menu music (phtm...)
				m_Flag |= EFlag.es_NoRant;
			}
			else if (cmd == "rantprevious") {			// Keep rating from the previous menu (if was rating)
				m_Flag |= EFlag.es_RantPrevious;
			}
			else if (cmd == "allowpreview") {			// Won't block preview if fullscreen & transparent
				m_Flag |= EFlag.es_AllowPreview;
			}
			else if (cmd == "camnorotation") {			// Cam to face 0 direction
				m_Flag |= EFlag.es_CamNoRotation;
			}
			else if (cmd == "getfullversion") {			// Add Get full version
				Offset = AddGetFullVersion(Reload, Name, Depth, Buf, Offset);
				m_Flag |= EFlag.es_GetFullVersion;
			}
			else if (cmd == "nogetfullversion") {
				m_Flag |= EFlag.es_GetFullVersion;
			}
			else if (cmd == "selectsymbolscale") {		// Selected item letters scale
				cmd = CToo.GetString(Buf, ref Offset, true);
				m_SelectScale = GetVariableFloat(cmd);
			}
			else if (cmd == "silentmode") {
				m_Flag |= EFlag.es_SilentMode;
			}
			else if (cmd == "shrinkto") {				// Shrink menu from 1280/960
				cmd = CToo.GetString(Buf, ref Offset, true);
				if (cmd.Length > 0) {
					m_ShrinkLx = GetVariableFloat(cmd);
					cmd = CToo.GetString(Buf, ref Offset, true);
					if (cmd.Length > 0) {
						m_ShrinkRx = GetVariableFloat(cmd);
						cmd = CToo.GetString(Buf, ref Offset, true);
					}
					else {
						Debug.LogWarningFormat("Warning: no RightX specified after keyword 'ShrinkTo' in menu '{0}'\n", m_Name);
					}
				}
				else {
					Debug.LogWarningFormat("Warning: no LeftX specified after keyword 'ShrinkTo' in menu '{0}'\n", m_Name);
				}
			}
			else if (cmd == "loopmacro") {				// LoopMacro 3 / ... / LoopEnd
				cmd = CToo.GetString(Buf, ref Offset, true);
				int		i, Loop = (int)GetVariableValue(cmd);
				int		StartNextLine = NextLine;
				// Parses the body once per iteration from the same start; each pass returns at
				// 'loopend' with the line after it. With a count of 0, the body is still parsed
				// once by the outer loop.
				for (i = 0; i < Loop; i++)
					NextLine = ParseFile(Buf, Depth + 1, true, Reload, StartNextLine);
				if (NextLine == es_ParseEnd) {			// Couldn't find LoopEnd ?
					Debug.LogWarningFormat("Warning: 'LoopEnd' not found in menu '{0}' after 'LoopMacro'\n", m_Name);
					NextLine = -1;
				}
			}
			else if (cmd == "loopend") {				// LoopMacro N / ... / LoopEnd
				// Ends a buffered pass of the loop body and hands the caller the line after
				// 'loopend'.
				return NextLine;
			}
			else if (cmd == "menuenterparam") {								// MenuEnterParam 1
				cmd = CToo.GetString(Buf, ref Offset, true);
				if (cmd.Length > 0) {
					m_NbEnterParam = CToo.ParseInt(cmd, 0);							// Number of parameters given to the menu when its from a SubMenu link
				}
				else {
					Debug.LogWarningFormat("Warning: no number specified after keyword 'MenuEnterParam' in menu '{0}'\n", m_Name);
				}
			}
			else if (cmd == "widescreen") {
				m_Flag |= EFlag.es_WideScreen;
				m_Flag &= ~EFlag.es_FitScreen;
			}
			else if (cmd == "fullscreen") {
				m_Flag &= ~EFlag.es_WideScreen;
				m_Flag &= ~EFlag.es_FitScreen;
			}
			else if (cmd == "fitscreen") {
				m_Flag &= ~EFlag.es_WideScreen;
				m_Flag |= EFlag.es_FitScreen;
			}
			else if (cmd == "forcemusic") {
				cmd = CToo.GetString(Buf, ref Offset, true);
				m_Music = (EMusic)CToo.ParseInt(cmd, 0);
			}
			else {										// Unknown global keyword
				Debug.LogWarningFormat("Warning: Unknown global keyword '{0}' in menu '{1}' (line = '{2}')\n", cmd, m_Name, CToo.GetLine(Buf, ref Offset));
			}
		} // loop of menu parsing

		// -GetFullVersion when not specified
		if (Depth == 0 && (m_Flag & EFlag.es_GetFullVersion) == 0)
			AddGetFullVersion(Reload, Name);

		// Either return ERROR State or Current Menu Parse File name restored
		if (!Buffered) {
			m_ParsedFile = SaveParseFile;
			return 1;	// success
		}
		return es_ParseEnd;		// stopped by 'loopend' keyword
	}

	// Change the linker menu item (reached by up-down-left-right keyboard pressed)
	//------------------------------
	public bool MatchItemLink(EItemLink Link, bool DoIt, EItemLink From = EItemLink.e_IL_Current, CMenu pParent = null) {
		bool	Changed = false;
		if (m_pItemLink[(int)From] == null) {		// We may access it from CMenuManagerSys::Init() while 1st menu didn't parse
			if (m_pItem == null)	// Menu items not created yet
				return Changed;
			m_pItemLink[(int)From] = m_pItem[0];
		}
		if (m_pItemLink[(int)Link] != m_pItemLink[(int)From]) {		// if the new select link is different from current one, transfers
			if (!DoIt)
				return false;
			m_pItemLink[(int)Link] = m_pItemLink[(int)From];
			if (Link == 0)
				m_FocusItemNum = m_pItemLink[(int)Link].m_Index;	// Focus item number manually updated from here only !
			Changed = true;
		}
		CAssert.Check(Link != 0 || m_FocusItemNum == m_pItemLink[(int)Link].m_Index);

		if (DoIt)
			m_pMenuBackLink[(int)Link] = pParent;

		if (m_pItemLink[(int)Link].m_pSubMenu == null) {
			if (!DoIt)
				return true;
			if (Link == 0) {									// In the 1st link case, update current footprint
				CMenuManagerSys.m_pFocusMenu = this;
				CMenuManagerSys.m_pFocusItem = m_pItemLink[(int)Link];
				CMenuManagerSys.FocusedItemChanged();
			}
			return Changed;
		}
		return Changed | m_pItemLink[(int)Link].m_pSubMenu.MatchItemLink(Link, DoIt, From, this);
	}

	// Init the menu
	//===============
	public void Init(string Name, EReload Reload = 0) {
		if ((Reload & EReload.e_Reloading) != 0) {
			// During a reload pass, a menu already loaded as a sub-menu in the same global pass is
			// skipped.
			if (m_LoadCounted == m_GlobalLoadCount)				// Already loaded as sub-menu, so we must ignore it
				return;
			m_LoadCounted = m_GlobalLoadCount;
			Name = CTooFile.PutExt(m_Name, ".menu");
		}
		else 
			m_Name = CTooFile.PutExt(Name, string.Empty);
		string	Path = CMenuManagerSys.m_Path + Name;

		// First, reloads all the SubMenu specified in m_pItem list (in case we reload the menu manager tree at some point)
		if ((Reload & EReload.e_Reload_Sub) != 0) {
			for (int i = 0; i < m_NbItem; i++) {
				CMenuItem	Item = m_pItem[i];
				if (Item.m_Type == CMenuItem.EType.e_SubMenu && Item.m_pSubMenu != null && Item.m_pSubMenu.m_LoadCounted != m_GlobalLoadCount) {
					Item.m_pSubMenu.Init(null, Reload);
				}
			}
		}

		// Automatically check that date was modified (the same menu will be loaded from the UnityEngine.Resources if not available)
		if ((Reload & EReload.e_Reload_Auto) != 0) {
			// For automatic reload, the menu is reparsed only when the file on disk is newer than
			// the recorded time and can be read.
			bool	bReloading = false;
			if (m_DirectPathName != null && CTooFile.GetDate(m_DirectPathName) > m_FileTime) {
				string pFile = CTooFile.ReadAllFile(m_DirectPathName);
				if (pFile != null) {
					bReloading = true;
				}
			}
			if (!bReloading)
				return;		// no need of reload
		}

		// Re-load an existing menu
		int	SaveNbItem = m_NbItem;
		m_Flag = CMenuManagerSys.m_WideScreenDefault ? EFlag.es_WideScreen : 0;
		m_NbEnterParam = es_NbParam;
		// Parsing needs a parameter set for $1 to $5; it is freed again at the end of Init.
		SetParamSet();

		// Reload or loaded at first?
		if ((Reload & EReload.e_Reloading) != 0) {
			Debug.LogFormat("Reloading menu '{0}'\n", m_Name);
			Uninit();
		}
		else {
			m_pItemLink[3] = null;
			m_ParamSet.ClearParams();
		}

		// Reset menu state
		if ((Reload & EReload.e_Reload_Same) == 0) {
			m_pItem = null;					// no need for pItem array, new items to use (until e_Reload_Same is stale)
			m_pItemLink[0] = null;
		}
		m_NbItem = 0;
		m_pSelectFont = null;
		m_FullScreen = false;
		m_TimeBack = 0;
		m_pSelectedOnEnter = null;
		m_Music = EMusic.e_Auto;

		// Parsing may look up this menu through the manager, so it is set as the top and current
		// menu before ParseFile runs.
		CMenuManagerSys.m_pTopMenu = this;				// Set as the top menu
		CMenuManagerSys.SetCurrentMenu(this);			// Set as the current menu
		
		// Create a default font in case there's no specified
		//-----------------------------------
		if (m_pVarFont != null) {
			for (int i = 0; i < m_pVarFont.Length; i++) {
				m_pVarFont[i].Clear();
			}
		}
		else {
			m_pVarFont = CArray.NewSVarFont(es_MaxVarFont);
		}
		// Index 0 is always the default font, and m_NbVarFont starts at 1, so 'item' can rely on
		// m_pVarFont[0].
		CVarFont[]	pVarFont = m_pVarFont;
		pVarFont[0].m_Name = "Default";
		pVarFont[0].m_Width = 28;
		pVarFont[0].m_Height = 32;
		pVarFont[0].m_Color = pVarFont[0].m_ImageColor = pVarFont[0].m_BackgroundColor = Color.white;
		pVarFont[0].m_BackgroundColor = CGui.es_Color_Transparent;
		pVarFont[0].m_JustifyH = CGui.EAlign.e_Center;
		pVarFont[0].m_JustifyV = CGui.EAlign.e_Left;
		pVarFont[0].m_pFont = CGameSys.m_DefaultFont;
		pVarFont[0].m_BackgroundName = "#white";

		// Reset every variable to start a new parse
		m_NbInitVariable = 0;
		m_DicInitVar.Clear();
		if (m_pInitVariable != null) {
			for (int i = 0; i < m_pInitVariable.Length; i++)
				m_pInitVariable[i].Clear();
		}
		else {
			m_pInitVariable = CArray.New<SVariableStatic>(es_MaxInitVariable, true);
		}

		// Reset and get variable ptr
		m_NbVarFont = 1;											// default font always defined
		m_pVarFont = pVarFont;

		//-----------------------------------
		// Parsing of the menu file
		//-----------------------------------
		if (ParseFile(Path, 0, false, Reload) == 0) {
			Debug.LogWarningFormat("Warning: can't open menu file '{0}' ?!?\n", Path);
		}

		// Create the final item list and switch to the linked list management
		if ((Reload & EReload.e_Reload_Same) == 0) {
			// Items were pushed onto the front of the list, so filling from the end restores the
			// order of the file. Actions are reversed the same way.
			m_pItem = new CMenuItem[m_NbItem];
			CMenuItem	pItem = m_pItemList;
			for (int i = 0; i < m_NbItem; i++) {
				m_pItem[m_NbItem-1 - i] = pItem;
				pItem.m_pAction = new CMenuItem.SAction[pItem.m_NbAction];
				CMenuItem.SAction pAction = pItem.m_pActionList;
				for (int j = 0; j < pItem.m_NbAction; j++) {
					pItem.m_pAction[pItem.m_NbAction - 1 - j] = pAction;
					pAction = pAction.m_Next;
				}
				pItem = pItem.m_Next;
			}
		}
		else {
			CAssert.Check(m_NbItem == SaveNbItem);
			for (int i = 0; i < m_NbItem; i++) {
				CMenuItem	pItem = m_pItem[i];
				pItem.m_pAction = new CMenuItem.SAction[pItem.m_NbAction];
				CMenuItem.SAction pAction = pItem.m_pActionList;
				for (int j = 0; j < pItem.m_NbAction; j++) {
					pItem.m_pAction[pItem.m_NbAction - 1 - j] = pAction;
					pAction = pAction.m_Next;
				}
			}
		}

		// Check Selected/Default fonts
		for (int i = 0; i < m_NbVarFont; i++) {
			if (pVarFont[i].m_Name.Equals("Selected", StringComparison.OrdinalIgnoreCase)) {
				m_pSelectFont = new CVarFont(pVarFont[i]);
				break;
			}
		}

		// Check the link 0 item until it's out of range (in case a dynamic menu changes the layout)
		if ((Reload & EReload.e_Reloading) != 0) {
			// After a reload, the selection falls back to the first item when it points past the
			// new item count.
			if (m_pItemLink[0] == null || m_pItemLink[0].m_Index >= m_NbItem)
				m_pItemLink[0] = m_pItem.Length > 0 ? m_pItem[0] : null;
			SetBackground3d();
		}

		FreeParamSet();					// Free the ParamSet to be usable at enter
	}

	// Uninit the menu
	//=================
	public void Uninit() {
		for (int i = 0; i < m_NbItem; i++) {
			m_pItem[i].Uninit();
		}
		m_NbItem = 0;

		if (m_pBackGround != null) {
			m_pBackGround.Release();		// release background image
			m_pBackGround = null;
		}
		if (m_pBackGroundIfNoGame != null) {
			m_pBackGroundIfNoGame.Release();		// release background if no game image
			m_pBackGroundIfNoGame = null;
		}
		if (m_pSelectFont != null) {
			m_pSelectFont.Release();
			m_pSelectFont = null;
		}
	}

	// 3D background management 
	//==========================
	public void SetBackground3d(int BgNum = 0, bool ScreenReset = false) {
		GameObject	b3d = CGameSys.m_pCurrent.m_Background3D[BgNum];
		Camera		cam = CGameSys.m_pCurrent.m_CameraBackground;
		// Hide all 3d backgrounds if 1st BG to parse
		if (BgNum == 0) {
			for (int i = 1; i < CGameSys.m_pCurrent.m_Background3D.Length; i++) {
				CGameSys.m_pCurrent.m_Background3D[i].SetActive(false);
				if (ScreenReset)
					m_Current3dBackground[i] = null;
			}
			if (!ScreenReset && CGameSys.m_pCurrent.m_CameraMenu3D != null) {
				CGameSys.m_VisibilityCameraMenu3D.Update();
			}
		}

		if ((m_Flag & EFlag.es_Background3D) != 0 && b3d != null && cam != null) {
			CImage		Background = GetBackground();		// Background # Image to set (3D background are reverted from back to front order)
			if (Background != null) {						// Visible 3d mesh type ?
				CGui.ResetMatrix(GetScreenMode());
				Rect	bgb = CGui.GetRect(m_BackZone);					// Get background size in 1:1 aspect
				float	invHeight = 1.0f / Screen.height;
				Vector2	position = bgb.center;
				// Converts the zone centre from pixels to screen-height units centred on the
				// screen: on a 1280x720 screen, x = 960 gives (0.75 - 0.5) * 1280 / 720 = 0.444.
				position.x = (position.x / Screen.width - 0.5f) * Screen.width * invHeight;
				position.y = position.y * invHeight - 0.5f;
				bgb.width *= invHeight;
				bgb.height *= invHeight;
				
				// Position and scale background size at the correct location
				Transform	b3dTr = b3d.transform;
				// Distance at which a 1-unit-high quad exactly fills the camera's vertical field
				// of view; positions and scales are in screen-height units, so multiplying by
				// backDist keeps the on-screen size independent of depth.
				float	Dist2 = 0.5f / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
				// Each further background index sits 0.1 closer to the camera (index 0 at 10,
				// index 1 at 9.9), so later backgrounds stack in front of earlier ones.
				float backDist = 10 - BgNum * 0.1f;
				b3dTr.position = cam.transform.position + new Vector3(position.x, -position.y, Dist2) * backDist;
				position = bgb.size;
				// The 1.001 scale margin slightly oversizes the quad so that no seam shows at the
				// zone borders after float rounding.
				b3dTr.localScale = new Vector3(position.x, position.y, 1) * backDist * 1.001f;

				// Apply the image texture
				MeshRenderer	b3dMeshRend = b3d.GetComponent<MeshRenderer>();
				Material		b3dmat = b3dMeshRend.material;
				Material		bgmat = Background.m_Material;

				b3dmat.shader = bgmat != null ? bgmat.shader : ((Material)Resources.Load("Menu/Materials/Blend")).shader;
				Background.SetStage(b3dmat, m_BackColor);
				Texture2D	tex = Background.GetMainTexture();
				b3dmat.SetTexture(CImage.m_TextureId[0], tex);
				// Render queue 1000 + BgNum makes the 3D backgrounds draw in index order, before
				// the normal geometry queues.
				b3dmat.renderQueue = 1000 + BgNum;		// Force 3D mesh rendering in the right order
						
				MeshFilter b3dMesh = b3d.GetComponent<MeshFilter>();

				// Custom dynamic mesh to allow rounded rectangle in 3d !!
				//---------------------------------------------------------
				if (Background.IsRounded()) {
					Mesh	mesh = b3dMesh.mesh;
					Vector3[]	vertices;
					Vector2[]	uvs;
					// A mesh still named "Quad" is the shared default plane; it is replaced once
					// by a 4x4-vertex grid, which is then reused and renamed so later calls only
					// move its vertices.
					if (CToo.StartsWith(mesh.name, "Quad", 0)) {				// For the first time, create a mesh of 9 cells
						mesh = new Mesh();
						vertices = new Vector3[16];
						uvs = new Vector2[16];
						int[]	triangles = new int[27 * 2];
						int		i, v = 0, n = 0;
						// The 4x4 vertex grid gives 9 cells of 2 triangles each (54 indices). n
						// steps once per cell and once more at the end of each row, because each
						// row has 4 vertices but only 3 cells.
						for (i = 0; i < 9; i++) {							// Indices for 9 squares (each one made from 2 triangles)
							triangles[v++] = n;
							triangles[v++] = n + 1;
							triangles[v++] = n + 4;
							n++;
							triangles[v++] = n;
							triangles[v++] = n + 4;
							triangles[v++] = n + 3;
							if ((i + 1) % 3 == 0)
								n++;
						}
						for (v = 0; v < 4; v++) {							// Mesh vertices coordinates and UV
							float y = -0.5f + 1.0f * v / 3, vv = (v / 3.0f);
							for (i = 0; i < 4; i++) {
								vertices[v * 4 + i] = new Vector3(-0.5f + 1.0f * i / 3, y, 0);
								uvs[v * 4 + i] = new Vector2(i / 3.0f, vv);
							}
						}
						mesh.vertices = vertices;
						mesh.uv = uvs;
						mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
						mesh.name = "9-cell-" + BgNum;
						b3dMesh.mesh = mesh;
					}
					else {			// retrieve actual coordinates
						vertices = mesh.vertices;
						uvs = mesh.uv;
					}
											
					// UV round corner parts management (2 last arg=screen coordinate)
					Rect	zone = new Rect(), zuv = new Rect();
					// The corner cells keep the rounded corners at a fixed size while the middle
					// cells stretch. Widths are fractions of the unit quad, for example a 20-unit
					// round on a 400-wide zone gives corner cells 0.05 wide and a middle cell 0.9
					// wide.
					float	roundWidth = Background.m_RoundSize * Background.m_RoundScreenRatio;
					float	roundHeight = Background.m_RoundSizeVertical * Background.m_RoundScreenRatioVertical;
					// The UV corner sizes are measured in texture pixels, so the corners map to
					// the same image region whatever the zone size.
					float	roundUWidth = Background.m_RoundSize / tex.width;
					float	roundUHeight = Background.m_RoundSizeVertical / tex.height;
											
					zone.y = -0.5f;
					zuv.y = 0;
					for (int v = 0; v < 4; v++) {
						switch (v) {
							case 0: zone.height = roundHeight / m_BackZone.height; zuv.height = roundUHeight; break;
							case 1: zone.height = 1 - 2 * roundHeight / m_BackZone.height; zuv.height = 1 - 2 * roundUHeight; break;
							case 2: zone.height = roundHeight / m_BackZone.height; zuv.height = roundUHeight; break;
						}
						zone.x = -0.5f;
						zuv.x = 0;
						for (int i = 0; i < 4; i++) {
							switch (i) {
								case 0: zone.width = roundWidth / m_BackZone.width; zuv.width = roundUWidth; break;
								case 1: zone.width = 1 - 2 * roundWidth / m_BackZone.width; zuv.width = 1 - 2 * roundUWidth; break;
								case 2: zone.width = roundWidth / m_BackZone.width; zuv.width = roundUWidth; break;
							}
							vertices[v * 4 + i] = zone.position;
							uvs[v * 4 + i] = zuv.position;
							zone.x += zone.width;
							zuv.x += zuv.width;
						}
						zone.y += zone.height;
						zuv.y += zuv.height;
					}
					mesh.vertices = vertices;
					mesh.uv = uvs;
				}
				else {						// simple plane use for the default case
					b3dMesh.mesh = CGameSys.m_Quad;
				}
				b3d.SetActive(true);
				cam.gameObject.SetActive(true);
				m_Background3D = true;
				return;
			}
		}
		// This is reached when the menu has no 3D background or nothing could be set up; the mesh
		// and camera are hidden only when a previous menu had activated them.
		if (m_Background3D) {
			b3d.SetActive(false);
			cam.gameObject.SetActive(false);
			m_Background3D = false;
		}
	}
	public static int m_3dBackgroundIndex = 0;
	public static CMenu[]	m_Current3dBackground = null;

	public CImage GetBackground() {
		if (m_pBackGroundIfNoGame != null && !CMenuManagerSys.m_BgGameAvailable)
			return m_pBackGroundIfNoGame;
		return m_pBackGround;
	}

	// Render the item linked in to page
	//===================================
	public bool Render(Vector2 Pos, bool Selected = false, bool DoRender = true, bool Sub = false) {
		CMenuManagerSys.SetCurrentMenu(this);

		// We've now received displayable info (setup viewports)
		//--------------------------------------------------------
		if (DoRender)
			CMenuManagerSys.SetViewPort(this);

		// Adjust the menu horizontal shrink
		//-----------------------------------
		float	LX = CGui.m_ShrinkLx;
		float	RX = CGui.m_ShrinkRx;
		float	DX;
		// Uses no horizontal offset when the shrink range is still the default 0 to 1280. A menu
		// with a custom shrink range is shifted by Pos.x.
		if (Pos.x != 0 && m_ShrinkLx == 0 && m_ShrinkRx == 1280)
			DX = 0;																				// simplify known cases (because of float computation bufferring)
		else
			DX = Pos.x;
		CGui.m_ShrinkLx = m_ShrinkLx + DX;
		CGui.m_ShrinkRx = m_ShrinkRx + DX;

		// When back from submenu, clear link for point == 3 set in Init function
		//------------------------------------------------------------------------
		if ((m_Flag & EFlag.es_BackFromSubMenu) != 0) {
			m_pItemLink[3] = null;
		}

		// Render background (only if DoRender == true)
		//----------------------------------------------
		CImage	Background = GetBackground();
		if (Background != null && DoRender) {						// Don't render it if specified deselected item (rendering from the same stack)
																	// 3d mesh type ?
			if ((m_Flag & EFlag.es_Background3D) == 0 || !m_Background3D) {
				// In-game on WideScreen display (4/3 <-> 16/9) the default size must occupy all the screen, for costetic
				if ((m_Flag & CMenu.EFlag.es_BgGame) != 0 && (m_Flag & CMenu.EFlag.es_DefaultBgSize) != 0 && Background != m_pBackGroundIfNoGame && CMenuManagerSys.m_ScreenMode != EScreenMode.e_FitHeight)
					Background.Draw(CGui.m_CurrentScreen.m_VirtualScreenBorder, m_BackColor);
				// Else displays in the zone specified with the "Background" keyword
				else
					Background.Draw(m_BackZone, m_BackColor);
			}
			else {									// 3D-mesh background type ?
				// 3D background slots are assigned in render order through m_3dBackgroundIndex;
				// menus beyond the number of available meshes draw no background.
				if (m_3dBackgroundIndex < CGameSys.m_pCurrent.m_Background3D.Length) {	// if more 3d backgrounds that specified
					if (m_3dBackgroundIndex > 0 && this != m_Current3dBackground[m_3dBackgroundIndex]) {
						m_Current3dBackground[m_3dBackgroundIndex] = this;
						SetBackground3d(m_3dBackgroundIndex);
					}
					else {
						GameObject	b3d = CGameSys.m_pCurrent.m_Background3D[m_3dBackgroundIndex];
						if (!b3d.activeSelf)
							CGameSys.m_pCurrent.m_Background3D[m_3dBackgroundIndex].SetActive(true);
						Background.SetStage(b3d.GetComponent<MeshRenderer>().material, m_BackColor);
					}
					m_3dBackgroundIndex++;	// Otherwise don't draw anything
				}
			}
		}
		if (DoRender && m_FullScreen) {
			// An opaque full-screen background, or none at all, tells the manager that the screen
			// is fully covered.
			if (Background == null || !Background.Is(CImage.EFlag.e_Transparent)) {
				CMenuManagerSys.m_FullScreen = true;
			}
		}

		// Show all items
		//----------------
		int		i;
		for (i = 0; i < m_NbItem; i++) {
			// Slot 1 holds the item being processed, so its actions can find it; it is cleared
			// afterward.
			m_pItemLink[1] = m_pItem[i];
			m_Selected = Selected;
			if (!m_pItemLink[1].Render(this, Pos, m_pItemLink[1] == m_pItemLink[0] && Selected, DoRender))
				break;
		}
		m_pItemLink[1] = null;

		CGui.m_ShrinkLx = LX;						// Restore Shrink positions
		CGui.m_ShrinkRx = RX;

		float VirtualWidth = CMenuManagerSys.GetVirtualWidth();

		// Append mouse cursor image & last window tasks
		//-----------------------------------------------
		if (i == m_NbItem && m_Prev == null && DoRender && !Sub) {
			CGui.m_ShrinkLx = 0;
			CGui.m_ShrinkRx = VirtualWidth;

			// Display item under mouse cursor
			if (CMenuManagerSys.m_DrawSelected) {
				GUIStyle	FontStyle = CMenuManagerSys.m_pSelectedFont.m_GuiStyle;
				CMenuManagerSys.m_DrawSelected = false;
				CMenuManagerSys.m_pSelectedFont.CopyFrom(CMenuManagerSys.m_SelectedFontParam);
				CMenuManagerSys.m_pSelectedFont.m_GuiStyle = CMenuManagerSys.m_SelectedStyle;
				CGui.SetFont(CMenuManagerSys.m_pSelectedFont);
				CGui.SetTextPos(CMenuManagerSys.m_SelectedLeft.Pos);
				CGui.Print(CMenuManagerSys.m_SelectedLeft.String);
				CGui.SetTextPos(CMenuManagerSys.m_SelectedRight.Pos);
				CGui.Print(CMenuManagerSys.m_SelectedRight.String);
				CMenuManagerSys.m_pSelectedFont.m_GuiStyle = FontStyle;
			}
			// Display tooltip
			if (CMenuManagerSys.m_pTooltip != null && !CMenuManagerSys.m_HideMouse) {
				if (CMenuManagerSys.m_pHelpBox == CMenuManagerSys.m_pTooltip) {
					CGraphicItem gi = CMenuManagerSys.m_pTooltip.m_gi;
					bool	bString = false;
					if (gi.m_InternalText != null) {
						if (gi.m_InternalText.Length > 0)
							bString = true;
					}
					else if (gi.m_pText != null) {
						if (gi.m_pText.m_Code != null || (gi.m_pText.m_Text[0] != null && gi.m_pText.m_Text[0].Length > 0))
							bString = true;
					}
					if (bString) {
						Vector2	shift = new Vector2(CMenuManagerSys.m_CursorZone.width * 0.5f, CMenuManagerSys.m_CursorZone.height * 0.5f);
						gi.m_Pos = CMenuManagerSys.m_Cursor + shift;
						gi.m_pFont.CopyFrom(gi.m_FontParam);
						gi.m_pFont.m_pShaderBg = gi.m_pFontBg;
						CGui.SetFont(gi.m_pFont);
						CGui.m_MaxPixelPerLine = gi.m_MaxTextPixelPerLine;
						Vector2	strsurf;
						CGui.StrSurf(out strsurf, (gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_Uppercase) != 0, gi.GetTextWithArgs());
						if (gi.m_pBackground != null) {
							gi.m_pBackground.m_Size = strsurf;
							strsurf += gi.m_pBackground.m_BgBorder;
						}
						else {
							strsurf.x += gi.m_FontParam.m_Padding.xl;
							strsurf.y += gi.m_FontParam.m_Padding.yu;
						}
						Vector2 k = new Vector2(1, 1);
						// A tooltip that would leave the right edge or the 720 bottom edge is
						// flipped to the other side of the cursor, and padding is then applied
						// only on sides that were not flipped.
						if (gi.m_Pos.x + strsurf.x > VirtualWidth) {
							gi.m_Pos.x -= strsurf.x + shift.x;
							k.x = 0;
						}
						if (gi.m_Pos.y + strsurf.y > 720) {
							gi.m_Pos.y -= strsurf.y + shift.y;
							k.y = 0;
						}
						if (gi.m_pBackground != null) {
							gi.m_Pos.x += gi.m_pBackground.m_BgBorder.x * k.x;
							gi.m_Pos.y += gi.m_pBackground.m_BgBorder.y * k.y;
						}
						else {
							gi.m_Pos.x += gi.m_FontParam.m_Padding.xl * k.x;
							gi.m_Pos.y += gi.m_FontParam.m_Padding.yu * k.y;
						}
						CMenuManagerSys.m_pTooltip.Render(this, Vector2.zero, false, true);
						CGui.m_MaxPixelPerLine = 0;
					}
				}
				else if (CMenuManagerSys.m_pHelpBox == null)
					CMenuManagerSys.m_pHelpBox = CMenuManagerSys.m_pTooltip;
			}
			// Resets the global shrink range; this menu's own shrink fields are kept.
			CGui.m_ShrinkLx = CGui.m_ShrinkRx = 0;
			// Display FPS
			if (CMenuManagerSys.m_pDrawFps != null) {
				CMenuManagerSys.m_pDrawFps.Render(this, Vector2.zero, false, true);
			}
			// Display input tip
			if (CMenuManagerSys.m_pInputTip != null) {
				CMenuManagerSys.m_pInputTip.Render(this, Vector2.zero, false, true);
			}
		}
		return (i == m_NbItem);
	}

	// OnEnter
	//=========
	public bool OnEnter(bool Always = false) {
		// avoid loops with CInputCallback late processing:
		//--------------------------------------------------
		bool	Ok = true;
		// A reentrant call while entering returns true at once, to stop loops from late input
		// callbacks.
		if ((m_Flag & EFlag.es_Entering) != 0) {
			return Ok; }
		m_Flag |= EFlag.es_Entering;
		bool	SaveInProcess = CMenuManagerSys.m_InProcess;
		CMenuManagerSys.SetCurrentMenu(this);
		if (m_pSelectedOnEnter != null) {
			m_pItemLink[1] = m_pSelectedOnEnter;
			CMenuManagerSys.MatchItemLink(EItemLink.e_IL_Focus, true, EItemLink.e_IL_Current);
			CAssert.Check(CMenuManagerSys.m_pFocusItem == m_pSelectedOnEnter);
			CAssert.Check(m_pItemLink[0] == m_pSelectedOnEnter);
			m_FocusItemNum = m_pSelectedOnEnter.m_Index;
		}
		CMenuManagerSys.m_InProcess = true;
		for (int i = 0; i < m_NbItem; i++) {
			CMenuItem	Item = m_pItemLink[1] = m_pItem[i];
			// The first half of the skip condition applies when going back to the top menu and the
			// item acts only on a real enter. The second half applies when Always is set and the
			// item has no always flag. && binds tighter than ||, so the two are independent.
			if ((Item.m_Flag & CMenuItem.EFlag.es_OnEnterReal) != 0 && CMenuManagerSys.m_MenuBack && this == CMenuManagerSys.m_pTopMenu || Always && (Item.m_Flag & CMenuItem.EFlag.es_OnEnterAlways) == 0)
				continue;			// only used for proper variable initialisation
			CMenuManagerSys.m_pCurrent.OnEnter(this, Item);
			if ((Item.m_Flag & CMenuItem.EFlag.es_OnEnter) != 0) {
				Ok &= CMenuManagerSys.DoAction(Item, EItemLink.e_IL_None, 0, CMenuItem.EFlag.es_CurrentMenuSet | CMenuItem.EFlag.es_OnEnter);
			}
			if (Item.m_Type == CMenuItem.EType.e_SubMenu) {		// Prepare menu parameters if SubMenu
				Item.m_pCfg.SetValue(0d, 3);
			}
			Item.UpdateVisibility();
		}
		m_pItemLink[1] = null;

		CMenuManagerSys.m_InProcess = SaveInProcess;
		m_Flag &= ~EFlag.es_Entering;
		return Ok;
	}

	// OnExit
	//========
	public void OnExit(bool Real = false) {
		bool	SaveInProcess = CMenuManagerSys.m_InProcess;
		CMenuManagerSys.SetCurrentMenu(this);
		
		CMenuManagerSys.m_InProcess = true;
		for (int i = 0; i < m_NbItem; i++) {
			CMenuItem	Item = m_pItem[i];
			m_pItemLink[1] = Item;
			if ((Item.m_Flag & CMenuItem.EFlag.es_OnExitReal) == 0 || Real) {
				if ((Item.m_Flag & CMenuItem.EFlag.es_OnExit) != 0) {
					CMenuManagerSys.DoAction(Item, EItemLink.e_IL_None, 0, CMenuItem.EFlag.es_CurrentMenuSet | CMenuItem.EFlag.es_OnExit);
				}
				if (Item.m_Type == CMenuItem.EType.e_SubMenu && Item.m_pSubMenu != null && (Item.m_Flag & CMenuItem.EFlag.es_Invisible) == 0) {
					Item.m_pSubMenu.OnExit(Real);
					CMenuManagerSys.SetCurrentMenu(this);
				}
			}
			// Items with the es_Life flag are hidden after any exit, real or not.
			if ((Item.m_Flag & CMenuItem.EFlag.es_Life) != 0)					// Set this item as invisible from now (for safer action stack)
				Item.m_Flag |= CMenuItem.EFlag.es_Invisible;
		}
		m_pItemLink[1] = null;

		CMenuManagerSys.m_InProcess = SaveInProcess;
		if (m_BackgroundScene != null && Real)
			CGameSys.m_pCurrent.UnsetScene(m_BackgroundScene);
	}

	// Action per flags
	//==================
	public bool ActivateFlaggedItem(CMenuItem.EFlag Flag, int Way = 0, bool SubMenu = true, bool OnlyVisible = true) {
		bool	Ok = false;
		CMenuManagerSys.m_MousePercent = -1;
		for (int i = 0; i < m_NbItem; i++) {
			CMenuItem	Item = m_pItem[i];
			if (OnlyVisible) {
				Item.UpdateVisibility();
				if ((Item.m_Flag & CMenuItem.EFlag.es_Invisible) != 0)
					continue;
			}
			if (Item.m_Type == CMenuItem.EType.e_SubMenu) {
				if (SubMenu && Item.m_pSubMenu != null) {
					Item.SetSubMenuParam(false, this);
					Item.m_pSubMenu.ActivateFlaggedItem(Flag, Way, SubMenu, OnlyVisible);
					CMenuManagerSys.SetCurrentMenu(this);
				}
			}
			else if ((Item.m_Flag & Flag) != 0) {
				Ok = true;
				if (!CMenuManagerSys.DoAction(Item, EItemLink.e_IL_None, Way))
					break;
			}
		}
		return Ok;
	}

	// Find a specified graphic item
	//===============================

	// Global search
	public static CGraphicItem FindGraphicItem(string Name, CMenu CurrentMenu = null, CMenuItem pItem = null) {
		// Local search
		if (CurrentMenu != null) {
			// While parsing, m_pItem is still null, so the search runs over the reversed linked
			// list.
			if (CurrentMenu.m_pItem == null) {
				for (CMenuItem i = CurrentMenu.m_pItemList; i != null; i = i.m_Next) {
					if (i.m_gi.m_Name.Equals(Name, StringComparison.OrdinalIgnoreCase))
						return i.m_gi;
				}
			}
			else {
				for (int i = 0; i < CurrentMenu.m_NbItem; i++) {
					if (CurrentMenu.m_pItem[i].m_gi.m_Name.Equals(Name, StringComparison.OrdinalIgnoreCase))
						return CurrentMenu.m_pItem[i].m_gi;
				}
			}
		}
		CMenuItem	Item = CMenuManagerSys.FindItem(Name);
		if (Item != null)
			return Item.m_gi;
		if (pItem != null) {
			Debug.LogWarningFormat("Warning: can't find graphItem '{0}'{1}\n", Name, CMenuItem.GetCurrentParsedItemInfo());
		}
		return null;
	}

	// Menu search
	public CMenuItem GetItem(string Name, bool DefaultTo1st = false, bool LookForAll = false) {
		// 1st search
		if (m_pItem == null) {
			for (CMenuItem i = m_pItemList; i != null; i = i.m_Next) {
				if (i.m_gi.m_Name.Equals(Name, StringComparison.OrdinalIgnoreCase))
					return i;
			}
		}
		else {
			for (int i = 0; i < m_NbItem; i++) {
				CMenuItem	pItem = m_pItem[i];
				if (pItem.m_gi.m_Name.Equals(Name, StringComparison.OrdinalIgnoreCase))
					return pItem;
			}
		}
		// or 2nd search in the main one
		if (this != CMenuManagerSys.m_pMenu[0])
			return CMenuManagerSys.m_pMenu[0].GetItem(Name, DefaultTo1st, LookForAll);
		if (LookForAll) {			// Search in everything else if needed
			CMenuItem	pItem = CMenuManagerSys.FindItem(Name);
			if (pItem != null)
				return pItem;
		}
		
		// With DefaultTo1st set, an empty item array throws here.
		return DefaultTo1st ? m_pItem[0] : null;
	}
}
