/*
 * Parses and draws one entry of a text-defined menu. Init reads the item's brace-delimited block
 * line by line and offers each command to the game's CMenuManagerSys.m_pCurrent hooks first. It
 * fills the graphic item m_gi, the flags m_Flag, a linked list of CCfg parameter sets headed by
 * m_pCfg, and a newest-first list of SAction records made by NewAction. After the block, Init
 * applies OnEnter/OnExit to every action, lets check and slide buttons share the Cfg of one chosen
 * action through m_ActionToCopy, and LastInit settles justification and the
 * Selectable/Unselectable bits. Each frame Render refreshes the item's value, reevaluates
 * ShowIf/SelectableIf through UpdateVisibility and draws by m_Type: a submenu, a state graphic, a
 * bar and knob, or value text. Render also writes focus, help-box and pointer state into
 * CMenuManagerSys, and m_CurrentParsedMenu/m_CurrentParsedItem give every warning its location.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class CMenuItem
{
	/// <summary>
	/// One parsed action: its command, the CCfg holding its target variable and arguments,
	/// per-action flags such as es_OnEnter or es_OnRender, and m_Next pointing to the action
	/// created before it, since NewAction prepends.
	/// </summary>
	public class SAction
	{
		public CMenuItem.EAction	Action;
		public CCfg                 pCfg;
		public CMenuItem.EFlag		Flag;
		public SAction				m_Next;
	}
	/// <summary>
	/// Chooses where ParseText stores its result: e_ForText fills m_pText and m_pTextArg, e_ForHelp
	/// the help fields. e_ForButton skips reading a text name and only appends arguments to
	/// m_pTextArg. The values 0 and 1 also serve as a shift for the ini-number render flag.
	/// </summary>
	public enum EParseText
	{
		e_ForButton	= -1,
		e_ForText = 0,
		e_ForHelp = 1,
	}
	/// <summary>
	/// Item kinds set by Init's button keywords and switched on by Render. e_ET_None equals e_Decor
	/// and e_ET_Max equals e_PushButton, so Init's "type defined more than once" test against 0
	/// treats a Decor item as untyped.
	/// </summary>
	public enum EType
	{
		e_Decor,
		e_PushButton,
		e_CheckButton,
		e_SlideButton,
		e_PressButton,
		e_SubMenu,
		e_Type_NbSys,
		e_ET_None = 0,
		e_ET_Max = 1,
	}
	/// <summary>
	/// How a slide or press button without state graphics shows its value in Render: as a
	/// percentage, as localized text picked by choice number, inserted into the item's own format
	/// (TextFPT), as another item's image (ImageGI) or from an ini entry. LastInit upgrades
	/// e_Rf_Text to e_Rf_TextFPT when the text contains {0}.
	/// </summary>
	public enum ERenderFormat
	{
		e_Rf_Default,
		e_Rf_Percent,
		e_Rf_Text,
		e_Rf_TextFPT,
		e_Rf_Image,
		e_Rf_ImageGI,
		e_Rf_Entry,
		e_Rf_None,
		e_Format_NbSys,
	}

	public enum EState
	{
		e_S_Unselected,
		e_S_Selected
	}

	/// <summary>
	/// Bit flags stored both in an item's m_Flag and in each action's Flag. Some names share a bit,
	/// so setting one sets the others: es_AbsDelta, es_Integer and es_Lang are all bit 17, and the
	/// '!Integer' keyword and 'SysOpenLang' both store es_AbsDelta.
	/// </summary>
	[Flags]
	public enum EFlag
	{
		es_Selectable		= 1 <<  0,
		es_Apply			= 1 <<  1,
		es_SelectLR			= 1 <<  2,
		es_OnEnter			= 1 <<  3,
		es_Invisible		= 1 <<  4,
		es_Unselectable		= 1 <<  5,
		es_Cfg				= 1 <<  6,
		es_Update			= 1 <<  7,
		es_Cycle			= 1 <<  8,
		es_Help				= 1 <<  9,
		es_Life				= 1 << 10,
		es_HelpBox			= 1 << 11,
		es_DefaultHelpMessage=1 << 12,
		es_SelectedFrom		= 1 << 13,
		es_Negative			= 1 << 14,
		es_Positive			= 1 << 15,
		es_Percentable		= 1 << 16,
		es_AbsDelta			= 1 << 17,
		es_Integer			= 1 << 17,
		es_Lang				= 1 << 17,
		es_CurrentMenuSet	= 1 << 18,
		/// <summary>
		/// Shares bit 18 with es_CurrentMenuSet: DoAction masks that bit off the request, so only
		/// actions without it run.
		/// </summary>
		es_UnitTest			= 1 << 18,

		es_OnEnterReal      = 1 << 19,
		es_OnExit			= 1 << 20,
		es_OnExitReal		= 1 << 21,
		es_NoSubmenuReset	= 1 << 22,
		es_OnEnterAlways	= 1 << 23,

		es_ActivatingAnother= 1 << 24,
		es_NoMod			= 1 << 25,
		es_NoFontCopyToSubGi= 1 << 26,
		es_OnRender			= 1 << 27,
		es_ScrollDown		= 1 << 28,
		es_ScrollUp			= 1 << 29,
		es_Floor			= 1 << 30,
		/// <summary>
		/// Bit 31 is the sign bit of the int-backed enum, so this value is negative; the long AND
		/// masks in this class list it by name so it is kept.
		/// </summary>
		es_AbsoluteValue	= 1 << 31
	}
	/// <summary>
	/// Parameter slots of an item's own Cfg (m_pCfg). For a SubMenu item, slot 0 names the menu and
	/// slot 3 records whether the submenu was rendered on the previous frame. Slot 3 is the same
	/// number as e_Cfg_NbDefault. Slots from 4 on are the arguments that SetSubMenuParam passes to
	/// the submenu.
	/// </summary>
	public enum ECfg
	{
		e_Cfg_Info0		= 0,
		e_Cfg_Info1		= 1,
		e_Cfg_Info2		= 2,
		e_Cfg_NbDefault	= 3,

		e_Cfg_RenderSubMenu	= 3,
		e_Cfg_SubMenuArg = 4,
	}
	/// <summary>
	/// Commands an action can hold. ParseAction maps each lowercase keyword to one of these and
	/// falls back to e_None for unknown words. Several keywords share a value, for example
	/// 'stopaction' and 'breakaction', or 'setcfg' and 'cycledemo'.
	/// </summary>
	public enum EAction {
		e_None,
		e_OpenMenu,
		e_StartGame,
		e_RestartGame,
		e_StopGame,
		e_Exit,
		e_ConfirmBox,
		e_MenuBack,
		e_MenuExit,
		e_Apply,
		e_SaveCfg,
		e_RestoreCfg,
		e_RestartSound,
		e_UpdateFxVolume,
		e_UpdateMusicVolume,
		e_UpdateVideo,
		e_UpdateDisplay,
		e_UpdateRenderState,
		e_UpdateControllers,
		e_UpdateMouse,
		e_UpdateCursor,
		e_UpdateProfile,
		e_FindBestMode,
		e_Restart,
		e_OnActionIf,
		e_GiveUp,

		e_SetCfg,
		e_CatCfg,
		e_ToggleCfg,
		e_SlideCfg,
		e_ListCfg,
		e_BoundCfg,
		e_NumberCfg,
		e_StringCfg,
		e_TextCfg,
		e_EditCfg,
		e_FileNameCfg,

		e_UpdateLastHiscore,
		e_CycleProfile,

		e_KeyCfg,
		e_AnyKeyCfg,
		e_SetKeyCfg,
		e_JoyCfg,
		e_SetJoyCfg,

		e_MulAddMulCfg,
		e_DivideCfg,

		e_SelectNext,
		e_SelectNextVisible,
		e_Select,

		e_SaveIni,
		e_RestoreIni,
		e_MenuSave,
		e_MenuRestore,

		e_SaveIniSection,
		e_LoadIniSection,
		e_LoadAllIniSectionFromRoot,
		e_SaveAllIniSectionFromRoot,
		e_GetIniInfo,
		
		e_EmitVideoMode,
		e_EmitVideoDevice,

		e_ResetHelpText,
		e_ResetSubMenus,

		e_Function,

		e_DoNotSaveSection,
		e_ResetTime,
		
		e_SysOpen,
		
		e_DeleteProfile,
		
		e_GetNbNetworkProvider,
		e_HostSession,
		e_CloseSession,
		e_Render,
		e_GetSessionStatus,
		e_GetNbHostedGame,
		e_SetNetworkPort,
		e_JoinSession,
		e_GetPings,
		e_SetNetworkLag,
		e_GetHostInfo,
		e_CheckNewBuild,
		e_Register,
		e_CheckTrial,
		e_GetServerList,
		e_PingServerList,
		e_GetServerInfo,
		e_ConnectionTest,
		e_BanClient,
		e_GiveReputation,
		e_StopAction,
		e_ClearCfg,
		e_SetMaxChatLine,
		e_AddChatMessage,
		e_Pause,
		e_SetColor,
		e_SetColorBg,
		e_SetColorImg,
		e_SetImage,
		e_GetStringLang,
		e_SetStringFormat,
		e_Print,
		e_SetLangCfg,
		e_BuzzSound,
		e_PlaySound,
		e_SlideVideoHertz,
		e_SlideVideoSize,
		e_NamedUsedCfg,
		e_InstantRepeat,
		e_SetAltLanguage,
		e_Break,
		e_Crash,
		e_Log,
		e_SetCdKey,
		e_HideMouseThisFrame,
		e_SelectingAnother,
		e_SelectedFrom,
		e_Encrypt,
		e_Decrypt,
		e_GetShortcutInfo,
		e_SetLangCfgRT,
		e_SetDefaultShortcuts,
		e_OpenDataPrivacyUrl,
		e_UpdateAnalytics,
		e_CopyToClipboard,
		e_Acion_NbSys,
	}

	public delegate void fAction(CMenuItem.SAction Action);

	/// <summary>
	/// Counts actions created by NewAction across all items; unlike m_NbAction, Uninit does not
	/// reset it.
	/// </summary>
	public static int m_NbTotalAction;

	public EType m_Type;
	public EType m_ExtendedType;
	/// <summary>
	/// Head of this item's CCfg list. Entry 0 is the item's own value Cfg, created by SetDefault;
	/// NewCfg appends one entry per ShowIf/SelectableIf condition. It stays null until SetDefault
	/// or NewCfg runs, yet ParseSubMenu, Init's CheckButton branch and Render read it.
	/// </summary>
	public CCfg m_pCfg;
	public CMenu m_pSubMenu;
	public ERenderFormat	m_RenderFormat;
	public EFlag			m_Flag;
	/// <summary>
	/// Number of actions in m_pActionList; GetActionFromList relies on it matching the list length.
	/// </summary>
	public int              m_NbAction;
	public int              m_Index;
	/// <summary>
	/// For Life items, the lifetime in milliseconds; a 'Life 1.5' line stores 1500.
	/// </summary>
	public int              m_SubNum;
	public int				m_NbCfg;
	/// <summary>
	/// Declaration-order index of the action whose Cfg Init copied into m_pCfg for a Check, Slide
	/// or Press button, or -1 when there is none. IsAbsDelta and Render look that action up in
	/// m_pAction.
	/// </summary>
	public int				m_ActionToCopy;
	/// <summary>
	/// Actions by declaration-order index, read by IsAbsDelta, Render and Uninit with the same
	/// numbering as m_ActionToCopy; SetDefault sets it to null.
	/// </summary>
	public SAction[]		m_pAction;
	/// <summary>
	/// Newest-first linked list of the actions built during parsing.
	/// </summary>
	public SAction			m_pActionList;
	/// <summary>
	/// Link to another item. ActivatedByPreviousItem and SelectedFromPreviousItem use it as the
	/// previous item when no name is given.
	/// </summary>
	public CMenuItem		m_Next;
	public CMenu			m_Owner;
	public CInterpreter.CTreeLeaf m_ConnectTo3dObject;
	public CGraphicItem		m_gi = new CGraphicItem();
	/// <summary>
	/// Two graphic items indexed by EState and filled by ParseGiState. For a CheckButton they are
	/// the graphics drawn for each value; for a slide button they are the bar (e_S_Unselected) and
	/// the knob (e_S_Selected).
	/// </summary>
	public CGraphicItem[]	m_pState = new CGraphicItem[2];
	/// <summary>
	/// Parsing context read by GetCurrentParsedItemInfo for warning text; Init sets both and Render
	/// sets the item.
	/// </summary>
	public static CMenu		m_CurrentParsedMenu;
	public static CMenuItem	m_CurrentParsedItem;
	public static int		m_CurrentAction;
	/// <summary>
	/// Zone of an ImageGI target item, saved while Render draws it with this item's zone and put
	/// back after drawing.
	/// </summary>
	private static Rect		m_BackZone;

	/// <summary>
	/// Every Cfg made by GetNewCfg is pushed onto this stack by the CLinkedStack constructor.
	/// </summary>
	public static CLinkedStack m_pCfgStack = null;
	
	public static CLinkedStack m_pParamStack = null;

	/// <summary>
	/// Placeholder entry that GetNewCfg gives every new Cfg until something else sets its m_pEntry,
	/// as Init's CheckButton branch does.
	/// </summary>
	public static CTooIni.CEntry	m_FakeEntry = new CTooIni.CEntry();
	public static CCfg				m_FakeCfg = new CCfg();


	/// <summary>
	/// Only records the owner. m_gi and m_pState come from the field initialisers, while m_pCfg
	/// stays null until SetDefault or NewCfg creates it.
	/// </summary>
	public CMenuItem ( CMenu Owner )
	{
		m_Owner = Owner;
	}

	public override string ToString ()
	{
		return m_gi.m_Name ?? "--null--";
	}

	/// <summary>
	/// Formats the location used in parse warnings: menu name, m_NbItem + 1 (the same count that
	/// 'selected' stores as the focus index) and the parsed file. -1 and bracketed text stand in
	/// when no menu or item is set.
	/// </summary>
	public static string GetCurrentParsedItemInfo ()
	{
		return string.Format (" in Item '{0}/{1:D}/{2} ({3})'",
			m_CurrentParsedMenu != null ? m_CurrentParsedMenu.m_Name : "[Not In Menu]",
			m_CurrentParsedMenu != null ? m_CurrentParsedMenu.m_NbItem + 1 : -1,
			m_CurrentParsedItem != null ? m_CurrentParsedItem.m_gi.m_Name : "[Not In Item]",
			CMenu.m_ParsedFile);
	}

	/// <summary>
	/// Runtime counterpart used by Render's warnings: it reports the manager's top and current
	/// menus and m_CurrentParsedItem, which Render sets.
	/// </summary>
	public static string GetCurrentInfo()
	{
		return string.Format(" TopMenu = {0} ; CurrentMenu = {1} ; CurrentItem = {2}-{3} ; CurrentAction = {4}",
			CMenuManagerSys.m_pTopMenu,
			CMenuManagerSys.m_pCurrentMenu, 
			m_CurrentParsedItem != null ? m_CurrentParsedItem.m_Index : -1,
			m_CurrentParsedItem,
			m_CurrentAction);
	}

	/// <summary>
	/// Location text built from the manager's current menu and its focused item index plus one;
	/// CMenuManagerSys.m_pCurrentMenu must be set.
	/// </summary>
	public string GetInfo ()
	{
		return string.Format (" in Item '{0}/{1:D}/{2}'", CMenuManagerSys.m_pCurrentMenu.m_Name,
			CMenuManagerSys.m_pCurrentMenu.m_FocusItemNum + 1 , m_gi.m_Name);
	}

	/// <summary>
	/// Creates a Cfg with NbParam parameter slots, registers it in m_pCfgStack and points it at
	/// m_FakeEntry. It is static and attaches the Cfg to no item; NewCfg does that.
	/// </summary>
	public static CCfg GetNewCfg(int NbParam = 0)
	{
		CCfg pCfg = new CCfg ();
		new CLinkedStack (ref m_pCfgStack, pCfg);
		// NeedParam takes the highest index wanted, so NbParam - 1 gives NbParam slots.
		// ParseSubMenu relies on the same rule when it follows NeedParam(3) with a check for 4
		// parameters.
		pCfg.NeedParam (NbParam - 1);
		pCfg.m_pEntry = m_FakeEntry;
		
		return pCfg;
	}

	/// <summary>
	/// Makes a Cfg and attaches it to this item. The first becomes m_pCfg and later ones go after
	/// it through AddEnd, so GetCfg(0) stays the item's own value and conditions follow in parse
	/// order. m_NbCfg counts them.
	/// </summary>
	public CCfg NewCfg(int NbParam = 0)
	{
		CCfg pCfg = GetNewCfg (NbParam);
		if (m_pCfg == null) {
			m_pCfg = pCfg;
		} else {
			pCfg.AddEnd (m_pCfg);
		}
		m_NbCfg++;
		return pCfg;
	}

	/// <summary>
	/// Walks the m_Next chain from m_pCfg to entry Num. An index outside 0..m_NbCfg-1 trips CAssert
	/// and yields m_pCfg; a chain shorter than expected stops at its last entry.
	/// </summary>
	public CCfg GetCfg(int Num)
	{
		if (Num < 0 || Num >= m_NbCfg) {
			CAssert.Check (false);
			return m_pCfg;
		}
		CCfg pCfg = m_pCfg;
		for(; Num != 0; Num--)
		{
			if (pCfg.m_Next == null)
				return pCfg;
			pCfg = pCfg.m_Next as CCfg;
			CAssert.Check (pCfg != null);
		}
		return pCfg;
	}

	/// <summary>
	/// Reads 'Name BorderX [BorderY]': the graphic item used as a background and its border sizes,
	/// with BorderY defaulting to BorderX. When the name matches no graphic item it returns null
	/// and leaves the border tokens unread.
	/// </summary>
	public CGraphicItem.CBackground ParseBackground(string Buf, ref int Offset, CMenu pMenu)
	{
		string  Name, NbArg;
		CGraphicItem.CBackground pBackground;

		Name = CToo.GetString(Buf, ref Offset, true);
		CGraphicItem pGi = CMenu.FindGraphicItem( Name, pMenu, this );
		if( pGi == null )
			return null;
		pBackground = new CGraphicItem.CBackground ();
		pBackground.m_pGi = pGi;

		NbArg = CToo.GetString(Buf, ref Offset, true);
		pBackground.m_BgBorder.x = pMenu.GetVariableFloat(NbArg);
		NbArg = CToo.GetString(Buf, ref Offset, true);
		pBackground.m_BgBorder.y = NbArg.Length > 0 ? pMenu.GetVariableFloat(NbArg) : pBackground.m_BgBorder.x;

		return pBackground;
	}


	/// <summary>
	/// Reads 'Pos X Y [H [V]]' into m_gi.m_Pos and the font alignment. It returns the new Justified
	/// state, which Init passes to later Font and Image keywords. A horizontal keyword, even an
	/// unknown one, makes the result true.
	/// </summary>
	public bool ParsePos(string Buf, ref int Offset, CMenu pMenu, bool Justified, string Cmd = "Pos")
	{
		string PosX, PosY, KeyWord;

		PosX = CToo.GetString(Buf, ref Offset, true);
		PosY = null;
		if (PosX.Length == 0) {
			Debug.LogWarningFormat ("Warning: no Variable/Value specified after 'Pos' {0}\n",
				GetCurrentParsedItemInfo ());
		} else {
			// Values go through ConvertToNewIni and the menu's variables, so either a variable
			// name or a number works.
			PosX = CToo.ConvertToNewIni (PosX);
			m_gi.m_Pos.x = pMenu.GetVariableFloat (PosX);
			PosY = CToo.GetString(Buf, ref Offset, true);
			if (PosY.Length == 0) {
				Debug.LogWarningFormat ("Warning: no Variable/Value specified after 'Pos x' {0}\n", GetCurrentParsedItemInfo ());
			} else {
				PosY = CToo.ConvertToNewIni (PosY);
				m_gi.m_Pos.y = pMenu.GetVariableFloat (PosY);
				KeyWord = CToo.GetString(Buf, ref Offset, true);
				if (KeyWord.Length > 0) {
					if (KeyWord.Equals ("Center", StringComparison.OrdinalIgnoreCase)) {
						m_gi.m_FontParam.m_JustifyH = CGui.EAlign.e_Center;
					} else if (KeyWord.Equals ("Left", StringComparison.OrdinalIgnoreCase)) {
						m_gi.m_FontParam.m_JustifyH = CGui.EAlign.e_Left;
					} else if (KeyWord.Equals ("Right", StringComparison.OrdinalIgnoreCase)) {
						m_gi.m_FontParam.m_JustifyH = CGui.EAlign.e_Right;
					} else {
						Debug.LogWarningFormat ("Warning: '{0}' is not a keyword for Pos in Item {1}\n",
							KeyWord,
							GetCurrentParsedItemInfo ());
					}
					KeyWord = CToo.GetString(Buf, ref Offset, true);
					if (KeyWord.Length > 0) {
						if (KeyWord.Equals ("Center", StringComparison.OrdinalIgnoreCase)) {
							m_gi.m_FontParam.m_JustifyV = CGui.EAlign.e_Center;
						} else if (KeyWord.Equals ("Up", StringComparison.OrdinalIgnoreCase) || KeyWord.Equals ("Top", StringComparison.OrdinalIgnoreCase)) {
							// Vertical alignment reuses EAlign: Up/Top store e_Left and
							// Down/Bottom store e_Right.
							m_gi.m_FontParam.m_JustifyV = CGui.EAlign.e_Left;
						} else if (KeyWord.Equals ("Down", StringComparison.OrdinalIgnoreCase) || KeyWord.Equals ("Bottom", StringComparison.OrdinalIgnoreCase)) {
							m_gi.m_FontParam.m_JustifyV = CGui.EAlign.e_Right;
						} else {
							Debug.LogWarningFormat ("Warning: '{0}' is not a keyword for Pos in Item {1}\n",
								KeyWord,
								GetCurrentParsedItemInfo ());
						}
					} else {
						// With a horizontal keyword but no vertical one, an item not yet justified
						// takes its vertical alignment from the menu's 'Default' font when
						// CMenuManagerSys.m_DefaultFontJustifies is set.
						if (!Justified && CMenuManagerSys.m_DefaultFontJustifies) {
							CVarFont pFontVar = pMenu.GetVarFont ("Default");
							if (pFontVar != null) {
								m_gi.m_FontParam.m_JustifyV = pFontVar.m_JustifyV;
							}
						}
					}
					Justified = true;
				}
			}
		}
		// If either coordinate starts an expression, both are parsed into m_pParamPos and
		// evaluated once now; m_LastParamPos keeps the evaluated position.
		if ((PosX.Length > 0 && CToo.IsExpressionStart(PosX[0])) || 
			(PosY != null && PosY.Length > 0 && CToo.IsExpressionStart(PosY[0])))
		{
			m_gi.m_pParamPos = new CParam[] {CParam.New(), CParam.New()};
			m_gi.m_pParamPos[0].Parse (PosX, this, pMenu);
			m_gi.m_pParamPos[1].Parse (PosY, this, pMenu);
			m_gi.m_Pos.x = (float)m_gi.m_pParamPos[0].GetValue ();
			m_gi.m_Pos.y = (float)m_gi.m_pParamPos[1].GetValue ();
			m_gi.m_LastParamPos = m_gi.m_Pos;
		}
		return Justified;
	}

	/// <summary>
	/// Parses one action command and returns the offset after it. When Str is given, as
	/// ParseOnAction does, it is the command already read; otherwise the next token is read
	/// lowercased. The game's ParseItemAction hook gets the first chance. Then the built-in
	/// keywords set Action.Action and read their arguments, often through NbConfig/NbOptConfig and
	/// the shared loop further down.
	/// </summary>
	public int ParseAction(string Buf, int Offset, CMenu pMenu, string Str = null)
	{
		int				NbConfig, NbOptConfig;
		string			Token;
		bool			CustomColorParam = false;
		CMenuItem.SAction  Action;

		// The action is created and counted before the keyword is known, so an unknown keyword
		// still leaves an e_None action in the list.
		Action = NewAction ();
		NbConfig = NbOptConfig = 0;

		Action.Flag = (CMenuItem.EFlag)0;
		Action.pCfg = null;
		if (Str == null)
			Str = CToo.GetStringLower(Buf, ref Offset, true);

		if (CMenuManagerSys.m_pCurrent.ParseItemAction (this, Action, Str, Buf, ref Offset, pMenu)) {
			// User defined
		} else if ( Str == "menu" ) {
			// System defined
			Str = CToo.GetString(Buf, ref Offset, true);
			// 'Menu Name [args…]': the name becomes the first parameter, and further tokens are
			// added until ParseParam reports failure through CCfg.m_ParseOk.
			Action.pCfg = GetNewCfg(0);
			if ( Str.Length > 0 ) {
				Action.Action = CMenuItem.EAction.e_OpenMenu;
				Action.pCfg.ParseParam (Str, this, pMenu, -2);
				for( ; CCfg.m_ParseOk ; ) {
					Offset = Action.pCfg.ParseParam (Buf, Offset, this, pMenu, -2, false);
				}
			} else {
				Debug.LogWarningFormat ("Warning: no menu name specified after Action command 'menu' {0}\n", GetCurrentParsedItemInfo ());
			}
		} else if( Str == "confirmbox" ) {
			Action.pCfg = GetNewCfg(0);
			Action.Action = EAction.e_ConfirmBox;
			Str = CToo.GetString(Buf, ref Offset, true);
			if ( Str.Length > 0 ) {
				Action.pCfg.ParseParam (Str, this, pMenu, -2);
				// The rest of the line is parsed as the action to confirm, which adds a second
				// action after this one; the text code stays as this action's parameter.
				Offset = ParseAction (Buf, Offset, pMenu);
			} else {
				Debug.LogWarningFormat ("Warning: no TextCode specified for 'ConfirmBox' command {0}\n", GetCurrentParsedItemInfo ());
			}
		} else if( Str == "exit" ) {
			Action.Action = CMenuItem.EAction.e_Exit;
			// One optional parameter: NbOptConfig equal to NbConfig means no warning when it is
			// missing.
			NbOptConfig = NbConfig = 1;
		} else if( Str == "startgame" ) {
			Action.Action = CMenuItem.EAction.e_StartGame;
			// NbOptConfig larger than NbConfig keeps the shared loop from ever warning, so the
			// single parameter is optional.
			NbOptConfig = 2;
			NbConfig = 1;
		} else if( Str == "stopgame" ) {
			Action.Action = CMenuItem.EAction.e_StopGame;
			Action.pCfg = GetNewCfg(0);
			Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, -2, false);
		} else if( Str == "restartgame" ) {
			Action.Action = CMenuItem.EAction.e_RestartGame;
		} else if( Str == "menuback" ) {
			Action.Action = CMenuItem.EAction.e_MenuBack;
			// The first MenuBack item that is neither invisible nor unselectable becomes the
			// menu's default back item. Only flags set by keywords earlier in the block count at
			// this point.
			if( pMenu.m_pItemLink[(int)EItemLink.e_IL_DefaultBack] == null && (m_Flag & (EFlag.es_Invisible | EFlag.es_Unselectable)) == 0 )
				pMenu.m_pItemLink[(int)EItemLink.e_IL_DefaultBack] = this;
		} else if( Str == "menuexit" ) {
			Action.Action = CMenuItem.EAction.e_MenuExit;
		} else if( Str == "setcfg" || Str == "togglecfg" || Str == "slidecfg" || Str == "listcfg" || 
			Str == "numbercfg" || Str == "stringcfg" || Str == "boundcfg" || Str == "keycfg" || 
			Str == "setkeycfg" || Str == "joycfg" || Str == "setjoycfg" || Str == "textcfg" || Str == "filenamecfg" || 
			Str == "editcfg" || Str == "cycleprofile" || Str == "cycledemo" || Str == "catcfg" || Str == "muladdmulcfg" ||
			Str == "divcfg" || Str == "getnbnetworkprovider" || Str == "hostsession" || Str == "getsessionstatus" || 
			Str == "getnbhostedgame" || Str == "getpings" || Str == "checknewbuild" || Str == "getserverlist" || Str == "pingserverlist" || Str == "connectiontest" ||
			Str == "getstringlang" || Str == "setstringformat" || Str == "print" || Str == "setlangcfg" || Str == "namedusedcfg" || 
			Str == "givereputation" || Str == "setcdkey" || Str == "register" || Str == "checktrial" || Str == "encrypt" ||
			Str == "decrypt" || Str == "getshortcutinfo" || Str == "setlangcfgrt" || Str == "anykeycfg" || Str == "joinsession") {
			// The original keyword is kept for ParseActionCfg's warnings; 'setcfg' and 'cycledemo'
			// both end at e_SetCfg below.
			string s2 = Str;
			if( Str == "setjoycfg" ) {
				Action.Action = CMenuItem.EAction.e_SetJoyCfg;
			} else if( Str == "joycfg" ) {
				Action.Action = CMenuItem.EAction.e_JoyCfg;
			} else if( Str == "setkeycfg" ) {
				Action.Action = CMenuItem.EAction.e_SetKeyCfg;
			} else if( Str == "keycfg" ) {
				Action.Action = CMenuItem.EAction.e_KeyCfg;
			} else if( Str == "anykeycfg" ) {
				Action.Action = CMenuItem.EAction.e_AnyKeyCfg;
			} else if( Str == "stringcfg" ) {
				Action.Action = CMenuItem.EAction.e_StringCfg;
			} else if( Str == "textcfg" ) {
				Action.Action = CMenuItem.EAction.e_TextCfg;
			} else if( Str == "filenamecfg" ) {
				Action.Action = CMenuItem.EAction.e_FileNameCfg;
			} else if( Str == "editcfg" ) {
				Action.Action = CMenuItem.EAction.e_EditCfg;
			} else if( Str == "numbercfg" ) {
				Action.Action = CMenuItem.EAction.e_NumberCfg;
			} else if( Str == "slidecfg" ) {
				Action.Action = CMenuItem.EAction.e_SlideCfg;
			} else if( Str == "listcfg" ) {
				Action.Action = CMenuItem.EAction.e_ListCfg;
			} else if( Str == "boundcfg" ) {
				Action.Action = CMenuItem.EAction.e_BoundCfg;
			} else if( Str == "togglecfg" ) {
				Action.Action = CMenuItem.EAction.e_ToggleCfg;
			} else if( Str == "cycleprofile" ) {
				Action.Action = CMenuItem.EAction.e_CycleProfile;
			} else if( Str == "catcfg" ) {
				Action.Action = CMenuItem.EAction.e_CatCfg;
			} else if( Str == "muladdmulcfg" ) {
				Action.Action = CMenuItem.EAction.e_MulAddMulCfg;
			} else if( Str == "divcfg" ) {
				Action.Action = CMenuItem.EAction.e_DivideCfg;
			} else if( Str == "getnbnetworkprovider" ) {
				Action.Action = CMenuItem.EAction.e_GetNbNetworkProvider;
			} else if( Str == "hostsession" ) {
				Action.Action = CMenuItem.EAction.e_HostSession;
			} else if( Str == "getsessionstatus" ) {
				Action.Action = CMenuItem.EAction.e_GetSessionStatus;
			} else if( Str == "getnbhostedgame" ) {
				Action.Action = CMenuItem.EAction.e_GetNbHostedGame;
			} else if( Str == "getserverlist" ) {
				Action.Action = CMenuItem.EAction.e_GetServerList;
			} else if( Str == "getpings" ) {
				Action.Action = CMenuItem.EAction.e_GetPings;
			} else if( Str == "checknewbuild" ) {
				Action.Action = CMenuItem.EAction.e_CheckNewBuild;
			} else if( Str == "register" ) {
				Action.Action = CMenuItem.EAction.e_Register;
			} else if( Str == "checktrial" ) {
				Action.Action = CMenuItem.EAction.e_CheckTrial;
			} else if( Str == "pingserverlist" ) {
				Action.Action = CMenuItem.EAction.e_PingServerList;
			} else if( Str == "connectiontest" ) {
				Action.Action = CMenuItem.EAction.e_ConnectionTest;
			} else if( Str == "getstringlang" ) {
				Action.Action = CMenuItem.EAction.e_GetStringLang;
			} else if( Str == "setstringformat" ) {
				Action.Action = CMenuItem.EAction.e_SetStringFormat;
			} else if( Str == "print" ) {
				Action.Action = CMenuItem.EAction.e_Print;
			} else if( Str == "setlangcfg" ) {
				Action.Action = CMenuItem.EAction.e_SetLangCfg;
			} else if( Str == "namedusedcfg" ) {
				Action.Action = CMenuItem.EAction.e_NamedUsedCfg;
			} else if( Str == "givereputation" ) {
				Action.Action = CMenuItem.EAction.e_GiveReputation;
			} else if( Str == "setcdkey" ) {
				Action.Action = CMenuItem.EAction.e_SetCdKey;
			} else if( Str == "encrypt" ) {
				Action.Action = CMenuItem.EAction.e_Encrypt;
			} else if( Str == "decrypt" ) {
				Action.Action = CMenuItem.EAction.e_Decrypt;
			} else if( Str == "getshortcutinfo" ) {
				Action.Action = CMenuItem.EAction.e_GetShortcutInfo;
			} else if( Str == "setlangcfgrt" ) {
				Action.Action = CMenuItem.EAction.e_SetLangCfgRT;
			} else if( Str == "joinsession" ) {
				Action.Action = CMenuItem.EAction.e_JoinSession;
			} else {
				Action.Action = CMenuItem.EAction.e_SetCfg;
			}
			Offset = ParseActionCfg (Action, s2, Buf, Offset, pMenu);
		} else if( Str == "slidevideohertz" ) {
			Action.Action = CMenuItem.EAction.e_SlideVideoHertz;
			// These two only bind the target variable: es_Cfg is set here and ParseCfg reads it,
			// with no value parameters.
			Action.Flag |= CMenuItem.EFlag.es_Cfg;
			Action.pCfg = GetNewCfg(0);
			Offset = ParseCfg(Action.pCfg, Buf, Offset, pMenu);
		} else if( Str == "slidevideosize" ) {
			Action.Action = CMenuItem.EAction.e_SlideVideoSize;
			Action.Flag |= CMenuItem.EFlag.es_Cfg;
			Action.pCfg = GetNewCfg(0);
			Offset = ParseCfg(Action.pCfg, Buf, Offset, pMenu);
		} else if( Str == "restorecfg" ) {
			Action.Action = CMenuItem.EAction.e_RestoreCfg;
		} else if( Str == "savecfg" ) {
			Action.Action = CMenuItem.EAction.e_SaveCfg;
		} else if( Str == "apply" ) {
			Action.Action = CMenuItem.EAction.e_Apply;
			// Apply also marks the item, so UpdateVisibility hides it while
			// CMenuManagerSys.m_Apply lacks es_Apply.
			m_Flag |= CMenuItem.EFlag.es_Apply;
		} else if( Str == "restartsound" ) {
			Action.Action = CMenuItem.EAction.e_RestartSound;
		} else if( Str == "updatefxvolume" ) {
			Action.Action = CMenuItem.EAction.e_UpdateFxVolume;
		} else if( Str == "updatemusicvolume" ) {
			Action.Action = CMenuItem.EAction.e_UpdateMusicVolume;
		} else if( Str == "updatevideo" ) {
			Action.Action = CMenuItem.EAction.e_UpdateVideo;
		} else if( Str == "updatedisplay" ) {
			Action.Action = CMenuItem.EAction.e_UpdateDisplay;
		} else if( Str == "updaterenderstate" ) {
			Action.Action = CMenuItem.EAction.e_UpdateRenderState;
		} else if( Str == "updatecontrollers" ) {
			Action.Action = CMenuItem.EAction.e_UpdateControllers;
		} else if( Str == "updatemouse" ) {
			Action.Action = CMenuItem.EAction.e_UpdateMouse;
			NbConfig = 2;
		} else if( Str == "updatecursor" ) {
			Action.Action = CMenuItem.EAction.e_UpdateCursor;
			NbConfig = 1;
		} else if( Str == "updateprofile" ) {
			Action.Action = CMenuItem.EAction.e_UpdateProfile;
		} else if( Str == "updatelasthiscore" ) {
			Action.Action = CMenuItem.EAction.e_UpdateLastHiscore;
			Action.pCfg = GetNewCfg(0);
			Offset = Action.pCfg.ParseParam (Buf, Offset, this, pMenu, -2, false);
			// A missing argument only warns; the action stays in the list with its empty Cfg.
			if (!CCfg.m_ParseOk) {
				Debug.LogWarningFormat ("Warning: no menu specified after 'UpdateLastHiscore' {0}\n", 
					GetCurrentParsedItemInfo ());
			}
		} else if( Str == "restart" ) {
			Action.Action = CMenuItem.EAction.e_Restart;
		} else if( Str == "findbestmode" ) {
			Action.Action = CMenuItem.EAction.e_FindBestMode;
			NbOptConfig = 1;
			NbConfig = 1;
		} else if( Str == "selectnext" ) {
			Action.Action = EAction.e_SelectNext;
		} else if( Str == "giveup" ) {
			Action.Action = EAction.e_GiveUp;
		} else if( Str == "select" || Str == "selectnextvisible" ) {
			// 'SelectNextVisible' may omit its item; 'Select' warns without one.
			Action.Action = Str == "selectnextvisible" ? EAction.e_SelectNextVisible : EAction.e_Select;
			Action.pCfg = GetNewCfg(0);
			Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, -2, false);
			if (!CCfg.m_ParseOk && Action.Action != EAction.e_SelectNextVisible) {
				Debug.LogWarningFormat ("Warning: no Item specified after '{0}' {1}\n", Str, GetCurrentParsedItemInfo ());
			}
		} else if( Str == "saveini" ) {
				Action.Action = CMenuItem.EAction.e_SaveIni;
		} else if( Str == "restoreini" ) {
				Action.Action = CMenuItem.EAction.e_RestoreIni;
		} else if( Str == "menusave" ) {
				Action.Action = CMenuItem.EAction.e_MenuSave;
		} else if( Str == "menurestore" ) {
				Action.Action = CMenuItem.EAction.e_MenuRestore;
		} else if( Str == "saveinisection" ) {
			Action.Action = CMenuItem.EAction.e_SaveIniSection;
			NbConfig = 3;
			NbOptConfig = 2;
		} else if( Str == "loadinisection" ) {
			Action.Action = CMenuItem.EAction.e_LoadIniSection;
			NbConfig = 3;
			NbOptConfig = 2;
		} else if( Str == "saveallinisectionfromroot" ) {
			Action.Action = CMenuItem.EAction.e_SaveAllIniSectionFromRoot;
			NbConfig = 3;
			NbOptConfig = 2;
		} else if( Str == "loadallinisectionfromroot" ) {
			Action.Action = CMenuItem.EAction.e_LoadAllIniSectionFromRoot;
			NbConfig = 3;
			NbOptConfig = 2;
		} else if( Str == "getiniinfo" ) {
			Action.Action = CMenuItem.EAction.e_GetIniInfo;
			Action.pCfg = GetNewCfg(0);
			// Up to four parameters in this order; the first missing one is named in the warning
			// and ends the reading.
			string[] Ar = new string[]{"IniFileMask", "Ini", "DstSection", "NbSlot"};
			for (int l = 0; l < 4; l++) {
				Offset = Action.pCfg.ParseParam (Buf, Offset, this, pMenu, -2, false);
				if (!CCfg.m_ParseOk) {
					Debug.LogWarningFormat ("Warning: no '{0}' specified after 'GetIniInfo' {1}\n", Ar [l], GetCurrentParsedItemInfo ());
					break;
				}
			}
		} else if( Str == "emitvideomode" ) {
			Action.Action = CMenuItem.EAction.e_EmitVideoMode;
			Action.pCfg = GetNewCfg(0);
			Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, -2, false);
		} else if( Str == "emitvideodevice" ) {
			Action.Action = CMenuItem.EAction.e_EmitVideoDevice;
			Action.pCfg = GetNewCfg(0);
			Offset = ParseCfg(Action.pCfg, Buf, Offset, pMenu);
			Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, -2, false);
		} else if( Str == "resethelptext" ) {
			Action.Action = CMenuItem.EAction.e_ResetHelpText;
		} else if( Str == "resetsubmenus" ) {
			Action.Action = CMenuItem.EAction.e_ResetSubMenus;
		} else if( Str == "function" ) {
			Action.Action = CMenuItem.EAction.e_Function;
			Action.pCfg = GetNewCfg(0);
			// The first parameter is an object leaf holding null, then up to six further tokens
			// are parsed as parameters.
			CParam	pParam = Action.pCfg.NewParam();
			pParam.m_Tree = new CInterpreter.CTreeLeafObj (null);
			for (int l = 0; l <= 5; l++) {
				Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, -2, false);
			}
		} else if( Str == "donotsavesection" ) {
			Action.Action = CMenuItem.EAction.e_DoNotSaveSection;
			NbConfig = 2;
			NbOptConfig = 1;
		} else if( Str == "resettime" ) {
			Action.Action = EAction.e_ResetTime;
		} else if( Str == "sysopen" || Str == "sysopenlang" ) {
			Action.Action = EAction.e_SysOpen;
			Action.pCfg = GetNewCfg(0);
			if (Str == "sysopenlang") {
				Action.Flag |= EFlag.es_AbsDelta;
			}
			// Reads parameters until ParseParam fails, as for 'menu'. The m_NbParam == 0 check below
			// catches a missing one.
			do {
				Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, -2, false);
			} while (CCfg.m_ParseOk);
			if (Action.pCfg.m_NbParam == 0) {
				Debug.LogWarningFormat ("Warning: no parameter specified after 'SysOpen' {0}\n", 
					GetCurrentParsedItemInfo ());
			}
		} else if( Str == "deleteprofile" ) {
			Action.Action = EAction.e_DeleteProfile;
			NbConfig = 1;
		} else if( Str == "render" ) {
			Action.Action = EAction.e_Render;
		} else if( Str == "closesession" ) {
			Action.Action = EAction.e_CloseSession;
		} else if( Str == "setnetworkport" ) {
			Action.Action = EAction.e_SetNetworkPort;
			NbConfig = 1;
		} else if( Str == "setnetworklag" ) {
			Action.Action = EAction.e_SetNetworkLag;
			NbConfig = 1;
		} else if( Str == "gethostinfo" ) {
			Action.Action = EAction.e_GetHostInfo;
			NbConfig = 2;
		} else if( Str == "getserverinfo" ) {
			Action.Action = EAction.e_GetServerInfo;
			NbConfig = 3;
		} else if( Str == "banclient" ) {
			Action.Action = EAction.e_BanClient;
		} else if( Str == "stopaction" || Str == "breakaction") {
			Action.Action = EAction.e_StopAction;
		} else if( Str == "clearcfg" ) {
			Action.Action = EAction.e_ClearCfg;
			NbConfig = 5;
		} else if( Str == "setmaxchatline" ) {
			Action.Action = EAction.e_SetMaxChatLine;
			NbConfig = 1;
		} else if( Str == "addchatmessage" ) {
			Action.Action = EAction.e_AddChatMessage;
		} else if( Str == "pause" ) {
			Action.Action = EAction.e_Pause;
		} else if( Str == "setcolor" ) {
			Action.Action = EAction.e_SetColor;
			NbConfig = 3;
			NbOptConfig = 2;
			CustomColorParam = true;
		} else if( Str == "setcolorbg" ) {
			Action.Action = EAction.e_SetColorBg;
			NbConfig = 1;
			CustomColorParam = true;
		} else if( Str == "setcolorimg" ) {
			Action.Action = EAction.e_SetColorImg;
			NbConfig = 1;
			CustomColorParam = true;
		} else if( Str == "setimage" ) {
			Action.Action = EAction.e_SetImage;
			Str = CToo.GetString(Buf, ref Offset, true);
			Action.pCfg = GetNewCfg(0);
			CParam pNewParam = Action.pCfg.NewParam ();
			// The image from CImage.Get is held in an object leaf; Uninit finds e_SetImage actions
			// and releases it.
			pNewParam.m_Tree = new CInterpreter.CTreeLeafObj (CImage.Get (Str));
		} else if( Str == "buzzsound" ) {
			Action.Action = EAction.e_BuzzSound;
		} else if( Str == "playsound" ) {
			Action.Action = EAction.e_PlaySound;
			NbConfig = 2;
			NbOptConfig = 1;
		} else if( Str == "instantrepeat" ) {
			Action.Action = EAction.e_InstantRepeat;
			NbOptConfig = NbConfig = 1;
		} else if( Str == "setaltlanguage" ) {
			Action.Action = EAction.e_SetAltLanguage;
			NbConfig = 2;
		} else if( Str == "break" ) {
			Action.Action = EAction.e_Break;
			Debug.LogWarningFormat ("Break in Action from '{0}' {1} [For Debugging]\n", Str, GetCurrentParsedItemInfo ());
		} else if( Str == "crash" ) {
			Action.Action = EAction.e_Crash;
		} else if( Str == "log" ) {
			Action.Action = EAction.e_Log;
			NbConfig = 1;
		} else if (Str == "copytoclipboard") {
			Action.Action = EAction.e_CopyToClipboard;
			NbConfig = 1;
		} else if( Str == "setdefaultshortcuts" ) {
			Action.Action = EAction.e_SetDefaultShortcuts;
		} else if (Str == "opendataprivacyurl") {
			Action.Action = EAction.e_OpenDataPrivacyUrl;
		} else if( Str == "updateanalytics" ) {
			Action.Action = EAction.e_UpdateAnalytics;
			NbConfig = 1;
		} else if (Str == "hidemousethisframe") {
			Action.Action = EAction.e_HideMouseThisFrame;
		} else {
			Debug.LogWarningFormat("Warning: '{0}' is not a recognized Action command {1}\n", Str, GetCurrentParsedItemInfo ());
			Action.Action = CMenuItem.EAction.e_None;
		}
		// Shared reading of fixed-count parameters. Up to NbConfig values are parsed, the last one
		// with ParseParam's final flag set, and reading stops at the first failure. The first
		// NbConfig - NbOptConfig values are required.
		if( NbConfig != 0 ) {
			if( Action.pCfg == null )
				Action.pCfg = GetNewCfg(0);
			int i;
			for(i = 0; i < NbConfig; i++)
			{
				int     SaveOffset;
				bool    OkValue;
				
				OkValue = false;
				// Color commands accept bare color variable names. A token that is neither a '!'
				// keyword nor the start of an expression is converted by GetColorFromVariable and
				// consumed; anything else goes to ParseParam.
				if( CustomColorParam ) {
					SaveOffset = Offset;
					Token = CToo.GetString(Buf, ref SaveOffset, true);
					// This check is because :
					// SetColor MenuText MenuTextImage
					// was considered as SetColor MenuText 224 (Value of MenuTextImage)
					// Among other things
					if (Token.Length > 0 && Token [0] != '!' && !CToo.IsExpressionStart(Token [0])) {
						CParam pParam = Action.pCfg.NewParam ();
						pParam.m_Tree = new CInterpreter.CTreeLeafColor (CMenu.GetColorFromVariable (Token));
						Offset = SaveOffset;
						OkValue = true;
					}
				}
				if (!OkValue) {
					Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, -2, i == NbConfig - 1);
				}
				if( !CCfg.m_ParseOk ) {
					break;
				}
			}
			// Warns only when a required value is missing. Example: SetColor has NbConfig 3 and
			// NbOptConfig 2, so the test needs i < 1 and only a missing first color warns.
			if( !CCfg.m_ParseOk && i < NbConfig - NbOptConfig ) {
				Debug.LogWarningFormat ("Warning: not enough Param specified after '{0}' {1} (needs {2:D})\n", Str, GetCurrentParsedItemInfo (), NbConfig);
			}
		}
		// The first parameter names an ini section. With at most one parameter the section is
		// always marked do-not-save; with two, only when the section already exists in CToo.m_Ini.
		if (Action.Action == EAction.e_DoNotSaveSection) {
			string		Ini = Action.pCfg.GetString (0);
			if (Action.pCfg.m_NbParam <= 1 || CToo.m_Ini.FindSection (Ini) != null) {
				CToo.m_Ini.SetSectionDoNotSave (CMenuManagerSys.GetIniText (Ini));
			}
		}
		// On enter?
		Token = CToo.GetString(Buf, ref Offset, true);
		// A trailing '!OnEnter' marks both the action and the item. Commands parsed by
		// ParseActionCfg consume their own keywords before this point.
		if( Token.Equals("!OnEnter", StringComparison.OrdinalIgnoreCase) ) {
			Action.Flag |= CMenuItem.EFlag.es_OnEnter;
			m_Flag |= CMenuItem.EFlag.es_OnEnter;
		}

		return Offset;
	}

	/// <summary>
	/// Parses an 'OnAction { … }' block. It finds the opening bracket from the next line on, then
	/// turns each following line into one action through ParseAction until a line starts with '}'.
	/// It returns the offset of the line after the closing brace, which callers store as their next
	/// line position.
	/// </summary>
	public int ParseOnAction(string Buf, int Offset, CMenu pMenu)
	{
		string	s;
		int			NextPos;
		char		Char;

		NextPos = CToo.GetOpeningBracket(Buf, CToo.GoToNextLine(Buf, Offset));
		if (NextPos < 0) {
			Debug.LogWarningFormat ("Warning: no opening bracket for OnAction {0}\n", GetCurrentParsedItemInfo ());
			return Offset;
		}
		NextPos = CToo.GoToNextLine(Buf, NextPos);
		for( ; ; ) {
			Offset = NextPos;
			NextPos = CToo.GoToNextLine(Buf, Offset);
			// GoToNextLine gives a negative offset at the end of the buffer, which ends the block
			// with a warning.
			if (Offset < 0) {
				Debug.LogWarningFormat ("Warning: End of file before end of OnAction in Item {0}\n", GetCurrentParsedItemInfo ());
				break;
			}
			Char = Buf [Offset];
			if( Char == '}' ) {
				Offset = NextPos;
				break;
			}
			// Preprocess returns the line's command word, or null for a line to skip.
			s = pMenu.Preprocess( Buf, ref Offset, ref NextPos );
			if( s == null )
				continue;
			// New Action
			Offset = ParseAction (Buf, Offset, pMenu, s);
		}
		return Offset;
	}


	/// <summary>
	/// Fills m_pState from 'Unselected Selected' graphic item names, falling back to
	/// Default1/Default2 and then to m_gi when nothing is found. With NoneToMgi false (slide
	/// buttons), any m_gi fallback clears both states, so Render draws without state graphics.
	/// CheckButton passes true and keeps m_gi, which Render detects by comparing with m_gi.
	/// </summary>
	public int ParseGiState(string Buf, int Offset, string Default1, string Default2, CMenu pMenu, bool NoneToMgi = false)
	{
		string	s;
		
		// The Selected state is resolved from Default2 first so that the '!' branch below keeps
		// it.
		m_pState [(int)EState.e_S_Selected] = Default2 != null ? CMenu.FindGraphicItem( Default2, pMenu, this) : null;
		s = CToo.GetString(Buf, ref Offset, true);
		if( CToo.GetChar(s, 0) != '!' ) {
			// m_NbItem is raised by one only around these lookups and restored afterwards.
			pMenu.m_NbItem++;
			m_pState[(int)EState.e_S_Unselected] = CMenu.FindGraphicItem( s, pMenu, null);
			if( m_pState[ (int)EState.e_S_Unselected] == null )
				m_pState[ (int)EState.e_S_Unselected] = CMenu.FindGraphicItem( Default1, pMenu, this);
			s = CToo.GetString(Buf, ref Offset, true);
			if( CToo.GetChar(s, 0) != '!' ) {
				m_pState[ (int)EState.e_S_Selected] = CMenu.FindGraphicItem( s, pMenu, null);
				if( m_pState[ (int)EState.e_S_Selected] == null )
					m_pState[ (int)EState.e_S_Selected] = CMenu.FindGraphicItem( Default2, pMenu, this);
			} else {
				Debug.LogWarningFormat ("Warning: no '{0}' specified after 'CheckButton' {1}\n", Default2, GetCurrentParsedItemInfo ());
			}
			pMenu.m_NbItem--;
		} else {
			// A leading '!' token means no names were given, so Default1 is looked up without menu
			// or item context.
			m_pState[ (int)EState.e_S_Unselected] = CMenu.FindGraphicItem(Default1, null, null);
		}
		if( m_pState [(int)EState.e_S_Unselected] == null )
			m_pState [(int)EState.e_S_Unselected] = m_gi;
		if( m_pState[ (int)EState.e_S_Selected] == null )
			m_pState[ (int)EState.e_S_Selected] = m_gi;
		// Either state falling back to m_gi counts as having no state graphics at all.
		if (!NoneToMgi) {
			if (m_pState [(int)EState.e_S_Unselected] == m_gi || m_pState [(int)EState.e_S_Selected] == m_gi ) {
				m_pState [(int)EState.e_S_Unselected] = m_pState [(int)EState.e_S_Selected] = null;
			}
		}
		return Offset;
	}

	/// <summary>
	/// Binds Cfg to the ini variable named by the next token; section and name are cleared first.
	/// Accepted forms are '/Section/Entry' split on '/', '{…}' through CToo.GetIni, or a single
	/// name. Anything that gives other than one or two parts only warns and leaves Cfg unbound.
	/// </summary>
	public int ParseCfg(CCfg Cfg, string Buf, int Offset, CMenu pMenu)
	{
		string			VarName;
		
		Cfg.m_pSection = null;
		Cfg.m_pName = null;
		VarName = CToo.GetString(Buf, ref Offset, true);
		if( VarName.Length > 0 ) {
			char    Char;
			string[] Cfg2;
			
			Char = VarName [0];
			Cfg2 = Char == '/' ? 
				CToo.GetToken (VarName.Substring (1), '/') : 
				(Char == '{' ? CToo.GetIni (VarName) : new string[] { VarName });
			if( Cfg2 == null || Cfg2.Length < 1 || Cfg2.Length > 2 ) {
				Debug.LogWarningFormat ("Warning: '{0}' is not a Cfg format {1} (it should be '$<VarName>' or '/<Section>/<Entry> or {<Section>.<Entry>}'\n", 
					VarName, GetCurrentParsedItemInfo ());
			} else {
				Cfg.Init (Cfg2);
			}
		} else {
			Debug.LogWarningFormat ("Warning: no Cfg specified after Action {0}\n", GetCurrentParsedItemInfo ());
		}
		return Offset;
	}

	/// <summary>
	/// Turns the item into an unselectable SubMenu. The first slot of the item's Cfg takes the menu
	/// name, which also becomes the item name if it has none. The Cfg is padded to four slots so
	/// slot 3 (e_Cfg_RenderSubMenu) exists, and up to five further tokens are appended as submenu
	/// arguments from slot 4.
	/// </summary>
	public int ParseSubMenu(string Buf, int Offset, string Cmd, CMenu pMenu)
	{
		m_Type = CMenuItem.EType.e_SubMenu;
		m_Flag |= CMenuItem.EFlag.es_Unselectable;
		Offset = m_pCfg.ParseParam(Buf, Offset, this, pMenu, 0, false);
		CParam	pParam = m_pCfg.GetParam(0);
		if( pParam.m_Tree != null && pParam.m_Tree.GetString().Length > 0 )
		{
			if (m_gi.m_Name.Length == 0) {
				m_gi.m_Name = m_pCfg.GetString (0);
			}
			m_pCfg.NeedParam (3);
			CAssert.Check (m_pCfg.m_NbParam == 4);
			// The loop tests m_ParseOk before each read, so it stops at the first token ParseParam
			// rejects.
			for (int l = 0; CCfg.m_ParseOk && l < 5; l++) {
				Offset = m_pCfg.ParseParam (Buf, Offset, this, pMenu, -2, false);
			}
		}
		else
		{
			Debug.LogWarningFormat("Warning: no menu specified after '{0}' {1}\n", Cmd, GetCurrentParsedItemInfo ());
		}
		return Offset;
	}

	/// <summary>
	/// Reads 'Var Min [Max] [!Or]' into Cfg; slots 0 and 1 hold an inclusive range that
	/// UpdateVisibility tests against the variable's value. A missing Max copies Min, so 'ShowIf
	/// /S/E 3' means equal to 3; a missing Min warns. '!Or' may stand in the Max or third place and
	/// ORs this condition with the earlier ones. A third token other than '!Or' is left unread. Not
	/// adds e_Flag_IfNot, and Mode marks the test.
	/// </summary>
	public int ParseIf(string Buf, int Offset, string Cmd, CMenu pMenu, CCfg.EMode Mode, CCfg Cfg, bool Not = false)
	{
		string	s;
		int			p2;
	
		Offset = ParseCfg(Cfg, Buf, Offset, pMenu);
		for(int i=0; i<3; i++) {
			p2 = Offset;
			s = CToo.GetString(Buf, ref Offset, true);
			if( i < 2 ) {
				Cfg.ParseParam (s, this, pMenu, i);
			}
			if( s.Length == 0 || s[0] == '!' ) {
				if( i < 2 ) {
					if( i == 0 )
						Debug.LogWarningFormat ("Warning: not enough numbers for '{0}' {1}\n", Cmd, GetCurrentParsedItemInfo()); 
					else
						Cfg.GetParam (i).CopyFrom (Cfg.GetParam (i - 1));
				}
			}
			if( s.Equals("!Or", StringComparison.OrdinalIgnoreCase) ) {
				Cfg.m_Flag |= CCfg.EFlag.e_Flag_IfOr;
			} else if( i >= 2 ) {
				Offset = p2;
			}
		}
		if( Not ) {
			Cfg.m_Flag |= CCfg.EFlag.e_Flag_IfNot;
		}
		Cfg.m_Mode = Mode;
		return Offset;
	}

	/// <summary>
	/// Appends a new two-slot Cfg to the item's list and fills it as a ShowIf condition;
	/// UpdateVisibility reads every such entry after the item's own Cfg.
	/// </summary>
	public int ParseShowIf(string Buf, int Offset, string Cmd, CMenu pMenu, bool Not = false)
	{
		return ParseIf (Buf, Offset, Cmd, pMenu, CCfg.EMode.e_Mode_ShowIf, NewCfg (2), Not);
	}

	public int ParseSelectableIf(string Buf, int Offset, string Cmd, CMenu pMenu, bool Not = false)
	{
		return ParseIf (Buf, Offset, Cmd, pMenu, CCfg.EMode.e_Mode_SelectableIf, NewCfg (2), Not);
	}

	/// <summary>
	/// Parses the arguments of the Cfg-based action commands. It binds the action's Cfg to the
	/// target variable through ParseCfg, then reads values in a layout chosen by ActionType, either
	/// in a branch or through NbCustomParam/NbOptionalParam and the shared loop. Last, it reads up
	/// to four trailing tokens: '!' modifiers or, for key and joystick commands, extra parameters.
	/// ActionType defaults to the action's own command, and the item's m_Flag may change too.
	/// </summary>
	public int ParseActionCfg(CMenuItem.SAction Action, string Key, string Buf, int Offset, CMenu pMenu, CMenuItem.EAction ActionType = CMenuItem.EAction.e_None, int NbCustomParam=0, int NbOptionalParam = 0)
	{
		string	s;
		int			i, p2, NbParam;
		
		Action.Flag |= CMenuItem.EFlag.es_Cfg;
		if( ActionType == CMenuItem.EAction.e_None )
			ActionType = Action.Action;
		if( Action.pCfg == null )
			Action.pCfg = GetNewCfg(0);
		Offset = ParseCfg(Action.pCfg, Buf, Offset, pMenu);
		if( ActionType == CMenuItem.EAction.e_SetCfg || ActionType == CMenuItem.EAction.e_CatCfg || ActionType == CMenuItem.EAction.e_SetKeyCfg || ActionType == CMenuItem.EAction.e_SetJoyCfg ) {
			bool OkValue = false;
			if (ActionType == CMenuItem.EAction.e_CatCfg) {
				Offset = CToo.GoTo1stChar (Buf, Offset);
				// CatCfg special case: a token starting with a quote, dollar, space and dollar is
				// rebuilt, without its first two characters, inside the expression '" " : (…)',
				// and that expression is parsed instead of the raw token.
				if (CToo.StartsWith (Buf, "\"$ $", Offset)) {
					string NewValue = "\" \" : (" + CToo.GetString(Buf, ref Offset, true).Substring (2) + ')';
					Action.pCfg.ParseParam (NewValue, this, pMenu, -2);
					OkValue = true;
				}
			}
			if (!OkValue) {
				Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, -2, true);
			}
			if( !CCfg.m_ParseOk ) {
				Debug.LogWarningFormat ("Warning: no Value specified after '{0}' {1}\n", Key, GetCurrentParsedItemInfo ());
			}
		} else if( ActionType == CMenuItem.EAction.e_SlideCfg || ActionType == CMenuItem.EAction.e_BoundCfg ) {
			// SlideCfg reads Min, Max and NbStep, BoundCfg only Min and Max. SlideCfg also makes
			// the item adjustable left and right through es_SelectLR.
			int NbArg = ActionType == CMenuItem.EAction.e_BoundCfg ? 2 : 3;
			string[] Desc = new string[] {"Min", "Max", "NbStep"};
			if( ActionType == CMenuItem.EAction.e_SlideCfg ) {
				m_Flag |= CMenuItem.EFlag.es_SelectLR;
			}
			for(i=0; i<NbArg; i++) {
				Offset = Action.pCfg.ParseParam(Buf, Offset, this, pMenu, -2, false);
				if( !CCfg.m_ParseOk ) {
					if (i == 2) {
						// A missing NbStep is not an error: 0 is stored with index -2 in its place
						// and m_ParseOk is set back to true, so later checks see success.
						Action.pCfg.SetValue (0, -2);
						CCfg.m_ParseOk = true;
					} else {
						Debug.LogWarningFormat ("Warning: no '{0}' specified after '{1}' {2}\n", Desc [i], Key, GetCurrentParsedItemInfo ());
					}
					break;
				}
			}
		} else if( ActionType == CMenuItem.EAction.e_NumberCfg || ActionType == CMenuItem.EAction.e_ToggleCfg ) {
			NbParam = 0;
			// NumberCfg takes a list of 2 to 99 values and ToggleCfg exactly 2. Tokens are read
			// until an empty or '!' token, whose offset is restored so the keyword loop below
			// still sees it.
			int NbMaxParam = ActionType == CMenuItem.EAction.e_ToggleCfg ? 2 : 99;
			for(;;) {
				p2 = Offset;
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Length == 0 || s[0] == '!' ) {
					Offset = p2;
					if( NbParam < 2 ) {
						if( ActionType == CMenuItem.EAction.e_ToggleCfg && NbParam == 0 ) {
							// A ToggleCfg with no values gets two zero placeholders instead of a
							// warning.
							Action.pCfg.SetValue(0, -2);
							Action.pCfg.SetValue(1, -2);
						} else {
							Debug.LogWarningFormat ("Warning: less than 2 number after '{0}' {1}\n", Key, GetCurrentParsedItemInfo ());
						}
					}
					break;
				}
				if( NbParam < NbMaxParam ) {
					Action.pCfg.ParseParam(s, this, pMenu, -2);
					NbParam++;
				} else {
					Debug.LogWarningFormat ("Warning: too much numbers after '{0}' {1} (Max = {2:D})!\n", Key, GetCurrentParsedItemInfo (), NbMaxParam);
					break;
				}
			}
		} else if( ActionType == CMenuItem.EAction.e_StringCfg ) {
			Offset = Action.pCfg.ParseParam (Buf, Offset, this, pMenu, -2, false);
			if( !CCfg.m_ParseOk ) {
				Debug.LogWarningFormat ("Warning: no Number specified after '{0}' {1}\n", Key, GetCurrentParsedItemInfo ());
			} else {
				// After the StringCfg value a "0" is added as the next parameter; Render reads it
				// with GetInt(1) and adds 1 to get the choice number.
				Action.pCfg.ParseParam("0", this, pMenu, -2);
			}
		} else if( ActionType == CMenuItem.EAction.e_TextCfg || ActionType == CMenuItem.EAction.e_EditCfg || 
			ActionType == CMenuItem.EAction.e_FileNameCfg)
		{
			NbCustomParam = 2;
			NbOptionalParam = 1;
		} else if( ActionType == CMenuItem.EAction.e_CheckNewBuild ) {
			NbCustomParam = 4;
			NbOptionalParam = 1;
		} else if( ActionType == CMenuItem.EAction.e_GetNbHostedGame ) {
			NbCustomParam = 4;
			NbOptionalParam = 1;
		} else if( ActionType == CMenuItem.EAction.e_HostSession ) {
			NbCustomParam = 6;
			NbOptionalParam = 1;
		} else if( ActionType == CMenuItem.EAction.e_SetLangCfg ) {
			s = CToo.GetString (Buf, ref Offset, true);
			// SetLangCfg reads one token as localized code text, then becomes a plain SetCfg
			// action. ActionType keeps SetLangCfg for the keyword checks below, and the negative
			// count skips the shared reading loop.
			Action.pCfg.SetCodeText (s, -2);
			NbCustomParam = -1;
			Action.Action = CMenuItem.EAction.e_SetCfg;
		} else if( ActionType == CMenuItem.EAction.e_ConnectionTest ) {
			NbCustomParam = 4;
		} else if( ActionType == CMenuItem.EAction.e_GetPings || ActionType == CMenuItem.EAction.e_MulAddMulCfg ) {
			NbCustomParam = 3;
		} else if( ActionType == CMenuItem.EAction.e_PingServerList || ActionType == CMenuItem.EAction.e_Register ) {
			NbCustomParam = 2;
		} else if( ActionType == CMenuItem.EAction.e_GetStringLang || ActionType == CMenuItem.EAction.e_ListCfg) {
			NbCustomParam = 3;
			NbOptionalParam = 2;
		} else if( ActionType == CMenuItem.EAction.e_SetStringFormat ) {
			NbCustomParam = 10;
			NbOptionalParam = 9;
		} else if( ActionType == CMenuItem.EAction.e_Print ) {
			// Print takes one required value followed by as many optional ones as
			// CMenuManagerSys.m_PrintArg has entries.
			NbOptionalParam = CMenuManagerSys.m_PrintArg.Length;
			NbCustomParam = NbOptionalParam + 1;
		} else if( ActionType == CMenuItem.EAction.e_JoinSession ) {
			NbCustomParam = 2;
			NbOptionalParam = 1;
		} else if( ActionType == CMenuItem.EAction.e_NamedUsedCfg || ActionType == CMenuItem.EAction.e_GiveReputation || ActionType == CMenuItem.EAction.e_SetCdKey ||
			ActionType == CMenuItem.EAction.e_GetServerList || ActionType == CMenuItem.EAction.e_DivideCfg || ActionType == CMenuItem.EAction.e_SetLangCfgRT) {
				NbCustomParam = 1;
		} else if( ActionType == CMenuItem.EAction.e_GetShortcutInfo || ActionType == CMenuItem.EAction.e_GetNbNetworkProvider ) {
			NbCustomParam = 2;
		}

		// Reads up to NbCustomParam values and stops before a '!' token without consuming it; the
		// last value gets ParseParam's final flag. Missing values warn only below the required
		// count NbCustomParam - NbOptionalParam; otherwise m_ParseOk is set back to true. Example:
		// TextCfg reads 2 values and warns only if the first is missing.
		if( NbCustomParam != 0 ) {
			for (i = 0; i < NbCustomParam; i++) {
				Offset = CToo.GoTo1stChar (Buf, Offset);
				if (CToo.GetChar (Buf, Offset) == '!') {
					break;
				}
				Offset = Action.pCfg.ParseParam (Buf, Offset, this, pMenu, -2, (i == NbCustomParam - 1));
			}
			if( !CCfg.m_ParseOk ) {
				if( i < NbCustomParam - NbOptionalParam ) {
					Debug.LogWarningFormat ("Warning: not enough Param specified after '{0}' {1} (needs {2:D})\n", Key, GetCurrentParsedItemInfo (), NbCustomParam);
				} else {
					CCfg.m_ParseOk = true;
				}
			}
		}
		// Up to four trailing tokens; an empty token ends the line.
		for (i = 0; i < 4; i++)
		{
			s = CToo.GetString(Buf, ref Offset, true);
			if( s.Length == 0 ) {
				break;
			}
			if( s.Equals("!SelectIf", StringComparison.OrdinalIgnoreCase) && ActionType == EAction.e_SetCfg) {
				// '!SelectIf' on SetCfg: when the variable's current value (index -1) equals this
				// action's value, ignoring case, this item becomes the menu's focus item at index
				// m_NbItem, so the menu opens on the option matching the current setting.
				if (Action.pCfg.GetString(-1).Equals(Action.pCfg.GetString (0), StringComparison.OrdinalIgnoreCase)) {
					pMenu.m_pItemLink[(int)EItemLink.e_IL_Focus] = this;
					pMenu.m_FocusItemNum = pMenu.m_NbItem;
				}
			} else if( s.Equals("!Apply", StringComparison.OrdinalIgnoreCase) ) {
				Action.Flag |= CMenuItem.EFlag.es_Apply;
			} else if( s.Equals("!Update", StringComparison.OrdinalIgnoreCase) ) {
				Action.Flag |= CMenuItem.EFlag.es_Update;
			} else if( s.Equals("!OnEnter", StringComparison.OrdinalIgnoreCase) ) {
				Action.Flag |= CMenuItem.EFlag.es_OnEnter;
				m_Flag |= CMenuItem.EFlag.es_OnEnter;
			} else if (s.Equals("!Cycle", StringComparison.OrdinalIgnoreCase) && 
				(ActionType == EAction.e_SlideCfg || ActionType == EAction.e_StringCfg || ActionType == EAction.e_ListCfg)) {
				m_Flag |= CMenuItem.EFlag.es_Cycle;
			} else if( s.Equals("!AbsDelta", StringComparison.OrdinalIgnoreCase) && ActionType == EAction.e_SlideCfg) {
				Action.Flag |= CMenuItem.EFlag.es_AbsDelta;
				m_Flag |= CMenuItem.EFlag.es_AbsDelta;
			} else if (s.Equals("!NoMod", StringComparison.OrdinalIgnoreCase) && 
				(ActionType == EAction.e_SlideCfg || ActionType == EAction.e_ListCfg)) {
				Action.Flag |= CMenuItem.EFlag.es_NoMod;
			} else if (s.Equals("!Integer", StringComparison.OrdinalIgnoreCase) && 
				(ActionType == EAction.e_MulAddMulCfg || ActionType == EAction.e_DivideCfg)) {
				// '!Integer' stores es_AbsDelta, which is the same bit as es_Integer.
				Action.Flag |= CMenuItem.EFlag.es_AbsDelta;
			} else if (s.Equals("!Floor", StringComparison.OrdinalIgnoreCase) && 
				(ActionType == EAction.e_MulAddMulCfg || ActionType == EAction.e_DivideCfg)) {
				Action.Flag |= CMenuItem.EFlag.es_Floor;
			} else if (s.Equals("!Negative", StringComparison.OrdinalIgnoreCase) && 
				(ActionType == EAction.e_SlideCfg || ActionType == EAction.e_ListCfg))
			{
				// The mask lists every flag except es_SelectLR, so it clears left/right selection
				// on the item; '!Positive' below does the same.
				m_Flag &= CMenuItem.EFlag.es_Selectable | CMenuItem.EFlag.es_Apply | CMenuItem.EFlag.es_OnEnter | CMenuItem.EFlag.es_Invisible | CMenuItem.EFlag.es_Unselectable | CMenuItem.EFlag.es_Cfg | CMenuItem.EFlag.es_Update | CMenuItem.EFlag.es_Cycle | CMenuItem.EFlag.es_Help | CMenuItem.EFlag.es_Life | CMenuItem.EFlag.es_HelpBox | CMenuItem.EFlag.es_DefaultHelpMessage | CMenuItem.EFlag.es_SelectedFrom | CMenuItem.EFlag.es_Negative | CMenuItem.EFlag.es_Positive | CMenuItem.EFlag.es_Percentable | CMenuItem.EFlag.es_AbsDelta | CMenuItem.EFlag.es_CurrentMenuSet | CMenuItem.EFlag.es_OnEnterReal | CMenuItem.EFlag.es_OnExit | CMenuItem.EFlag.es_OnExitReal | CMenuItem.EFlag.es_NoSubmenuReset | CMenuItem.EFlag.es_OnEnterAlways | CMenuItem.EFlag.es_ActivatingAnother | CMenuItem.EFlag.es_NoMod | CMenuItem.EFlag.es_NoFontCopyToSubGi | CMenuItem.EFlag.es_OnRender | CMenuItem.EFlag.es_ScrollDown | CMenuItem.EFlag.es_ScrollUp | CMenuItem.EFlag.es_Floor | CMenuItem.EFlag.es_AbsoluteValue;
				Action.Flag |= CMenuItem.EFlag.es_Negative;
			}
			else if( s.Equals("!Positive", StringComparison.OrdinalIgnoreCase) && 
				( ActionType == EAction.e_SlideCfg || ActionType == EAction.e_ListCfg) )
			{
				m_Flag &= CMenuItem.EFlag.es_Selectable | CMenuItem.EFlag.es_Apply | CMenuItem.EFlag.es_OnEnter | CMenuItem.EFlag.es_Invisible | CMenuItem.EFlag.es_Unselectable | CMenuItem.EFlag.es_Cfg | CMenuItem.EFlag.es_Update | CMenuItem.EFlag.es_Cycle | CMenuItem.EFlag.es_Help | CMenuItem.EFlag.es_Life | CMenuItem.EFlag.es_HelpBox | CMenuItem.EFlag.es_DefaultHelpMessage | CMenuItem.EFlag.es_SelectedFrom | CMenuItem.EFlag.es_Negative | CMenuItem.EFlag.es_Positive | CMenuItem.EFlag.es_Percentable | CMenuItem.EFlag.es_AbsDelta | CMenuItem.EFlag.es_CurrentMenuSet | CMenuItem.EFlag.es_OnEnterReal | CMenuItem.EFlag.es_OnExit | CMenuItem.EFlag.es_OnExitReal | CMenuItem.EFlag.es_NoSubmenuReset | CMenuItem.EFlag.es_OnEnterAlways | CMenuItem.EFlag.es_ActivatingAnother | CMenuItem.EFlag.es_NoMod | CMenuItem.EFlag.es_NoFontCopyToSubGi | CMenuItem.EFlag.es_OnRender | CMenuItem.EFlag.es_ScrollDown | CMenuItem.EFlag.es_ScrollUp | CMenuItem.EFlag.es_Floor | CMenuItem.EFlag.es_AbsoluteValue;
				Action.Flag |= CMenuItem.EFlag.es_Positive;
			} else if( ActionType == CMenuItem.EAction.e_KeyCfg || ActionType == CMenuItem.EAction.e_AnyKeyCfg) {
				// For key and joystick commands any other token is taken as a parameter: the first
				// is parsed as a value, later ones as localized code text. This branch comes
				// before the warning, so it also takes unknown '!' tokens.
				if (i < 1) {
					Action.pCfg.ParseParam (s, this, pMenu, -2);
				} else {
					Action.pCfg.SetCodeText (s, -2);
				}
			} else if( ActionType == CMenuItem.EAction.e_JoyCfg) {
				if (i < 1) {
					Action.pCfg.ParseParam (s, this, pMenu, -2);
				} else {
					Action.pCfg.SetCodeText (s, -2);
				}
			} else if (s.Equals ("!StaticBuffer", StringComparison.OrdinalIgnoreCase) &&
				(ActionType == CMenuItem.EAction.e_TextCfg || ActionType == CMenuItem.EAction.e_EditCfg ||
					ActionType == CMenuItem.EAction.e_FileNameCfg || ActionType == CMenuItem.EAction.e_NamedUsedCfg)) {
			} else if (s.Equals ("!CreateStaticBuffer", StringComparison.OrdinalIgnoreCase) &&
				(ActionType == CMenuItem.EAction.e_TextCfg || ActionType == CMenuItem.EAction.e_EditCfg ||
					ActionType == CMenuItem.EAction.e_FileNameCfg)) {
			} else {
				Debug.LogWarningFormat("Warning: '{0}' is not a recognized keyword for '{1}' {2}\n", s, Key, GetCurrentParsedItemInfo());
			}
		}
		// When slot 1 is missing or empty, a prompt ('PressKey' or 'PressButton') is stored there.
		// It is appended when the Cfg holds one parameter and written at index 1 when it holds
		// more. The extra SetValue runs only when the Cfg holds no parameter.
		if (ActionType == CMenuItem.EAction.e_KeyCfg ||
			ActionType == CMenuItem.EAction.e_AnyKeyCfg ||
			ActionType == CMenuItem.EAction.e_JoyCfg) {
			i = 1;
			if( Action.pCfg.m_NbParam == i || Action.pCfg.GetString(i).Length == 0 ) {
				string InputText = ActionType != CMenuItem.EAction.e_JoyCfg ? "PressKey" : "PressButton";
				if( Action.pCfg.m_NbParam < i )
					Action.pCfg.SetValue (1, -2);
				Action.pCfg.SetCodeText (InputText, Action.pCfg.m_NbParam > i ? i : -2);
			}
		}

		return Offset;
	}

	/// <summary>
	/// Entry point for Text and HelpText: e_ForText targets m_pText and m_InternalText, and any
	/// other mode the help fields. For e_ForButton those targets are never written, because the
	/// third overload only touches them in modes 0 and 1.
	/// </summary>
	public int ParseText(string Buf, int Offset, CMenu pMenu, EParseText Mode = EParseText.e_ForText)
	{
		if (Mode != EParseText.e_ForText)
			return ParseText (Buf, Offset, ref m_gi.m_pHelpText, ref m_gi.m_InternalHelpText, pMenu, Mode);
		return ParseText (Buf, Offset, ref m_gi.m_pText, ref m_gi.m_InternalText, pMenu, Mode);
	}

	/// <summary>
	/// Chooses the argument list: m_pHelpTextArg for help, and m_pTextArg otherwise, including
	/// e_ForButton.
	/// </summary>
	public int ParseText(string Buf, int Offset, ref CCodeText pTarget, ref string InternalText, CMenu pMenu, EParseText Mode)
	{
		if (Mode == EParseText.e_ForHelp)
			return ParseText (Buf, Offset, ref pTarget, ref InternalText, ref m_gi.m_pHelpTextArg, pMenu, Mode);
		return ParseText (Buf, Offset, ref pTarget, ref InternalText, ref m_gi.m_pTextArg, pMenu, Mode);
	}

	/// <summary>
	/// Reads 'Name [args…] [!Uc] [!ShowIfUnselectable]'. In text and help modes the name sets the
	/// target: '#{…}' gives ini text plus a render flag, a leading expression gives the format
	/// '{0}' with that expression as first argument, and anything else gives localized code text;
	/// the name also names an unnamed item. Each later expression or code-text name becomes a
	/// CParam argument, at most two, chained at pTargetArg. Parsing stops at any other '!' or '#'
	/// token and rewinds to it, e.g. SlideButton's '#Action1'.
	/// </summary>
	public int ParseText(string Buf, int Offset, ref CCodeText pTarget, ref string InternalText, ref CParam pTargetArg, CMenu pMenu, EParseText Mode)
	{
		string	NameText = string.Empty;
		int			NextPos;
		char		Char;
		bool		ReadNext = true;

		NextPos = Offset;
		if( Mode >= EParseText.e_ForText ) {
			if( pTarget != null ) {
				Debug.LogWarningFormat ("Warning: '{0}' specified more than once {1}\n", Mode == EParseText.e_ForText ? "Text" : "HelpText", GetCurrentParsedItemInfo ());
			}
			NameText = CToo.GetString(Buf, ref Offset, true);
			Char = CToo.GetChar(NameText, 0);
			if (Char == '#' && CToo.GetChar (NameText, 1) == '{') {
				// e_Rf_IniNumber << Mode puts ForText and ForHelp on neighbouring render-flag bits. Mode
				// must be 0 or 1 here, since the enclosing test excludes -1.
				m_gi.m_Flag |= (CGraphicItem.ERenderFlag)((int)CGraphicItem.ERenderFlag.e_Rf_IniNumber << (int)Mode);
				// The leading '#' is dropped before the ini lookup.
				InternalText = CMenuManagerSys.GetIniText( NameText.Substring( 1 ) );
				pTarget = null;
			} else if (CToo.IsExpressionStart (Char)) {
				InternalText = "{0}";
				pTarget = null;
				// ReadNext false keeps NameText, so the loop below parses the same expression as
				// the first argument, which '{0}' displays.
				ReadNext = false;
			} else {
				pTarget = CMenuManagerSys.GetCodeText( NameText, true);
			}
			if( m_gi.m_Name.Length == 0 )
				m_gi.m_Name = NameText;
		}
		if (ReadNext) {
			NextPos = Offset;
			NameText = CToo.GetString(Buf, ref Offset, true);
		}
		for (; NameText.Length > 0; NameText = CToo.GetString(Buf, ref Offset, true)) {
			bool OkAnim = false;
			CCodeText	pText = null;
			if (CToo.IsExpressionStart (NameText [0])) {
				OkAnim = true;
			} else if (Mode == EParseText.e_ForHelp && NameText.Equals ("!ShowIfUnselectable", StringComparison.OrdinalIgnoreCase)) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_ShowIfUnselectable;
			} else if( NameText.Equals ("!Uc", StringComparison.OrdinalIgnoreCase) ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_Uppercase;
			} else {
				if( NameText[0] == '!' || NameText[0] == '#' ) {
					Offset = NextPos;
					break;
				}
				pText = CMenuManagerSys.GetCodeText( NameText );
				OkAnim = true;
			}
			if( OkAnim ) {
				// Only two arguments fit, pTargetArg and its m_Next; a third warns and is dropped.
				if( pTargetArg != null && pTargetArg.m_Next != null ) {
					Debug.LogWarningFormat ("Warning: too many arguments specified after '{0} <Text>' {1}\n", 
						Mode == EParseText.e_ForHelp ? "HelpText" :"Text", GetCurrentParsedItemInfo());
				} else {
					CParam pNewParam = CParam.New();
					if( pText != null ) {
						pNewParam.m_Tree = new CInterpreter.CTreeLeafLocalizedText (pText.m_Code);
					} else {
						pNewParam.Parse( NameText, this, pMenu );
					}
					if( pTargetArg != null ) {
						pTargetArg.m_Next = pNewParam;
					} else {
						pTargetArg = pNewParam;
					}
				}
			}
			NextPos = Offset;
		}
		return Offset;
	}

	/// <summary>
	/// Reads 'Image Name [[%]Width [%]Height [options…]]' into m_gi, and a second Image line first
	/// releases the earlier images. Localize swaps the file's base name for its localized text.
	/// Expression stores the name as an evaluated tree in m_ObjectName (ImageEx) instead of loading
	/// a file. Options, read only when a width was given, are 'Rounded', 's-[Name]' for a selected
	/// image (the same file when no name follows) and 'CacheSize N'.
	/// </summary>
	public int ParseImage(string Buf, int Offset, bool Justified, CMenu pMenu, bool Localize = false, bool Expression = false)
	{
		string	s, Token;

		s = CToo.GetString(Buf, ref Offset, true);
		if( s.Length == 0 ) {
			Debug.LogWarningFormat ("Warning: no name specified after 'Image'{0}\n", GetCurrentParsedItemInfo ());
			return Offset;
		}
		if( m_gi.m_pShader != null ) {
			Debug.LogWarningFormat ("Warning: 'Image' specified more than once{0}\n", GetCurrentParsedItemInfo ());
			m_gi.m_pShader.Release();
			m_gi.m_pShader = null;
			if( m_gi.m_pSelectedShader != null ) {
				m_gi.m_pSelectedShader.Release();
				m_gi.m_pSelectedShader = null;
			}
		}
		if (Localize) {
			// Only the name part is looked up among the localized texts; when a text exists it
			// replaces that part and the path stays.
			string LocalText = CMenuManagerSys.GetTextDirect (CTooFile.GetName (s));
			if (LocalText != null) {
				s = CTooFile.PutName (s, LocalText);
			}
		}
		if( m_gi.m_Name.Length == 0 )
			m_gi.m_Name = CTooFile.GetName(s);
		// Without an alignment from Pos or Font, images align left and top; e_Left stands for top
		// in vertical alignment, as in ParsePos.
		if( Justified == false ) {
			m_gi.m_FontParam.m_JustifyH = CGui.EAlign.e_Left;
			m_gi.m_FontParam.m_JustifyV = CGui.EAlign.e_Left;
		}
		Token = CToo.GetString(Buf, ref Offset, true);
		string	NbArg = string.Empty, NbArg2 = string.Empty;
		if( Token.Length > 0 ) {
			int     Offset2;
			
			Offset2 = 0;
			// A leading '%' marks the size as proportional; the number after it is still stored in
			// the zone.
			if( Token[0] == '%' ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_PropotionalWidth;
				Offset2++;
			}
			NbArg = Token.Substring(Offset2);
			m_gi.m_Zone.width = pMenu.GetVariableFloat(NbArg);
			Token = CToo.GetString(Buf, ref Offset, true);
			if( Token.Length > 0 ) {
				Offset2 = 0;
				if( Token[0] == '%' ) {
					m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_PropotionalHeight;
					Offset2++;
				}
				NbArg2 = Token.Substring(Offset2);
				m_gi.m_Zone.height = pMenu.GetVariableFloat(NbArg2);
			} else {
				Debug.LogWarningFormat ("Warning: no height specified after 'Image {0}'{1}\n", s, GetCurrentParsedItemInfo ());
			}
			while (true) {
				Token = CToo.GetString (Buf, ref Offset, true);
				if (Token.Length == 0) {
					break;
				}
				if (Token.Equals ("Rounded", StringComparison.OrdinalIgnoreCase)) {
					if (m_gi.m_pSelectedShader != null) {
						Debug.LogWarningFormat ("Warning: 'Rounded' can't be specified after 's-' in 'Image {0}'{1}\n", s, GetCurrentParsedItemInfo ());
					}
					m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_ImageRounded;
				} else if (CToo.StartsWithCase (Token, "s-")) {
					m_gi.m_pSelectedShader = Token.Length > 2 ? CImage.Get (Token.Substring (2)) : CImage.Get (s);
					m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected;
				} else if (CToo.StartsWithCase (Token, "CacheSize")) {
					Token = CToo.GetString (Buf, ref Offset, true);
					m_gi.m_ImageCache = new CImageCache (CToo.ParseInt (Token, 0));
				} else {
					Debug.LogWarningFormat ("Warning: unknown parameter '{0}' specified after 'Image {1}'{2}\n", Token, s, GetCurrentParsedItemInfo ());
				}
			}
		} else {
			Debug.LogWarningFormat ("Warning: no width specified after 'Image {0}'{1}\n", s, GetCurrentParsedItemInfo ());
		}
		if (Expression) {
			if( m_gi.m_ObjectName != null ) {
				if( ( m_gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_ImageEx ) != 0 ) {
					Debug.LogWarningFormat ("Warning: 'Image' specified more than once{0}\n", GetCurrentParsedItemInfo ());
				} else {
					Debug.LogWarningFormat ("Warning: 'Object3d' can't be specified with ImageEx in the same item ({0})\n", GetCurrentParsedItemInfo ());
				}
			}
			m_gi.m_ObjectName = CInterpreter.EvalTree(s, null);
			m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_ImageEx;
		} else {
			m_gi.LoadImage (s);
		}
		char    NbArg1stChar = CToo.GetChar (NbArg, 0);
		char    NbArg2ndChar = CToo.GetChar (NbArg2, 0);
		// Size expressions are parsed into m_pParamSize and evaluated once here, replacing the
		// values read above.
		if( CToo.IsExpressionStart(NbArg1stChar) || CToo.IsExpressionStart(NbArg2ndChar)) {
			m_gi.m_pParamSize = new CParam[] {CParam.New(), CParam.New()};
			m_gi.m_pParamSize[0].Parse (NbArg, this, pMenu);
			m_gi.m_pParamSize[1].Parse (NbArg2, this, pMenu);
			m_gi.m_Zone.width = m_gi.m_pParamSize[0].GetFloat();
			m_gi.m_Zone.height = m_gi.m_pParamSize[1].GetFloat();
		}
		float   Height = m_gi.m_Zone.height;
		// Aspect ratio is width over height, so 200 by 100 gives 2; a zero height gives 1 so there
		// is no division by zero.
		m_gi.m_AspectRatio = Height != 0.0f ? m_gi.m_Zone.width / Height : 1.0f;
		
		return Offset;
	}

	/// <summary>
	/// Same layout as ParseImage for a named 3D object. The name is evaluated into m_ObjectName,
	/// width and height are read without '%' or options, expression sizes go to m_pParamSize, and
	/// the aspect ratio is recomputed.
	/// </summary>
	public int ParseObject3d(string Buf, int Offset, bool Justified, CMenu pMenu)
	{
		string	s, Token;

		s = CToo.GetString(Buf, ref Offset, true);
		if( s.Length == 0 ) {
			Debug.LogWarningFormat ("Warning: no name specified after 'Image'{0}\n", GetCurrentParsedItemInfo ());
			return Offset;
		}
		if( m_gi.m_ObjectName != null ) {
			if( ( m_gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_ImageEx ) != 0 ) {
				Debug.LogWarningFormat ("Warning: 'Object3d' can't be specified with ImageEx in the same item ({0})\n", GetCurrentParsedItemInfo ());
			} else {
				Debug.LogWarningFormat ("Warning: 'Object3d' specified more than once{0}\n", GetCurrentParsedItemInfo ());
			}
		}
		m_gi.m_ObjectName = CInterpreter.EvalTree(s, null);
		if( m_gi.m_Name.Length == 0 )
			m_gi.m_Name = s;
		if( Justified == false ) {
			m_gi.m_FontParam.m_JustifyH = CGui.EAlign.e_Left;
			m_gi.m_FontParam.m_JustifyV = CGui.EAlign.e_Left;
		}
		Token = CToo.GetString(Buf, ref Offset, true);
		string	NbArg = string.Empty, NbArg2 = string.Empty;
		if( Token.Length > 0 ) {
			m_gi.m_Zone.width = pMenu.GetVariableFloat(Token);
			NbArg = Token;
			Token = CToo.GetString(Buf, ref Offset, true);
			if( Token.Length > 0 ) {
				m_gi.m_Zone.height = pMenu.GetVariableFloat(Token);
				NbArg2 = Token;
			} else {
				Debug.LogWarningFormat ("Warning: no height specified after 'Image {0}'{1}\n", s, GetCurrentParsedItemInfo ());
			}
		} else {
			Debug.LogWarningFormat ("Warning: no width specified after 'Image {0}'{1}\n", s, GetCurrentParsedItemInfo ());
		}
		char    NbArg1stChar = CToo.GetChar (NbArg, 0);
		char    NbArg2ndChar = CToo.GetChar (NbArg2, 0);
		if( CToo.IsExpressionStart(NbArg1stChar) || CToo.IsExpressionStart(NbArg2ndChar)) {
			m_gi.m_pParamSize = new CParam[] {CParam.New(), CParam.New()};
			m_gi.m_pParamSize[0].Parse (NbArg, this, pMenu);
			m_gi.m_pParamSize[1].Parse (NbArg2, this, pMenu);
			m_gi.m_Zone.width = m_gi.m_pParamSize[0].GetFloat();
			m_gi.m_Zone.height = m_gi.m_pParamSize[1].GetFloat();
		}
		float   Height = m_gi.m_Zone.height;
		m_gi.m_AspectRatio = Height != 0.0f ? m_gi.m_Zone.width / Height : 1.0f;
		
		return Offset;
	}

	/// <summary>
	/// Recomputes es_Invisible and es_Selectable from the ShowIf and SelectableIf conditions and
	/// the Apply state, and returns true when the item is visible. A condition gives 1 when the
	/// variable lies in its inclusive [slot 0, slot 1] range, inverted by IfNot. The first
	/// condition of a kind sets the result; each later one is ORed when it carries IfOr and ANDed
	/// otherwise, left to right. -1 means no condition of that kind, leaving the flag unchanged.
	/// </summary>
	public bool UpdateVisibility()
	{
		int Visible = -1;
		int Selectable = -1;
		int i;
		// Index 0 is the item's own value Cfg, so conditions start at 1.
		for (i = 1; i < m_NbCfg; i++) {
			CCfg pCfg = GetCfg (i);
			if( pCfg.m_Mode == CCfg.EMode.e_Mode_ShowIf ) {
				pCfg.UpdateEntry ();
				int j;
				float VarValue = (float)pCfg.GetValue(-1);
				if( VarValue >= pCfg.GetValue(0) && VarValue <= pCfg.GetValue(1)) {
					j = 1;
				} else {
					j = 0;
				}
				if( (pCfg.m_Flag & CCfg.EFlag.e_Flag_IfNot) != 0 ) {
					j = j == 0 ? 1 : 0;
				}
				// Example: 'ShowIf /Video/Mode 1 2' then 'ShowIf /Sound/On 1 !Or' shows the item
				// when Mode is 1 or 2, or when On is 1.
				if( Visible == -1 ) {
					Visible = j;
				} else if( (pCfg.m_Flag & CCfg.EFlag.e_Flag_IfOr) != 0 ) {
					Visible |= j;
				} else {
					Visible &= j;
				}
			} else if( pCfg.m_Mode == CCfg.EMode.e_Mode_SelectableIf ) {
				pCfg.UpdateEntry ();
				int j;
				float VarValue = (float)pCfg.GetValue(-1);
				if( VarValue >= pCfg.GetValue(0) && VarValue <= pCfg.GetValue(1)) {
					j = 1;
				} else {
					j = 0;
				}
				if( (pCfg.m_Flag & CCfg.EFlag.e_Flag_IfNot) != 0 ) {
					j = j == 0 ? 1 : 0;
				}
				if( Selectable == -1 ) {
					Selectable = j;
				} else if( (pCfg.m_Flag & CCfg.EFlag.e_Flag_IfOr) != 0 ) {
					Selectable |= j;
				} else {
					Selectable &= j;
				}
			}
		}
		// Apply items are hidden while the manager's m_Apply item lacks es_Apply, and otherwise
		// shown unless a ShowIf hid them.
		if( (m_Flag & CMenuItem.EFlag.es_Apply) != 0 ) {
			if( ((CMenuManagerSys.m_Apply.m_Flag & CMenuItem.EFlag.es_Apply) == 0) ) {
				Visible = 0;
			} else if( Visible == -1 ) {
				Visible = 1;
			}
		}
		if (Visible != -1) {
			if (Visible == 0) {
				m_Flag |= CMenuItem.EFlag.es_Invisible;
			} else {
				// The mask lists every flag but es_Invisible, so it clears it. A visible item with
				// actions that is not unselectable becomes selectable again.
				m_Flag &= 
					CMenuItem.EFlag.es_Selectable | 
					CMenuItem.EFlag.es_Apply | 
					CMenuItem.EFlag.es_SelectLR | 
					CMenuItem.EFlag.es_OnEnter | 
					CMenuItem.EFlag.es_Unselectable | 
					CMenuItem.EFlag.es_Cfg | 
					CMenuItem.EFlag.es_Update | 
					CMenuItem.EFlag.es_Cycle | 
					CMenuItem.EFlag.es_Help | 
					CMenuItem.EFlag.es_Life | 
					CMenuItem.EFlag.es_HelpBox | 
					CMenuItem.EFlag.es_DefaultHelpMessage | 
					CMenuItem.EFlag.es_SelectedFrom | 
					CMenuItem.EFlag.es_Negative | 
					CMenuItem.EFlag.es_Positive | 
					CMenuItem.EFlag.es_Percentable | 
					CMenuItem.EFlag.es_AbsDelta | 
					CMenuItem.EFlag.es_CurrentMenuSet | 
					CMenuItem.EFlag.es_OnEnterReal | 
					CMenuItem.EFlag.es_OnExit | 
					CMenuItem.EFlag.es_OnExitReal | 
					CMenuItem.EFlag.es_NoSubmenuReset | 
					CMenuItem.EFlag.es_OnEnterAlways | 
					CMenuItem.EFlag.es_ActivatingAnother | 
					CMenuItem.EFlag.es_NoMod|
					CMenuItem.EFlag.es_NoFontCopyToSubGi|
					CMenuItem.EFlag.es_OnRender|
					CMenuItem.EFlag.es_ScrollDown|
					CMenuItem.EFlag.es_ScrollUp|
					CMenuItem.EFlag.es_Floor|
					CMenuItem.EFlag.es_AbsoluteValue;
				if( m_NbAction != 0 && (m_Flag & CMenuItem.EFlag.es_Unselectable) == 0 ) {
					m_Flag |= CMenuItem.EFlag.es_Selectable;
				}
			}
		}
		if (Selectable != -1) {
			if (Selectable == 0) {
				// The mask lists every flag but es_Selectable, so it clears it. A SelectableIf
				// that passes sets es_Selectable even on an item without actions.
				m_Flag &= 
					CMenuItem.EFlag.es_Apply | 
					CMenuItem.EFlag.es_SelectLR | 
					CMenuItem.EFlag.es_OnEnter | 
					CMenuItem.EFlag.es_Invisible | 
					CMenuItem.EFlag.es_Unselectable | 
					CMenuItem.EFlag.es_Cfg | 
					CMenuItem.EFlag.es_Update | 
					CMenuItem.EFlag.es_Cycle | 
					CMenuItem.EFlag.es_Help | 
					CMenuItem.EFlag.es_Life | 
					CMenuItem.EFlag.es_HelpBox | 
					CMenuItem.EFlag.es_DefaultHelpMessage | 
					CMenuItem.EFlag.es_SelectedFrom | 
					CMenuItem.EFlag.es_Negative | 
					CMenuItem.EFlag.es_Positive | 
					CMenuItem.EFlag.es_Percentable | 
					CMenuItem.EFlag.es_AbsDelta | 
					CMenuItem.EFlag.es_CurrentMenuSet | 
					CMenuItem.EFlag.es_OnEnterReal | 
					CMenuItem.EFlag.es_OnExit | 
					CMenuItem.EFlag.es_OnExitReal | 
					CMenuItem.EFlag.es_NoSubmenuReset | 
					CMenuItem.EFlag.es_OnEnterAlways | 
					CMenuItem.EFlag.es_ActivatingAnother | 
					CMenuItem.EFlag.es_NoMod|
					CMenuItem.EFlag.es_NoFontCopyToSubGi|
					CMenuItem.EFlag.es_OnRender|
					CMenuItem.EFlag.es_ScrollDown|
					CMenuItem.EFlag.es_ScrollUp|
					CMenuItem.EFlag.es_Floor|
					CMenuItem.EFlag.es_AbsoluteValue;
			} else {
				m_Flag |= CMenuItem.EFlag.es_Selectable;
			}
		}
		// An invisible item loses es_Selectable here last, overriding the SelectableIf result.
		if( (m_Flag & CMenuItem.EFlag.es_Invisible ) != 0 ) {
			m_Flag &= 
				CMenuItem.EFlag.es_Apply | 
				CMenuItem.EFlag.es_SelectLR | 
				CMenuItem.EFlag.es_OnEnter | 
				CMenuItem.EFlag.es_Invisible | 
				CMenuItem.EFlag.es_Unselectable | 
				CMenuItem.EFlag.es_Cfg | 
				CMenuItem.EFlag.es_Update | 
				CMenuItem.EFlag.es_Cycle | 
				CMenuItem.EFlag.es_Help | 
				CMenuItem.EFlag.es_Life | 
				CMenuItem.EFlag.es_HelpBox | 
				CMenuItem.EFlag.es_DefaultHelpMessage | 
				CMenuItem.EFlag.es_SelectedFrom | 
				CMenuItem.EFlag.es_Negative | 
				CMenuItem.EFlag.es_Positive | 
				CMenuItem.EFlag.es_Percentable | 
				CMenuItem.EFlag.es_AbsDelta | 
				CMenuItem.EFlag.es_CurrentMenuSet | 
				CMenuItem.EFlag.es_OnEnterReal | 
				CMenuItem.EFlag.es_OnExit | 
				CMenuItem.EFlag.es_OnExitReal | 
				CMenuItem.EFlag.es_NoSubmenuReset | 
				CMenuItem.EFlag.es_OnEnterAlways | 
				CMenuItem.EFlag.es_ActivatingAnother | 
				CMenuItem.EFlag.es_NoMod|
				CMenuItem.EFlag.es_NoFontCopyToSubGi|
				CMenuItem.EFlag.es_OnRender|
				CMenuItem.EFlag.es_ScrollDown|
				CMenuItem.EFlag.es_ScrollUp|
				CMenuItem.EFlag.es_Floor|
				CMenuItem.EFlag.es_AbsoluteValue;
		}
		return (m_Flag & CMenuItem.EFlag.es_Invisible ) == 0;
	}

	/// <summary>
	/// Prepares the submenu for rendering. It resolves the submenu from the name in slot 0 if not
	/// cached, which counts as new parameters, and copies argument slots 4 and up into the
	/// submenu's parameter set. It runs the submenu's OnEnter when it was not rendered last frame,
	/// its arguments changed, or it asks to be entered always; otherwise it only makes it current.
	/// Returns whether OnEnter ran, or true at once when no menu has that name.
	/// </summary>
	public bool SetSubMenuParam(bool NewParam = false, CMenu pMenu = null)
	{
		bool    OkRender = false;

		if( m_pSubMenu == null ) {
			m_pSubMenu = CMenuManagerSys.GetMenu( m_pCfg.GetString(0) );
			NewParam = true;
			if( m_pSubMenu == null ) {
				return NewParam;
			}
		}
		m_pSubMenu.SetParamSet();
		for(int i=0; i<m_pSubMenu.m_NbEnterParam; i++) {
			int     j;
			
			j = 4 + i;
			if (j < m_pCfg.m_NbParam) {
				NewParam |= m_pSubMenu.m_ParamSet.SetIfDifferent (i, m_pCfg.GetParam (j));
			} else if (m_pSubMenu.m_ParamSet.m_Param [i].GetValue (false) != 0) {
				m_pSubMenu.m_ParamSet.SetValue (i, 0);
				NewParam = true;
			}
		}
		if (m_pCfg.GetValue ((int)ECfg.e_Cfg_RenderSubMenu) == 0 || NewParam || ((m_pSubMenu.m_Flag & CMenu.EFlag.es_AlwaysOnEnter) != 0) ) {
			// OnEnter gets true only when the submenu was already rendered and its arguments are
			// unchanged; a false result is passed to the manager through m_ExitFromLastOnEnter.
			if (!m_pSubMenu.OnEnter (m_pCfg.GetValue ((int)ECfg.e_Cfg_RenderSubMenu) != 0 && !NewParam)) {
				CMenuManagerSys.m_ExitFromLastOnEnter = true;
			}
			OkRender = true;
		} else {
			CMenuManagerSys.SetCurrentMenu( m_pSubMenu );
		}
		return OkRender;
	}

	/// <summary>
	/// When the item copies an action's Cfg, that action's es_AbsDelta decides; otherwise the
	/// item's own flag does.
	/// </summary>
	public bool IsAbsDelta()
	{
		if (m_ActionToCopy >= 0) {
			return ((m_pAction[m_ActionToCopy].Flag & EFlag.es_AbsDelta) != 0);
		}
		return ((m_Flag & EFlag.es_AbsDelta) != 0);
	}
	
	/// <summary>
	/// Prepends a new empty action and counts it in m_NbAction and m_NbTotalAction, so the newest
	/// action is the list head.
	/// </summary>
	public SAction NewAction()
	{
		m_NbAction++;
		m_NbTotalAction++;
		SAction	pAction;
		
		pAction = new SAction();
		pAction.m_Next = m_pActionList;
		m_pActionList = pAction;
		return pAction;
	}
	
	/// <summary>
	/// Returns the action with declaration-order index Num by walking m_NbAction - 1 - Num links
	/// from the head. Example: actions A0, A1, A2 are stored A2→A1→A0, so Num 0 walks 2 links to
	/// A0. Num equal to m_NbAction gives a negative count and returns the head.
	/// </summary>
	public SAction GetActionFromList(int Num)
	{
		SAction	pAction;

		Num = m_NbAction - 1 - Num;
		pAction = m_pActionList;
		for(int i=0; i<Num; i++) {
			pAction = pAction.m_Next;
		}
		return pAction;
	}

	/// <summary>
	/// Parses the item's '{ … }' block after Offset and returns the offset after it. Each line is
	/// read on its own: the offset is reset to the next line at each step, so tokens a handler
	/// leaves unread are ignored. Handlers that span lines, such as OnAction and its variants,
	/// return into NextPos instead. Local state collects what is applied after the block:
	/// OnEnter/OnExit, the action to copy (NbCopy, -1 for none), the count of on-render actions,
	/// and whether the item renders or was justified.
	/// </summary>
	public int Init(string Buf, int Offset, CMenu pMenu)
	{
		bool        OnEnter, NoFont, ToRender, Justified, ToJustify;
		int			OnExit;
		int			NbCopy, AlwaysOnRender, NextPos;
		string		s;
		
		OnEnter = NoFont = ToRender = Justified = false;
		ToJustify = true;
		OnExit = 0;
		NbCopy = -1;
		AlwaysOnRender = 0;

		m_CurrentParsedMenu = pMenu;
		m_CurrentParsedItem = this;

		NextPos = CToo.GetOpeningBracket(Buf, CToo.GoToNextLine(Buf, Offset));
		if (NextPos < 0) {
			Debug.LogWarningFormat ("Warning: no opening bracket in item of menu '{0}'\n", pMenu.m_Name);
			return Offset;
		}
		NextPos = CToo.GoToNextLine(Buf, NextPos);
		for(;;) {
			char	Char;
			
			Offset = NextPos;
			NextPos = CToo.GoToNextLine(Buf, Offset);
			
			if( Offset < 0 ) {
				Debug.LogWarningFormat ("Warning: End of file before end in item '{0}/{1}'\n", pMenu.m_Name, m_gi.m_Name);
				return Offset;
			}
			Char = Buf [Offset];
			if( Char == '}' ) {
				Offset = NextPos;
				break;
			}
			// Each command goes to the game's ParseItemCommand hook before the built-in keywords;
			// the hook can consume it and change NbCopy, NextPos or ToJustify.
			s = pMenu.Preprocess( Buf, ref Offset, ref NextPos );
			if( s == null )
				continue;

			// User-defined
			if (CMenuManagerSys.m_pCurrent.ParseItemCommand (this, ref s, Buf, ref Offset, pMenu, ref NbCopy, ref NextPos, ref ToJustify)) {
				continue;
			}

			// System-defined
			if( s == "onaction" ) {
				NextPos = ParseOnAction( Buf, Offset, pMenu );
				continue;
			}
			if( s == "onactionif" || s == "onactionifnot" || s == "onrenderif" || s == "onrenderifnot") {
				// A button copying action 0 (NbCopy 0) with no action yet would copy this
				// conditional action, which takes index 0, so the copy target moves to the action
				// after it.
				if( NbCopy == 0 && m_NbAction == 0)
					NbCopy++;
				SAction       pAction;
				pAction = NewAction();
				pAction.Flag = (EFlag)0;
				pAction.pCfg = GetNewCfg ();
				pAction.Action = EAction.e_OnActionIf;
				if( s == "onactionifnot" || s == "onrenderifnot") {
					// For the 'not' variants, es_SelectLR is reused on the action as the negation
					// marker.
					pAction.Flag |= CMenuItem.EFlag.es_SelectLR;
				}
				if( s == "onrenderif" || s == "onrenderifnot") {
					m_Flag |= CMenuItem.EFlag.es_OnRender;
					pAction.Flag |= CMenuItem.EFlag.es_OnRender;
				}

				Offset = CToo.GoTo1stChar (Buf, Offset);
				char Point = CToo.GetChar (Buf, Offset);
				if (Point == '#') {
					// '#' form: the rest of the line after '#', minus a trailing '!OnEnter', is
					// one expression, marked e_Expression.
					s = Buf.Substring (Offset + 1, NextPos - 1 - (Offset + 1));
					if( s.EndsWith("!OnEnter", StringComparison.OrdinalIgnoreCase) ) {
						s = s.Substring( 0, s.Length - "!OnEnter".Length );
					}
					pAction.pCfg.ParseParam (s, this, pMenu, -2);
					pAction.pCfg.m_Flag |= CCfg.EFlag.e_Expression;
				} else {
					Offset = ParseCfg (pAction.pCfg, Buf, Offset, pMenu);
					pAction.Flag |= CMenuItem.EFlag.es_Cfg;

					Offset = CToo.GoTo1stChar (Buf, Offset);
					Point = CToo.GetChar (Buf, Offset);
					s = CToo.GetString (Buf, ref Offset, false);
					// Variable form: ParseCfg binds the variable, then one or two values follow. A
					// quoted empty value is accepted because Point catches the opening quote.
					if (s.Length > 0 || Point == '"') {
						pAction.pCfg.ParseParam (s, this, pMenu, -2);
						string FirstValue = s;
						s = CToo.GetString (Buf, ref Offset, true);
						if (s.Length > 0) {
							if (s.Equals ("!OnEnter", StringComparison.OrdinalIgnoreCase)) {
								pAction.Flag |= EFlag.es_OnEnter;
								m_Flag |= CMenuItem.EFlag.es_OnEnter;
							}
							else {
								pAction.pCfg.ParseParam (s, this, pMenu, -2);
							}
						}
						else if (!pAction.pCfg.IsString(0)) {
							// With a single non-string value, that value is parsed again, so the
							// Cfg holds two equal values, as when both are given.
							pAction.pCfg.ParseParam (FirstValue, this, pMenu, -2);
						}
					} else {
						Debug.LogWarningFormat ("Warning: no Value specified for 'OnActionIf' {0}\n", GetCurrentParsedItemInfo ());
					}

				}
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Equals("!OnEnter", StringComparison.OrdinalIgnoreCase) ) {
					pAction.Flag |= CMenuItem.EFlag.es_OnEnter;
					m_Flag |= CMenuItem.EFlag.es_OnEnter;
				}
				// The actions of the nested block follow this condition, and their count is
				// written into the condition's Cfg (index -2).
				int NbActionBefore = m_NbAction;
				SAction pFirstActionToRender = m_pActionList;
				NextPos = ParseOnAction( Buf, Offset, pMenu );
				pAction.pCfg.SetValue(m_NbAction - NbActionBefore, -2);
				// For OnRenderIf, every action the block added is walked from the list head back
				// to the old head and marked es_OnRender; AlwaysOnRender counts them plus the
				// condition itself.
				if( ( pAction.Flag & CMenuItem.EFlag.es_OnRender ) != 0 ) {
					pAction = m_pActionList;
					while (pAction != pFirstActionToRender) {
						pAction.Flag |= CMenuItem.EFlag.es_OnRender;
						pAction = pAction.m_Next;
					}
					AlwaysOnRender += m_NbAction - NbActionBefore  + 1;
				}
				continue;
			}
			if( s == "onrender" ) {
				ToRender = true;
				m_Flag |= CMenuItem.EFlag.es_OnRender;
				int NbActionBefore = m_NbAction;
				// Same marking as OnRenderIf, without a condition.
				SAction pFirstActionToRender = m_pActionList;
				NextPos = ParseOnAction( Buf, Offset, pMenu );
				for (SAction pAction = m_pActionList; pAction != pFirstActionToRender; pAction = pAction.m_Next) {
					pAction.Flag |= CMenuItem.EFlag.es_OnRender;
				}
				AlwaysOnRender += m_NbAction - NbActionBefore;
				continue;
			}
			if( s == "text" ) {
				Offset = ParseText(Buf, Offset, pMenu); 
				continue;
			}
			if( s == "helptext" ) {
				Offset = ParseText(Buf, Offset, pMenu, EParseText.e_ForHelp);
				continue;
			}
			if( s == "defaulthelpmessage" ) {
				m_Flag |= CMenuItem.EFlag.es_DefaultHelpMessage;
				pMenu.m_pDefaultHelpBox = this;
				continue;
			}
			if( s == "helpbox" ) {
				ToRender = true;
				m_Flag |= CMenuItem.EFlag.es_HelpBox;
				// A help box named 'Tooltip' at this point is also registered as the manager's
				// tooltip item.
				if( m_gi.m_Name.Equals("Tooltip", StringComparison.OrdinalIgnoreCase) ) {
					CMenuManagerSys.m_pTooltip = this;
				}
				continue;
			}
			if( s == "add" ) {
				Offset = pMenu.ParseDefAndAdd(Buf, Offset, true);
				continue;
			}
			if( s == "pos" ) {
				ToRender = true;
				// Passing Justified in and out lets ParsePos remember whether an alignment was
				// given; Font and Image check it.
				Justified = ParsePos(Buf, ref Offset, pMenu, Justified);
				continue;
			}
			if( s == "pad" ) {
				Offset = pMenu.ParsePad(Buf, Offset, m_gi.m_FontParam, m_gi.m_Name);
				continue;
			}
			if( s == "font" ) {
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Length > 0 ) {
					CVarFont    pFontVar;
					
					pFontVar = pMenu.GetVarFont (s);
					if( pFontVar != null ) { 
						CGui.EAlign  JustifyH, JustifyV;
						JustifyH = m_gi.m_FontParam.m_JustifyH;
						JustifyV = m_gi.m_FontParam.m_JustifyV;
						// CopyFrom replaces the whole font setup, so the alignment is saved first
						// and put back when Pos or an earlier Font already set it.
						m_gi.m_FontParam.CopyFrom( pFontVar );
						m_gi.m_pFont = pFontVar.m_pFont;
						if( Justified ) {
							m_gi.m_FontParam.m_JustifyH = JustifyH;
							m_gi.m_FontParam.m_JustifyV = JustifyV;
						}
						// Each CImage.Get here is matched by a Release of the background it
						// replaces.
						if( m_gi.m_pFontBg != null)
							m_gi.m_pFontBg.Release ();
						m_gi.m_pFontBg = pFontVar.m_BackgroundName.Length > 0 ? CImage.Get( pFontVar.m_BackgroundName ) : null;
						s = CToo.GetString(Buf, ref Offset, true);
						if( s.Length > 0 ) {
							if( s.Equals("NoChange", StringComparison.OrdinalIgnoreCase) ) {
								m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_FontNoChange;
							} else if( s.Equals("NoSizeChange", StringComparison.OrdinalIgnoreCase) ) {
								m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_FontNoSizeChange;
							} else if( s.Equals("OnlyBgChange", StringComparison.OrdinalIgnoreCase) ) {
								m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_FontOnlyBgChange;
							} else {
								Debug.LogWarningFormat ("Warning: unknown command '{0}' specified after 'font' {1}\n", s, GetCurrentParsedItemInfo ());
							}
						}
					} else {
						Debug.LogWarningFormat ("Warning: unknown font '{0}' specified {1}\n", s, GetCurrentParsedItemInfo ());
					}
				} else {
					Debug.LogWarningFormat ("Warning: no name specified after 'Font' {0}\n", GetCurrentParsedItemInfo ());
				}
				// After any Font line, even a failed one, later Font lines keep the current
				// alignment.
				Justified = true;
				continue;
			}
			if( s == "fontselected" ) {
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Length > 0 ) {
					CVarFont    pFontVar;
					
					pFontVar = pMenu.GetVarFont( s );
					if( pFontVar != null ) { 
						if( m_gi.m_pSelectedFont != null && m_gi.m_pSelectedFont.m_Background != null )
							m_gi.m_pSelectedFont.m_Background.Release ();
						m_gi.m_pSelectedFont = new CVarFont( pFontVar );
					} else {
						Debug.LogWarningFormat ("Warning: unknown font '{0}' specified {1}\n", s, GetCurrentParsedItemInfo ());
					}
				} else {
					Debug.LogWarningFormat ("Warning: no name specified after 'FontSelected' {0}\n", GetCurrentParsedItemInfo ());
				}
				continue;
			}
			if( s == "color" ) {
				s = CToo.GetString(Buf, ref Offset, true);
				CTooFont	pFontParam;
				pFontParam = m_gi.m_FontParam;
				// '#Selected' sends the colors to the FontSelected copy, which must already exist;
				// otherwise a warning is given and the normal font is changed.
				if( s.Equals("#selected", StringComparison.OrdinalIgnoreCase) ) {
					if( m_gi.m_pSelectedFont != null ) {
						pFontParam =  m_gi.m_pSelectedFont;
					} else {
						Debug.LogWarningFormat ("Warning: 'Color #Selected' must be specified after 'FontSelected'{0}\n", GetCurrentParsedItemInfo ());
					}
					s = CToo.GetString(Buf, ref Offset, true);
				}
				if( s.Length > 0 ) {
					bool    ImageFontOk;
					
					ImageFontOk = false;
					// The order is text, background, image, and '.' leaves a color unchanged.
					if (s != ".") {
						pFontParam.m_Color = CMenu.GetColorFromVariable(s);
					}
					s = CToo.GetString(Buf, ref Offset, true);
					if( s.Length > 0 ) {
						if (s != ".") {
							pFontParam.m_BackgroundColor = CMenu.GetColorFromVariable(s);
						}
						s = CToo.GetString(Buf, ref Offset, true);
						if( s.Length > 0 ) {
							if (s != ".") {
								pFontParam.m_ImageColor = CMenu.GetColorFromVariable(s);
							}
							ImageFontOk = true;
						}
					}
					if( !ImageFontOk ) {
						// Without a third color, the image color follows the text color.
						pFontParam.m_ImageColor = pFontParam.m_Color;
					}
				} else {
					Debug.LogWarningFormat ("Warning: no color specified after 'Color'{0}\n", GetCurrentParsedItemInfo ());
				}
				continue;
			}
			if( s == "shadertime" ) {
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Length > 0 ) {
					m_gi.m_ShaderTime = pMenu.GetVariableFloat(s);
				} else {
					Debug.LogWarningFormat ("Warning: no Time specified after 'ShaderTime' {0}\n", GetCurrentParsedItemInfo ());
				}
				continue;
			}
			if( s == "rotate" ) {
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Length > 0 ) {
					m_gi.m_Rotate = pMenu.GetVariableFloat( s );
				} else {
					Debug.LogWarningFormat ("Warning: no angle specified after 'Rotate' {0}\n", GetCurrentParsedItemInfo ());
				}
				continue;
			}
			if( s == "selected" ) {
				// Makes this item the menu's first focus, at index m_NbItem.
				pMenu.m_pItemLink[(int)EItemLink.e_IL_Focus] = this;
				pMenu.m_FocusItemNum = pMenu.m_NbItem;
				continue;
			}
			if( s == "selectedonenter" ) {
				pMenu.m_pSelectedOnEnter = this;
				continue;
			}
			if( s == "image" ) {
				Offset = ParseImage(Buf, Offset, Justified, pMenu);
				continue;
			}
			if (s == "imageex")
			{
				Offset = ParseImage(Buf, Offset, Justified, pMenu, false, true);
				continue;
			}
			if( s == "imagelang" ) {
				Offset = ParseImage(Buf, Offset, Justified, pMenu, true);
				continue;
			}
			if( s == "object3d" ) {
				Offset = ParseObject3d(Buf, Offset, Justified, pMenu);
				continue;
			}
			if( s == "timealpha" ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_TimeAlpha;
				m_gi.m_pAlphaCfg = GetNewCfg();
				Offset = m_gi.m_pAlphaCfg.ParseParam(Buf, Offset, this, pMenu, -2, false);
				Offset = m_gi.m_pAlphaCfg.ParseParam(Buf, Offset, this, pMenu, -2, false);
				continue;
			}
			if( s == "defaultback" ) {
				pMenu.m_pItemLink[(int)EItemLink.e_IL_DefaultBack] = this;
				s = CToo.GetString(Buf, ref Offset, true);
				pMenu.m_TimeBack = pMenu.GetVariableFloat( s );
				continue;
			}
			if( s == "nodefaultback" ) {
				if( pMenu.m_pItemLink[(int)EItemLink.e_IL_DefaultBack] == this )
					pMenu.m_pItemLink[(int)EItemLink.e_IL_DefaultBack] = null;
				continue;
			}
			if( s == "checkbutton" ) {
				// 0 is e_Decor, the type SetDefault gives every item.
				if( m_Type != 0 ) {
					Debug.LogWarningFormat ("Warning: type defined more than once {0}\n", GetCurrentParsedItemInfo ());
				}
				m_Type = CMenuItem.EType.e_CheckButton;
				// By default the button copies its Cfg from action 0 in declaration order.
				// '#ActionN' picks N instead, and a 'Section Name' pair binds m_pCfg directly with
				// no copy (-1).
				NbCopy = 0;
				// Default state graphics are 'On' and 'Off'; NoneToMgi keeps m_gi as the fallback.
				Offset = ParseGiState(Buf, Offset, "On", "Off", pMenu, true);
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Length > 0 && s[0] != '!' ) {
					if( CToo.StartsWithCase(s, "#Action") ) {
						// Reads the digits after the seven characters of '#Action', so '#Action2'
						// gives 2.
						NbCopy = int.Parse( s.Substring( 7 ) );
					} else {
						CTooIni.CEntry	pEntry;

						NbCopy = -1;
						string SectionName = CMenuManagerSys.GetIniText (s);
						s = CToo.GetString (Buf, ref Offset, true);
						if (s.Length == 0) {
							Debug.LogWarningFormat ("Warning: no Name specified for section '{0}' after 'CheckButton' {1}\n", 
								SectionName, GetCurrentParsedItemInfo ());
						} else {
							string EntryName = CMenuManagerSys.GetIniText (s);
							pEntry = CGameSys.GetEntry (SectionName, EntryName);
							m_pCfg.m_pEntry = pEntry;
						}
					}
					s = CToo.GetString(Buf, ref Offset, true);
				}
				if( s.Length > 0 && s[0] == '!' ) {
					if( s.Equals("!NoFontCopy", StringComparison.OrdinalIgnoreCase) ) {
						m_Flag |= CMenuItem.EFlag.es_NoFontCopyToSubGi;
					}
				}
				continue;
			}
			if( s == "slidebutton" || s == "cyclebutton" || s == "pressbutton" ) {
				if( m_Type != 0 ) {
					Debug.LogWarningFormat ("Warning: type defined more than once {0}\n", GetCurrentParsedItemInfo ());
				}
				if( s == "cyclebutton" ) {
					m_Flag |= CMenuItem.EFlag.es_Cycle;
				}
				// CycleButton is a SlideButton with es_Cycle; PressButton has its own type but
				// shares Render's slider path.
				m_Type = s == "pressbutton" ? CMenuItem.EType.e_PressButton : CMenuItem.EType.e_SlideButton;
				NbCopy = 0;
				int SaveOffset = Offset;
				s = CToo.GetString(Buf, ref Offset, true);
				if (s.Length > 0) {
					// The game's GetRenderFormat hook decides whether the token is a render
					// format. If not, the line is reread from SaveOffset as state graphic names,
					// with defaults 'SlideBar' and 'SlideButton'.
					if (!CMenuManagerSys.m_pCurrent.GetRenderFormat (ref m_RenderFormat, s)) {
						Offset = ParseGiState (Buf, SaveOffset, "SlideBar", "SlideButton", pMenu);
					}
					// Unless the format token was '#ImageGiSize', Render draws the chosen image
					// item with this item's zone and font.
					if (m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_ImageGI && !s.Equals ("#ImageGiSize", StringComparison.OrdinalIgnoreCase)) {
						m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_ImageGiKeepSize;
					}
					// Entry format: the next token is the ini variable whose name, with digits
					// added, selects the entry to display.
					if (m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_Entry && m_gi.m_pTextArg == null) {
						s = CToo.GetString (Buf, ref Offset, true);
						// Example: SlideButton IntGraph_Menu_Value #EntryToString
						m_gi.m_pTextArg = CParam.New ();
						m_gi.m_pTextArg.Parse (s, this, pMenu);
					} else if (m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_Text && m_gi.m_pTextArg == null) {
						// Text format: the following tokens are text arguments (e_ForButton), up
						// to a '!' or '#' token.
						Offset = ParseText (Buf, Offset, pMenu, CMenuItem.EParseText.e_ForButton);
					}
					for(; ; ) {
						s = CToo.GetString(Buf, ref Offset, true);
						if (s.Length == 0) {
							break;
						}
						if( CToo.StartsWithCase(s, "#Action") ) {
							// '#ActionN' selects the copied action; '!AbsoluteValue' makes Render
							// use the rounded value as the choice number.
							NbCopy = int.Parse( s.Substring( 7 ) );
						}
						else if( CToo.StartsWithCase(s, "!AbsoluteValue") ) {
							m_Flag |= CMenuItem.EFlag.es_AbsoluteValue;
						}
					}
				}
				continue;
			}
			if( s == "vertical" ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_Vertical;
				continue;
			}
			if( s == "arrow" ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected | CGraphicItem.ERenderFlag.e_Rf_ArrowLeft | CGraphicItem.ERenderFlag.e_Rf_ArrowRight;
				continue;
			}
			if( s == "arrowleft" || s == "arrowup" ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected | CGraphicItem.ERenderFlag.e_Rf_ArrowLeft;
				continue;
			}
			if( s == "arrowright" || s == "arrowdown" ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected | CGraphicItem.ERenderFlag.e_Rf_ArrowRight;
				continue;
			}
			if( s == "invisible" ) {
				m_Flag |= CMenuItem.EFlag.es_Invisible;
				continue;
			}
			if( s.Equals("submenuif", StringComparison.OrdinalIgnoreCase) ) {
				// Reads a ShowIf condition, then the submenu, from the same line.
				Offset = ParseShowIf(Buf, Offset, s, pMenu);
				Offset = ParseSubMenu(Buf, Offset, s, pMenu);
				continue;
			}
			if( s == "submenu" ) {
				Offset = ParseSubMenu(Buf, Offset, s, pMenu);
				continue;
			}
			if( s == "showif" || s == "showifnot" ) {
				ToRender = true;
				Offset = ParseShowIf(Buf, Offset, s, pMenu, s == "showifnot");
				continue;
			}
			if( s == "selectableif" || s == "selectableifnot" ) {
				ToRender = true;
				Offset = ParseSelectableIf(Buf, Offset, s, pMenu, s == "selectableifnot");
				// Marks the graphic as possibly selectable, which keeps Init from forcing
				// e_Rf_ShowIfUnselectable onto items with help.
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_CouldBeSelectable;
				continue;
			}
			if( s == "help" ) {
				m_Flag |= CMenuItem.EFlag.es_Help;
				continue;
			}
			if( s == "maxtextpixelperline" ) {
				s = CToo.GetString(Buf, ref Offset, true);
				// An optional second value multiplies the first: 'MaxTextPixelPerLine 100 2' gives
				// 200, later reduced by the horizontal padding.
				m_gi.m_MaxTextPixelPerLine = pMenu.GetVariableFloat(s);
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Length > 0 ) {
					m_gi.m_MaxTextPixelPerLine *= pMenu.GetVariableFloat(s);
				}
				continue;
			}
			if( s == "shrinktomaxpixel" ) {
				s = CToo.GetString(Buf, ref Offset, true);
				m_gi.m_ShrinkToSize = pMenu.GetVariableFloat(s);
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Length > 0 ) {
					m_gi.m_ShrinkToSize *= pMenu.GetVariableFloat(s);
				}
				NoFont = true; // If auto shrink is specified in the Font then NoShrink allow to cancel Autoshrink
				continue;
			}
			if( s == "noshrink" ) {
				NoFont = true;
				continue;
			}
			if( s == "noimageselected" ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoImageSelected;
				continue;
			}
			if( s == "nosymbolselected" ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected;
				continue;
			}
			if( s == "symbolselected" ) {
				m_gi.m_Flag &= ~CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected;
				m_gi.m_FontParam.m_NoSymbolSelected = false; // This allow to define it after font
				continue;
			}
			if( s == "unselectable" ) {
				m_Flag |= CMenuItem.EFlag.es_Unselectable;
				continue;
			}
			if( s == "life" ) {
				m_Flag |= CMenuItem.EFlag.es_Life;
				s = CToo.GetString(Buf, ref Offset, true);
				// Seconds become whole milliseconds; Render hides the item once CToo.m_Time passes
				// the menu's enter time plus this.
				m_SubNum = Mathf.FloorToInt(pMenu.GetVariableFloat(s) * 1000.0f);
				if( s == null ) {
					Debug.LogWarningFormat ("Warning: missing time after 'life' {0}\n", GetCurrentParsedItemInfo ());
				}
				continue;
			}
			if( s == "onenter" ) {
				OnEnter = true;
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Equals("!Real", StringComparison.OrdinalIgnoreCase) ) {
					m_Flag |= CMenuItem.EFlag.es_OnEnterReal;
				} else if( s.Equals("!Always", StringComparison.OrdinalIgnoreCase) ) {
					m_Flag |= CMenuItem.EFlag.es_OnEnterAlways;
					// '!Always' also flags the menu, which makes SetSubMenuParam run its OnEnter
					// every time.
					pMenu.m_Flag |= CMenu.EFlag.es_AlwaysOnEnter;
				} else if( s.Length > 0 ) {
					Debug.LogWarningFormat ("Warning: unknown param '{0}' specified after 'OnEnter' {1}\n", s, GetCurrentParsedItemInfo ());
				}
				continue;
			}
			if( s == "onexit" ) {
				// OnExit is 1 for plain and -1 for '!Real'; it is applied after the block.
				OnExit = 1;
				s = CToo.GetString(Buf, ref Offset, true);
				if( s.Equals("!Real", StringComparison.OrdinalIgnoreCase) ) {
					OnExit = -1;
				} else if( s.Length > 0 ) {
					Debug.LogWarningFormat ("Warning: unknown param '{0}' specified after 'OnExit' {1}\n", s, GetCurrentParsedItemInfo ());
				}
				continue;
			}
			if( s == "nosubmenureset" ) {
				m_Flag |= CMenuItem.EFlag.es_NoSubmenuReset;
				continue;
			}
			if( s == "scrolldown" ) {
				m_Flag |= CMenuItem.EFlag.es_ScrollDown;
				continue;
			}
			if( s == "scrollup" ) {
				m_Flag |= CMenuItem.EFlag.es_ScrollUp;
				continue;
			}
			if( s == "break") {
				Debug.LogWarningFormat ("Break from '{0}' {1} [For Debugging]\n", s, GetCurrentParsedItemInfo ());
				continue;
			}
			if( s == "bg" ) {
				m_gi.m_pBackground = ParseBackground (Buf, ref Offset, pMenu);
				continue;
			}
			if( s == "bgs" ) {
				m_gi.m_pSelectedBackground = ParseBackground (Buf, ref Offset, pMenu);
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected;
				continue;
			}
			if( s == "norenderposupdate" ) {
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoRenderPosUpdate;
				continue;
			}
			if (s == "activatedbypreviousitem") {
				// Needs a previous item and no actions on this item or on the referenced one,
				// which is named or else m_Next. The referenced item gets an e_SelectingAnother
				// action whose first parameter is this item, plus es_ActivatingAnother, which
				// Render uses to pass pointer focus here.
				if( pMenu.m_NbItem > 0 ) {
					if( m_NbAction == 0 ) {
						string ItemName = CToo.GetString(Buf, ref Offset, true);
						CMenuItem pItem;
						if( ItemName.Length == 0 ) {
							pItem = m_Next;
						} else {
							pItem = pMenu.GetItem(ItemName);
						}
						if( pItem == null ) {
							Debug.LogWarningFormat ("Warning: couldn't find item '{0}' specified after '{1}' in item without any action {2}\n",
								ItemName, s, GetCurrentParsedItemInfo ());
						} else if( pItem.m_NbAction == 0 ) {
							SAction	pAction;
						
							pAction = pItem.NewAction();
							pAction.Action = EAction.e_SelectingAnother;
							pAction.Flag = (EFlag)0;
							pAction.pCfg = GetNewCfg (1);
							CParam	pParam;
							pParam = pAction.pCfg.GetParam(0);
							pParam.m_Tree = new CInterpreter.CTreeLeafObj (this);
							pItem.m_Flag |= EFlag.es_ActivatingAnother;
						} else if( pItem.m_NbAction == 1 && pItem.m_pActionList.Action == CMenuItem.EAction.e_SelectingAnother) {
							Debug.LogWarningFormat ("Warning: the previous item has already been referenced by a '{0}' from another item{1}\n", 
								s, GetCurrentParsedItemInfo ());
						} else {
							Debug.LogWarningFormat ("Warning: '{0}' should be specified for a previous item without any action{1}\n", 
								s, GetCurrentParsedItemInfo ());
						}
					} else {
						Debug.LogWarningFormat ("Warning: '{0}' should be specified before any OnAction {1} already has some Actions\n", 
							s, GetCurrentParsedItemInfo ());
					}
				} else {
					Debug.LogWarningFormat ("Warning: '{0}' specified but there's no previous item {1}\n", 
						s, GetCurrentParsedItemInfo ());
				}
				continue;
			}
			if( s == "selectedfrompreviousitem") {
				if( pMenu.m_NbItem > 0 ) {
					if( m_NbAction == 0 ) {
						string ItemName = CToo.GetString(Buf, ref Offset, true);
						CMenuItem pItem;
						if( ItemName.Length == 0 ) {
							pItem = m_Next;
						} else {
							pItem = pMenu.GetItem(ItemName);
						}
						if( pItem == null ) {
							Debug.LogWarningFormat ("Warning: couldn't find item '{0}' specified after '{1}' in item without any action {2}\n",
								ItemName, s, GetCurrentParsedItemInfo ());
						} else {
							SAction	pAction;
						
							// This item gets an e_SelectedFrom action whose first parameter is the
							// referenced item. It becomes unselectable, and Render draws it as
							// selected while that item has focus.
							pAction = NewAction();
							pAction.Action = EAction.e_SelectedFrom;
							pAction.Flag = (EFlag)0;
							pAction.pCfg = GetNewCfg (1);
							CParam	pParam;
							pParam = pAction.pCfg.GetParam(0);
							pParam.m_Tree = new CInterpreter.CTreeLeafObj (pItem);
							m_Flag |= CMenuItem.EFlag.es_Unselectable | CMenuItem.EFlag.es_SelectedFrom;
							m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected;
						}
					} else {
						Debug.LogWarningFormat ("Warning: '{0}' should be specified before any OnAction {1} already has some Actions\n", 
							s, GetCurrentParsedItemInfo ());
					}
				} else {
					Debug.LogWarningFormat ("Warning: '{0}' specified but there's no previous item {1}\n", 
						s, GetCurrentParsedItemInfo ());
				}
				continue;
			}
			if( s == "connectto3dobject" ) {
				// The rest of the line is evaluated to the scene object name used by
				// GetConnected3dObject.
				m_ConnectTo3dObject = CInterpreter.EvalTree( CToo.GetLine(Buf, ref Offset, true, '\uFFFF'), null );
				continue;
			}
			Debug.LogWarningFormat ("Warning: '{0}' is not a recognized keyword {1}\n", s, GetCurrentParsedItemInfo ());
		}
		m_ActionToCopy = -1;
		if( OnEnter ) {
			m_Flag |= CMenuItem.EFlag.es_OnEnter;
			// OnEnter and OnExit apply to every action of the item, whichever line they appeared
			// on.
			for( SAction pAction = m_pActionList; pAction != null; pAction = pAction.m_Next) {
				pAction.Flag |= CMenuItem.EFlag.es_OnEnter;
			}
			if( m_gi.m_Name.Length == 0 )
				m_gi.m_Name = "OnEnter";
		}
		if( OnExit != 0 ) {
			m_Flag |= CMenuItem.EFlag.es_OnExit;
			if( OnExit == -1 )
				m_Flag |= CMenuItem.EFlag.es_OnExitReal;
			for( SAction pAction = m_pActionList; pAction != null; pAction = pAction.m_Next) {
				pAction.Flag |= CMenuItem.EFlag.es_OnExit;
			}
			if( m_gi.m_Name.Length == 0 )
				m_gi.m_Name = "OnExit";
		}
		if( m_Type == CMenuItem.EType.e_SlideButton ) {
			m_Flag |= CMenuItem.EFlag.es_SelectLR;
		}
		// Picks the action whose Cfg the button shows and edits: the first action with es_Cfg from
		// NbCopy on. If there is none, NbCopy falls back to the requested action, which then only
		// warns.
		if( NbCopy != -1 ) {
			if( NbCopy < m_NbAction ) {
				CMenuItem.SAction pCopyAction;
				int     Copy;
				
				Copy = NbCopy;
				pCopyAction = GetActionFromList(NbCopy);
				// The loop can reach NbCopy == m_NbAction, which the fallback below handles.
				while( (pCopyAction.Flag & CMenuItem.EFlag.es_Cfg) == 0 && NbCopy < m_NbAction ) {
					NbCopy++;
					pCopyAction = GetActionFromList(NbCopy);
				}
				if( NbCopy == m_NbAction ) {
					NbCopy = Copy;
					pCopyAction = GetActionFromList(NbCopy);
				}
				if( (pCopyAction.Flag & CMenuItem.EFlag.es_Cfg) != 0 ) {
					CCfg    pSourceCfg;
					
					pSourceCfg = pCopyAction.pCfg;
					if( (pCopyAction.Flag & (CMenuItem.EFlag.es_Negative | CMenuItem.EFlag.es_Positive)) != 0) {
						// Negative and Positive sliders drop es_SelectLR; the mask lists every
						// flag but that one.
						m_Flag &= 
							CMenuItem.EFlag.es_Selectable | 
							CMenuItem.EFlag.es_Apply | 
							CMenuItem.EFlag.es_OnEnter | 
							CMenuItem.EFlag.es_Invisible | 
							CMenuItem.EFlag.es_Unselectable | 
							CMenuItem.EFlag.es_Cfg | 
							CMenuItem.EFlag.es_Update | 
							CMenuItem.EFlag.es_Cycle | 
							CMenuItem.EFlag.es_Help | 
							CMenuItem.EFlag.es_Life | 
							CMenuItem.EFlag.es_HelpBox | 
							CMenuItem.EFlag.es_DefaultHelpMessage | 
							CMenuItem.EFlag.es_SelectedFrom | 
							CMenuItem.EFlag.es_Negative | 
							CMenuItem.EFlag.es_Positive | 
							CMenuItem.EFlag.es_Percentable | 
							CMenuItem.EFlag.es_AbsDelta | 
							CMenuItem.EFlag.es_CurrentMenuSet | 
							CMenuItem.EFlag.es_OnEnterReal | 
							CMenuItem.EFlag.es_OnExit | 
							CMenuItem.EFlag.es_OnExitReal | 
							CMenuItem.EFlag.es_NoSubmenuReset | 
							CMenuItem.EFlag.es_OnEnterAlways | 
							CMenuItem.EFlag.es_ActivatingAnother | 
							CMenuItem.EFlag.es_NoMod|
							CMenuItem.EFlag.es_NoFontCopyToSubGi|
							CMenuItem.EFlag.es_OnRender | 
							CMenuItem.EFlag.es_ScrollDown|
							CMenuItem.EFlag.es_ScrollUp|
							CMenuItem.EFlag.es_Floor|
							CMenuItem.EFlag.es_AbsoluteValue;
					}
					// m_pCfg takes over the action's variable binding, so reading m_pCfg's current
					// value reads the same ini entry.
					m_pCfg.m_Mode = pSourceCfg.m_Mode;
					m_pCfg.m_Flag = pSourceCfg.m_Flag;
					m_pCfg.m_pEntry = pSourceCfg.m_pEntry;
					m_pCfg.m_pSection = pSourceCfg.m_pSection;
					m_pCfg.m_pName = pSourceCfg.m_pName;
					
					if (pCopyAction.Action == CMenuItem.EAction.e_NumberCfg) {
						// Min and max of the listed numbers
						int     NbNumber = pCopyAction.pCfg.m_NbParam;
						// Example: NumberCfg 5 1 9 gives slot 0 = 1 and slot 1 = 9.
						float   Value = pCopyAction.pCfg.GetFloat (0);
						m_pCfg.SetValue (Value, 0);
						m_pCfg.SetValue (Value, 1);
						for (int i = 1; i < NbNumber; i++) {
							Value = (float)pCopyAction.pCfg.GetValue (i);
							if (Value < m_pCfg.GetValue (0)) {
								m_pCfg.SetValue (Value, 0);
							} else if (Value > m_pCfg.GetValue (1)) {
								m_pCfg.SetValue (Value, 1);
							}
						}
					} else {
						for(int i = 0; i < Mathf.Min (3, pSourceCfg.m_NbParam); i++) {
							CParam  pParamFrom;
							CParam  pParamTo;
							
							pParamFrom = pSourceCfg.GetParam(i);
							pParamTo = m_pCfg.GetParam(i);
							// Other commands share their first three parameter trees or fewer
							// (min, max and step for SlideCfg) as the same objects, not copies.
							pParamTo.m_Tree = pParamFrom.m_Tree;
						}
					}
					m_ActionToCopy = NbCopy;
				} else {
					Debug.LogWarningFormat ("Warning: can't copy Action {0:D} coz it doesn't reference a [Section/Name]; {1}\n", NbCopy + 1, GetCurrentParsedItemInfo ());
				}
			} else {
				Debug.LogWarningFormat ("Warning: can't copy Action {0:D}; only {1:D} Action(s) {2}\n", NbCopy + 1, m_NbAction, GetCurrentParsedItemInfo ());
			}
		}
		// The font's line height is a factor of its height: 1.2 with height 20 becomes 24. This
		// runs once per Init.
		m_gi.m_FontParam.m_LineHeight *= m_gi.m_FontParam.m_Height;
		// An item whose every action runs on render cannot be selected.
		if( AlwaysOnRender != 0 && AlwaysOnRender == m_NbAction) {
			m_Flag |= CMenuItem.EFlag.es_Unselectable;
		}
		if( m_gi.m_FontParam.m_NoSymbolSelected ) {
			m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected;
		}
		if( !ToRender && m_Type == CMenuItem.EType.e_Decor )
		{
			// A Decor item with no Pos, ShowIf, SelectableIf, HelpBox or OnRender is hidden when
			// it has no action, or has neither text nor image.
			if( m_NbAction == 0 || ( m_gi.m_pText == null && m_gi.m_pShader == null ) ) {
				m_Flag |= CMenuItem.EFlag.es_Invisible;
			}
		}

		// NoShrink and ShrinkToMaxPixel turn off the font's auto-shrink and take the horizontal
		// padding off a given shrink width, not below 0. Otherwise an image item with auto-shrink
		// uses its zone's right edge minus the padding.
		if (NoFont) {
			m_gi.m_FontParam.m_AutoShrink = false;
			if( m_gi.m_ShrinkToSize != 0 )
				m_gi.m_ShrinkToSize = Mathf.Max (0, m_gi.m_ShrinkToSize - (m_gi.m_FontParam.m_Padding.xl + m_gi.m_FontParam.m_Padding.xr));
		} else if( m_gi.m_pShader != null && m_gi.m_FontParam.m_AutoShrink ) {
			m_gi.m_ShrinkToSize = m_gi.m_Zone.xMax - (m_gi.m_FontParam.m_Padding.xl + m_gi.m_FontParam.m_Padding.xr);
		}
		// Items never aligned by Pos or Font take both alignments from the menu's 'Default' font
		// when the manager asks for it.
		if( Justified == false && CMenuManagerSys.m_DefaultFontJustifies ) {
			CVarFont    pFontVar;
			
			pFontVar = pMenu.GetVarFont ("Default");
			if( pFontVar != null ) { 
				m_gi.m_FontParam.m_JustifyH = pFontVar.m_JustifyH;
				m_gi.m_FontParam.m_JustifyV = pFontVar.m_JustifyV;
			}
		}
		// Items with help and no SelectableIf show their help even when unselectable.
		if( m_gi.HasHelp() && ( m_gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_CouldBeSelectable ) == 0 ) {
			m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_ShowIfUnselectable;
		}
		if (m_gi.m_MaxTextPixelPerLine != 0) {
			m_gi.m_MaxTextPixelPerLine = Mathf.Max (0, m_gi.m_MaxTextPixelPerLine - (m_gi.m_FontParam.m_Padding.xl + m_gi.m_FontParam.m_Padding.xr));
		}
		// LastInit finishes layout and selection flags; the game's hook may have turned ToJustify
		// off.
		LastInit (ToJustify);

		return Offset;
	}

	/// <summary>
	/// Releases the images this item took: image, selected image, font background and those held by
	/// SetImage actions. It then drops the background, the 3D link and the action count.
	/// </summary>
	public void Uninit()
	{
		if (m_gi.m_pShader != null) {
			m_gi.m_pShader.Release ();
			m_gi.m_pShader = null;
		}
		if (m_gi.m_pSelectedShader != null) {
			m_gi.m_pSelectedShader.Release ();
			m_gi.m_pSelectedShader = null;
		}
		if (m_gi.m_pFontBg != null) {
			m_gi.m_pFontBg.Release ();
			m_gi.m_pFontBg = null;
		}
		// Walks m_pAction, which is indexed like m_ActionToCopy.
		for (int l = 0; l < m_NbAction; l++) {
			SAction pAction = m_pAction [l];
			if (pAction.Action == EAction.e_SetImage) {
				CParam pParam = pAction.pCfg.GetParam (0);
				CInterpreter.CTreeLeafObj pTreeLeaf = pParam.m_Tree as CInterpreter.CTreeLeafObj;
				if (pTreeLeaf != null) {
					CImage pImage = pTreeLeaf.m_Object as CImage;
					pImage.Release ();
				}
			}
		}
		m_gi.m_pBackground = null;
		m_gi.m_pSelectedBackground = null;
		m_ConnectTo3dObject = null;
		m_NbAction = 0;
	}

	/// <summary>
	/// Resets the item to an untyped Decor with no text, images, actions or flags, and creates a
	/// fresh three-slot Cfg as m_pCfg.
	/// </summary>
	public void SetDefault()
	{
		m_Type = m_ExtendedType = CMenuItem.EType.e_Decor;
		m_gi.m_pText = m_gi.m_pHelpText = null;
		m_gi.m_Pos = m_gi.m_Zone.position = m_gi.m_Justify = new Vector2();
		m_gi.m_Zone.width = m_gi.m_Zone.height = 0;
		m_gi.m_pTextArg = m_gi.m_pHelpTextArg = null;
		m_gi.m_InternalText = m_gi.m_InternalHelpText = null;
		m_gi.m_ShaderTime = m_gi.m_Rotate = m_gi.m_ShrinkToSize = m_gi.m_MaxTextPixelPerLine = 0;
		m_pSubMenu = null;
		m_pAction = null;
		m_NbAction = 0;
		m_Flag = 0;
		m_SubNum = 0;
		m_RenderFormat = CMenuItem.ERenderFormat.e_Rf_Default;
		m_gi.m_pBackground = null;
		m_gi.m_pSelectedBackground = null;
		m_gi.m_Flag = (CGraphicItem.ERenderFlag)0;
		m_gi.m_ObjectName = null;
		m_NbCfg = 0;
		m_pCfg = null;
		NewCfg(3);
	}

	/// <summary>
	/// Finishes an item after parsing. It picks TextFPT for slide buttons whose text contains
	/// '{0}', pushes the font parameters into m_gi.m_pFont and justifies with that font made
	/// current for a moment. It then settles es_Selectable, es_Unselectable and es_Percentable.
	/// </summary>
	public void LastInit(bool ToJustify)
	{
		if( m_Type == CMenuItem.EType.e_SlideButton ) {
			if (m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_Text && m_gi.m_pText != null &&
				m_gi.m_pText.m_Text[0].IndexOf ("{0}") != -1) {
				m_RenderFormat = CMenuItem.ERenderFormat.e_Rf_TextFPT;
			}
		}
		m_gi.m_FontParam.m_Type = CTooFont.EType.e_Type_Extended;
		CTooFontEx	pCurrentFont;
		
		// CGui's current font is saved and restored around Justify, which measures with whatever
		// font is set.
		pCurrentFont = CGui.m_Font;
		m_gi.m_pFont.CopyFrom( m_gi.m_FontParam );
		CGui.SetFont( m_gi.m_pFont );
		// Text arguments without text or ini text get '{0}' plus e_Rf_IniNumber, so Render shows
		// the first argument's value. The Entry format and Text-format slide buttons build their
		// own text instead.
		if( m_gi.m_pTextArg != null && m_gi.m_pText == null && m_gi.m_InternalText == null &&
		    m_RenderFormat != CMenuItem.ERenderFormat.e_Rf_Entry )
		{
			if( m_Type != CMenuItem.EType.e_SlideButton || m_RenderFormat != CMenuItem.ERenderFormat.e_Rf_Text ) {
				m_gi.m_InternalText = "{0}";
				m_gi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_IniNumber;
			}
		}
		if( ToJustify )
			m_gi.Justify( null, true );
		// restore pCurrentFont
		CGui.SetFont( pCurrentFont );
		// The mask lists every flag but es_Selectable, so invisible or unselectable items lose it,
		// and items with actions gain it.
		if( ( m_Flag & ( CMenuItem.EFlag.es_Invisible | CMenuItem.EFlag.es_Unselectable ) ) != 0 ) {
			m_Flag &= CMenuItem.EFlag.es_Apply | CMenuItem.EFlag.es_SelectLR | CMenuItem.EFlag.es_OnEnter | CMenuItem.EFlag.es_Invisible | CMenuItem.EFlag.es_Unselectable |
				CMenuItem.EFlag.es_Cfg | CMenuItem.EFlag.es_Update | CMenuItem.EFlag.es_Cycle | CMenuItem.EFlag.es_Help | CMenuItem.EFlag.es_Life |
				CMenuItem.EFlag.es_HelpBox | CMenuItem.EFlag.es_DefaultHelpMessage | CMenuItem.EFlag.es_SelectedFrom | CMenuItem.EFlag.es_Negative | CMenuItem.EFlag.es_Positive |
				CMenuItem.EFlag.es_Percentable | CMenuItem.EFlag.es_AbsDelta | 
				CMenuItem.EFlag.es_CurrentMenuSet | CMenuItem.EFlag.es_OnEnterReal | CMenuItem.EFlag.es_OnExit | CMenuItem.EFlag.es_OnExitReal |
				CMenuItem.EFlag.es_NoSubmenuReset | CMenuItem.EFlag.es_OnEnterAlways | CMenuItem.EFlag.es_ActivatingAnother | CMenuItem.EFlag.es_NoMod|
				CMenuItem.EFlag.es_NoFontCopyToSubGi|CMenuItem.EFlag.es_OnRender|CMenuItem.EFlag.es_ScrollDown|CMenuItem.EFlag.es_ScrollUp|CMenuItem.EFlag.es_Floor|
				CMenuItem.EFlag.es_AbsoluteValue;
		} else if( m_NbAction != 0 && ( m_Flag & CMenuItem.EFlag.es_Unselectable ) == 0 ) {
			m_Flag |= CMenuItem.EFlag.es_Selectable;
		}
		// Anything not selectable is marked es_Unselectable, so exactly one of the two bits is set
		// after this.
		if ((m_Flag & EFlag.es_Selectable) == 0) {
			m_Flag |= CMenuItem.EFlag.es_Unselectable;
		}
		// Percentable when the item has state graphics or a proportionally sized image.
		if( m_pState[(int)EState.e_S_Unselected] != null ||
			( m_gi.m_pShader != null && ( m_gi.m_Flag & (CGraphicItem.ERenderFlag.e_Rf_PropotionalWidth | CGraphicItem.ERenderFlag.e_Rf_PropotionalHeight) ) != 0 ) ) {
			m_Flag |= CMenuItem.EFlag.es_Percentable;
		}
	}

	public string GetHelpText(CGraphicItem gi, CMenuItem pItem = null)
	{
		return m_gi.GetHelpText (gi, pItem);
	}

	private static readonly CGraphicItem m_BackGi = new CGraphicItem();
	
	/// <summary>
	/// Returns the C3dMenuObject on the scene object named by the ConnectTo3dObject expression, or
	/// null. A given Link is followed through the manager first. Results are cached by name in
	/// CGameSys.m_StringToSceneGameObject; on a miss GameObject.Find is used, and the component is
	/// added if the object lacks it. A missing object warns except while the top menu is being set.
	/// </summary>
	public C3dMenuObject GetConnected3dObject(EItemLink Link = EItemLink.e_IL_None, bool ShowWarning = true)
	{
		if( m_ConnectTo3dObject == null ) {
			return null;
		}
		if( Link != EItemLink.e_IL_None ) {
			CMenuManagerSys.FollowLink( Link, true );
		}
		string		SceneGameObjectName = m_ConnectTo3dObject.GetString();

		C3dMenuObject pScript;
		if (CGameSys.m_StringToSceneGameObject.TryGetValue (SceneGameObjectName, out pScript))	// avoid Find calling which can be time consuming
		{
			return pScript;
		}
		else
		{
			GameObject pConnectedObject = GameObject.Find (SceneGameObjectName);
			if( pConnectedObject != null ) {
				pScript = pConnectedObject.GetComponent<C3dMenuObject> ();
				if( pScript == null ) {
					pScript = pConnectedObject.AddComponent<C3dMenuObject> ();
				}
				CGameSys.m_StringToSceneGameObject.Add (SceneGameObjectName, pScript);
			} else if (!CMenuManagerSys.m_SettingTopMenu) {	// Skip warning while restoring TopMenu configuration
				Debug.LogWarningFormat( "Can't find ConnectTo3dObject '{0}'", SceneGameObjectName, GetInfo() );
			}
		}
		return pScript;
	}

	/// <summary>
	/// Draws the item for this frame at Pos and updates shared manager state; with DoRender false
	/// it runs the same bookkeeping without drawing. Returns false when a submenu's OnEnter changed
	/// the top menu or an OnRender action fails, and true otherwise.
	/// </summary>
	public bool Render(CMenu pMenu, Vector2 Pos, bool Selected = false, bool DoRender = true)
	{
		m_CurrentParsedItem = this;
		// Help-only items are skipped while the help setting is zero.
		if( ( m_Flag & CMenuItem.EFlag.es_Help ) != 0 && CMenuManagerSys.m_pHelp.GetValue() == 0 ) {
			return true;
		}

		CGraphicItem pGi;
		CGraphicItem.ERenderFlag   RenderFlag = 0;
		float   CalculatedPercent;
		CCodeText	ActualText = m_gi.m_pText;
		string		ActualInternalText = m_gi.m_InternalText;
		bool		RestoreZone = false;
		string		TempFormat = null;
		
		if( ( m_Flag & CMenuItem.EFlag.es_HelpBox ) != 0 ) {
			CMenuManagerSys.m_pHelpBox = this;
			// A help box with no text of its own draws the menu's default help box instead. That
			// graphic takes this item's base settings, is drawn justified, then gets its own
			// settings back from the static m_BackGi copy.
			if( m_gi.m_pText == null && pMenu.m_pDefaultHelpBox != null && ( DoRender == true ) ) {
				pGi = pMenu.m_pDefaultHelpBox.m_gi;
				m_BackGi.CopyBaseFrom (pGi);
				pGi.CopyBaseFrom (m_gi);
				pGi.Render(pMenu, Pos, CGraphicItem.ERenderFlag.e_Rf_Justify);
				pGi.CopyBaseFrom (m_BackGi);
				return true;
			}
			
		}
		// Refreshes the item's own value, then reevaluates ShowIf and SelectableIf.
		m_pCfg.UpdateEntry ();
		UpdateVisibility();
		if( m_Type == CMenuItem.EType.e_SubMenu ) {
			if( ( m_Flag & CMenuItem.EFlag.es_Invisible ) == 0 ) {
				bool NewParam = false;
				if( m_pSubMenu == null ) {
					// Added to handle dynamic SubMenu
					m_pSubMenu = CMenuManagerSys.GetMenu( m_pCfg.GetString(0) );
					NewParam = true;
				}
				if( m_pSubMenu != null ) {
					CMenu       pCurrentMenu, TopMenu;
					bool NeedModviewPort;

					pCurrentMenu = CMenuManagerSys.m_pCurrentMenu;
					TopMenu = CMenuManagerSys.m_pTopMenu;
					// May run the submenu's OnEnter, which can switch menus; if the top menu
					// changed, the frame ends with false.
					SetSubMenuParam( NewParam, pMenu );
					if(!DoRender && this == pMenu.m_pItemLink[(int)EItemLink.e_IL_Focus] ) {
						m_pSubMenu.m_pMenuBackLink[(int)EItemLink.e_IL_Focus] = pMenu;
					}
					if( CMenuManagerSys.m_pTopMenu != TopMenu ) {
						return false;
					}
					m_pSubMenu.m_pDefaultHelpBox = pMenu.m_pDefaultHelpBox;
					// In case of a dynamic SubMenu, the position is currently not useful but in the future we may want it to be dynamic too
					m_gi.UpdatePos();
					// The viewport changes only when the submenu uses another screen mode, and is
					// set back to this menu afterwards.
					NeedModviewPort = DoRender && ( CMenuManagerSys.m_ScreenMode != m_pSubMenu.GetScreenMode() );
					if( NeedModviewPort )
						CMenuManagerSys.SetViewPort( m_pSubMenu, false );
					m_pSubMenu.Render( m_gi.m_Pos + Pos, Selected, DoRender, true );
					if( NeedModviewPort )
						CMenuManagerSys.SetViewPort( pMenu, false );
					// Rendering the submenu makes it current, so the earlier current menu and its
					// shrink bounds are restored.
					CMenuManagerSys.SetCurrentMenu( pCurrentMenu );
					CGui.m_ShrinkLx = pCurrentMenu.m_ShrinkLx;
					CGui.m_ShrinkRx = pCurrentMenu.m_ShrinkRx;
					// If this menu has no default back item and the submenu has a visible one,
					// this item becomes the back item and the menu gets es_BackFromSubMenu.
					if( pMenu.m_pItemLink[(int)EItemLink.e_IL_DefaultBack] == null && m_pSubMenu.m_pItemLink[(int)EItemLink.e_IL_DefaultBack] != null &&
					    ( m_pSubMenu.m_pItemLink[(int)EItemLink.e_IL_DefaultBack].m_Flag & CMenuItem.EFlag.es_Invisible ) == 0 ) {
						pMenu.m_pItemLink[(int)EItemLink.e_IL_DefaultBack] = this;
						pMenu.m_Flag |= CMenu.EFlag.es_BackFromSubMenu;
					}
				} else if (m_pCfg.GetValue((int)ECfg.e_Cfg_RenderSubMenu) == 0){
					// Can be erroneously called several time when there's a timer on a menu that exits but that's rare
					Debug.LogWarningFormat ("Warning: can't find SubMenu '{0}'{1}\n", m_pCfg.GetString(0), GetCurrentInfo());
				}
				// Slot 3 records that the submenu was rendered, so next frame SetSubMenuParam
				// skips OnEnter unless the arguments change. While the item is invisible it is
				// reset to 0 below, so the next showing enters again.
				m_pCfg.SetValue(1, (int)ECfg.e_Cfg_RenderSubMenu );
			} else {
				m_pCfg.SetValue(0, (int)ECfg.e_Cfg_RenderSubMenu);
				// If the cursor moves back while a subemnu in exited, the subemnu being invisible, its entry must be selected in its parent menu
				if( ( this == pMenu.m_pItemLink[(int)EItemLink.e_IL_Focus] ) && Selected ) {
					CMenuManagerSys.m_pFocusItem = this;
					CMenuManagerSys.m_pFocusMenu = pMenu;	// pMenu is probably CMenuManagerSys.m_pMainMenu
					CMenuManagerSys.SelectItem(0);
				}
			}
		} else {
			// Hidden or not drawn: if it holds the selection, the manager's focus is set to this
			// item and SelectItem(0) is called, then the current menu is restored.
			if( ( m_Flag & CMenuItem.EFlag.es_Invisible ) != 0 || DoRender == false ) {
				if( Selected ) {
					CMenu       pCurrentMenu;

					// MenuBack is needed if the item refering to the BackLink is still enabled (for example selectable=1) but hidden for example
					pCurrentMenu = CMenuManagerSys.m_pCurrentMenu;
					CMenuManagerSys.m_pFocusItem = this;
					CMenuManagerSys.m_pFocusMenu = pMenu;	// pMenu is probably CMenuManagerSys.m_pMainMenu
					CMenuManagerSys.SelectItem(0);
					CMenuManagerSys.SetCurrentMenu( pCurrentMenu );
					CGui.m_ShrinkLx = pCurrentMenu.m_ShrinkLx;
					CGui.m_ShrinkRx = pCurrentMenu.m_ShrinkRx;
				}
				return true;
			}
			// Life items vanish once m_SubNum milliseconds have passed since the menu was entered,
			// and clear CMenuManagerSys.m_DrawSelected while alive.
			if( (m_Flag & EFlag.es_Life) != 0)
			{
				if (CToo.m_Time > CMenuManagerSys.m_MenuEnterTime + m_SubNum * 0.001f)
				{
					m_Flag |= EFlag.es_Invisible;
					return true;
				}
				CMenuManagerSys.m_DrawSelected = false;
			}
			if ((m_Flag & EFlag.es_OnRender) != 0)
			{
				// Runs the item's OnRender actions before drawing each frame; a failure stops this
				// item with false.
				if( !CMenuManagerSys.DoAction( this, EItemLink.e_IL_None, 0, EFlag.es_CurrentMenuSet | EFlag.es_OnRender) )
				return false;
			}
			// The game's RenderAlternateItem hook may draw the item itself.
			if (CMenuManagerSys.m_pCurrent.RenderAlternateItem (this, Pos, ref RenderFlag, Selected, pMenu))
			{
				return true ;
			}
			bool		ImpersonateSelection = false;
			// SelectedFrom items draw as selected while their referenced item (first parameter of
			// action 0) has focus; ImpersonateSelection then keeps them from taking the focus.
			if ((m_Flag & CMenuItem.EFlag.es_SelectedFrom) != 0 ) {
				CInterpreter.CTreeLeafObj		pActionTree;

				pActionTree = m_pAction [0].pCfg.GetParam(0).m_Tree as CInterpreter.CTreeLeafObj;
				CMenuItem	pItem;
				pItem = pActionTree.m_Object as CMenuItem;
				if( pItem == CMenuManagerSys.m_pFocusItem )
				{
					ImpersonateSelection = !Selected;
					Selected = true;
				}
			}
			if( Selected ) {
				if (DoRender == true && !ImpersonateSelection) {
					CMenuManagerSys.m_pFocusItem = this;
				}
				// Items adjustable left and right use the inverted selection style.
				if( (m_Flag & CMenuItem.EFlag.es_SelectLR ) != 0 ) {
					RenderFlag |= CGraphicItem.ERenderFlag.e_Rf_InvertedSelect;
				} else {
					RenderFlag |= CGraphicItem.ERenderFlag.e_Rf_NormalSelect;
				}
			}
			if( (m_Flag & CMenuItem.EFlag.es_Selectable ) != 0 ) {
				RenderFlag |= CGraphicItem.ERenderFlag.e_Rf_Selectable;
			}
			
			int SubGiWith = 0;
			m_pCfg.UpdateEntry ();
			bool JustifySucceeded = false;
			switch( m_Type ) {
			case CMenuItem.EType.e_Decor:
			case CMenuItem.EType.e_PushButton:
			default:
				// Ini-number text: the format from GetText is filled with the first argument's
				// value into m_InternalText, and m_pText is cleared. Both are restored from
				// ActualText and ActualInternalText at the end.
				if( ( m_gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_IniNumber ) != 0 ) {
					RenderFlag |= CGraphicItem.ERenderFlag.e_Rf_Justify;
					m_gi.m_InternalText = string.Format (m_gi.GetText (), m_gi.m_pTextArg.GetValue ());
					m_gi.m_pText = null;
				}
				pGi = m_gi;
				break;
				
			case CMenuItem.EType.e_CheckButton:
				// A current value equal to slot 1 draws the first state ('On' by default); any
				// other value draws the second.
				if( m_pCfg.GetValue(-1) == m_pCfg.GetValue(1) ) {
					pGi = m_pState[(int)EState.e_S_Unselected];
				} else {
					pGi = m_pState[(int)EState.e_S_Selected];
				}
				// With separate state graphics, the item's own image, if any, is drawn first and
				// its result kept for pointer tests. The state graphic is placed after m_gi's
				// position and justification and takes m_gi's font unless '!NoFontCopy' was given.
				if( pGi != m_gi ) {
					if( m_gi.m_pShader != null ) {
						SubGiWith = m_gi.Render(pMenu, Pos, RenderFlag);
					} else {
						m_gi.UpdatePos();
					}
					Pos += m_gi.m_Pos;
					Pos += m_gi.m_Justify;
					if( ( m_Flag & CMenuItem.EFlag.es_NoFontCopyToSubGi ) == 0 ) {
						pGi.m_pFont = m_gi.m_pFont;
						pGi.m_FontParam.CopyFrom( m_gi.m_FontParam );
						pGi.m_Flag &= ~(CGraphicItem.ERenderFlag.e_Rf_FontNoChange | CGraphicItem.ERenderFlag.e_Rf_FontNoSizeChange | CGraphicItem.ERenderFlag.e_Rf_FontOnlyBgChange | CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected);
						pGi.m_Flag |= m_gi.m_Flag & ( CGraphicItem.ERenderFlag.e_Rf_FontNoChange | CGraphicItem.ERenderFlag.e_Rf_FontNoSizeChange | CGraphicItem.ERenderFlag.e_Rf_FontOnlyBgChange | CGraphicItem.ERenderFlag.e_Rf_NoSymbolSelected );
					}
					pGi.m_pFont.CopyFrom ( pGi.m_FontParam );
					CGui.SetFont( pGi.m_pFont );
					pGi.Justify(null, true);
					JustifySucceeded = true;
				}
				break;
				
			case CMenuItem.EType.e_SlideButton:
			case CMenuItem.EType.e_PressButton:
				// TempFormat starts as the item text, and the value text is appended to it.
				if( m_gi.m_pText != null ) {
					TempFormat = m_gi.m_pText.GetText ();
				}
				// Bar-and-knob slider: the bar (e_S_Unselected) is drawn at the item position,
				// then the knob (e_S_Selected) is placed along it by the value's fraction of the
				// range.
				if( m_pState[(int)EState.e_S_Unselected] != null ) {
					CAssert.Check (m_pState[(int)EState.e_S_Selected] != null, string.Empty);
					m_gi.UpdatePos();
					Pos += m_gi.m_Pos;
					
					//
					// Background
					//
					pGi = m_pState[(int)EState.e_S_Unselected];
					pGi.m_pFont = m_gi.m_pFont;
					pGi.m_FontParam.CopyFrom( m_gi.m_FontParam );
					pGi.m_pFont.CopyFrom ( pGi.m_FontParam );
					CGui.SetFont( pGi.m_pFont );
					pGi.Justify(null, true);
					SubGiWith = pGi.Render(pMenu, Pos, RenderFlag);
					// if vertical, m_pState[(int)EState.e_S_Unselected].m_Zone.width is useless while m_Height is not
					if( ( pGi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_Vertical ) != 0 ) {
						// The bar's justification offset is taken back out, so the knob is placed
						// from the bar's start.
						Pos.y -= pGi.m_Justify.y;
					} else {
						Pos.x -= pGi.m_Justify.x;
					}
					//
					// Bar
					//
					pGi = m_pState[(int)EState.e_S_Selected];
					CGui.EAlign  JustifyH, JustifyV;
					JustifyH = pGi.m_FontParam.m_JustifyH;
					JustifyV = pGi.m_FontParam.m_JustifyV;
					pGi.m_pFont = m_gi.m_pFont;
					pGi.m_FontParam.CopyFrom ( m_gi.m_FontParam );
					RenderFlag = 0;
					pGi.m_FontParam.m_JustifyH = JustifyH;
					pGi.m_FontParam.m_JustifyV = JustifyV;
					pGi.m_pFont.CopyFrom ( pGi.m_FontParam );
					CGui.SetFont( pGi.m_pFont );
					pGi.Justify(null, true);
					JustifySucceeded = true;
					CalculatedPercent = (float)m_pCfg.GetValue(-1);
					float Min = (float)m_pCfg.GetValue(0);
					float StepWidth = (float)m_pCfg.GetValue(1) - Min;
					// With AbsDelta the range is cut to a whole number of steps: min 0, max 10 and
					// step 3 give 9, so value 6 sits at 0.667.
					if (IsAbsDelta ()) {
						float Step = (float)m_pCfg.GetValue(2);
						if( Step != 0 ) {
							StepWidth -= (StepWidth  % Step);
						}
					}
					// Fraction of the range, clamped to 0..1.
					CalculatedPercent = (CalculatedPercent - Min) / StepWidth;
					CalculatedPercent = Mathf.Clamp01( CalculatedPercent );
					if( ( pGi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_Vertical ) != 0 ) {
						StepWidth = m_pState[(int)EState.e_S_Selected].m_Zone.height;
						Pos.y += CalculatedPercent * ( m_pState[(int)EState.e_S_Unselected].m_Zone.height - StepWidth ) + StepWidth * 0.5f;
					} else {
						StepWidth = m_pState[(int)EState.e_S_Selected].m_Zone.width;
						// Knob centre = fraction × (bar width − knob width) + half the knob width;
						// bar 200, knob 20 and fraction 0.5 give 100.
						Pos.x += CalculatedPercent * ( m_pState[(int)EState.e_S_Unselected].m_Zone.width - StepWidth ) + StepWidth * 0.5f;
					}
					// Shared with the graphics code through the static m_Percent.
					CGraphicItem.m_Percent = CalculatedPercent;
				} else {
					// Text and image display: a 1-based Choice is derived from the value according
					// to the copied action, with 0 meaning no match, and is then used to build a
					// name to show.
					CalculatedPercent = (float)m_pCfg.GetValue(-1);
					pGi = m_gi;
					bool    DisplayPercent = true;
					if( m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_Text || m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_TextFPT ||
					   m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_Image ||m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_ImageGI || 
					   m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_Entry ) {
						int     Choice;
						int     ToCopy = m_ActionToCopy;
						if( ToCopy != -1 && m_pAction[ToCopy].Action == CMenuItem.EAction.e_StringCfg ) {
							m_pAction[ToCopy].pCfg.UpdateEntry();
							Choice = m_pAction[ToCopy].pCfg.GetInt(1) + 1; // we add 1 coz they return 0 for failure
						} else if (ToCopy != -1 && m_pAction[ToCopy].Action == CMenuItem.EAction.e_NumberCfg) {
							if( (m_Flag & CMenuItem.EFlag.es_AbsoluteValue) != 0) {
								Choice = Mathf.RoundToInt(CalculatedPercent);
							} else {
								m_pAction[ToCopy].pCfg.UpdateEntry();
								int NbNumbers = m_pAction[ToCopy].pCfg.m_NbParam;
								// NumberCfg: Choice is the 1-based position of the value among the
								// listed numbers, within 0.00001. List 10 20 30 with value 20
								// gives 2, and no match gives 0. '!AbsoluteValue' uses the rounded
								// value itself.
								for(Choice = 0; Choice < NbNumbers; Choice++) {
									if( Mathf.Abs( (float)m_pAction[ToCopy].pCfg.GetValue(Choice) - CalculatedPercent) < 0.00001f) {
										break;
									}
								}
								if (Choice >= NbNumbers) { // Not Found
									Choice = 0;
								} else {
									Choice++; // Found
								}
							}
						} else if (ToCopy != -1 && m_pAction[ToCopy].Action == CMenuItem.EAction.e_ToggleCfg) {
							// ToggleCfg: 1 when the value equals slot 0, else 2.
							Choice = CalculatedPercent == m_pCfg.GetValue (0) ? 1 : 2;
						} else if (ToCopy != -1 && (m_pAction[ToCopy].Action == CMenuItem.EAction.e_SetCfg || m_pAction[ToCopy].Action == CMenuItem.EAction.e_CatCfg)) {
							// SetCfg and CatCfg: 1 for zero, 2 otherwise.
							Choice = (CalculatedPercent != 0 ? 1 : 0) + 1;
						} else {
							// Range-based default: NbChoice is slot 2, or |max − min| when that is
							// 0. Example: min 0, max 10 and value 4 give NbChoice 10, fraction 0.4
							// and Choice 4, which becomes 5 after the +1 below.
							float NbChoice = m_pCfg.GetFloat (2);
							if (NbChoice == 0) {
								NbChoice = Mathf.Abs (m_pCfg.GetFloat (1) - m_pCfg.GetFloat (0));
							}
							CGraphicItem.m_Percent = (CalculatedPercent - m_pCfg.GetFloat (0)) / (m_pCfg.GetFloat (1) - m_pCfg.GetFloat (0));
							if ((m_Flag & CMenuItem.EFlag.es_AbsoluteValue) != 0) {
								Choice = Mathf.RoundToInt(CalculatedPercent);
							} else {
								bool AbsDelta = IsAbsDelta();
								if( AbsDelta ) {
									// AbsDelta counts whole steps of |NbChoice| from min: min 0,
									// step 2 and value 5 give 2 before the +1. Negative choices
									// are out of range in both modes, and choices above NbChoice
									// only without AbsDelta.
									Choice = Mathf.FloorToInt( (CalculatedPercent - m_pCfg.GetFloat(0)) / Mathf.Abs(NbChoice) );
								} else {
									Choice = Mathf.RoundToInt( NbChoice * CGraphicItem.m_Percent );
								}
								// When <0 we consider AbsDelta because entry may change externally 
								if (Choice < 0 || Choice > NbChoice && !AbsDelta) {
									Choice = 0;
								} else {
									Choice++;
								}
							}
						}
						bool EntryDone = false;
						if (m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_Entry && m_gi.m_pTextArg != null) {
							// Textarg is format like : MenuGraph_Menu_Value, below make MenuGraph_Menu_Value01,...,MenuGraph_Menu_Value10 as well as for Current
							CInterpreter.CTreeLeafIni pTextArgConfigLeaf = m_gi.m_pTextArg.m_Tree as CInterpreter.CTreeLeafIni;
							// Entry format: the choice selects an ini entry in the same section as
							// the text argument's variable, named like it but with the choice
							// number written into its last characters.
							if (pTextArgConfigLeaf != null && pTextArgConfigLeaf.m_Cfg.m_pEntry.m_Section != null) {
								CCfg	pCfg = pTextArgConfigLeaf.m_Cfg;
								m_Sb.Length = 0;
								m_Sb += pCfg.m_pEntry.m_Name;
								ToCopy = m_Sb.Length - 1;
								Choice--;
								// Digits are added onto the name's last characters from the right,
								// so those characters must be '0' placeholders. A name ending '00'
								// with Choice 13 (12 after the decrement) gives '…12'; Choice 1
								// leaves the name unchanged.
								for(; Choice > 0 && ToCopy >= 0; Choice /= 10, ToCopy--) {
									m_Sb.m_Sb[ToCopy] += (char)(Choice % 10);
								}
								CTooIni.CEntry pEntry = CToo.m_Ini.FindEntry(pCfg.m_pEntry.m_Section.m_Name, m_Sb.ToString());
								// A missing entry shows the raw value. A string entry becomes the
								// whole text when there is no format, and is appended otherwise; a
								// numeric entry is appended as a number.
								if (pEntry == null) {
									// If the value is in the list, we will manage to print it though
									TempFormat += CToo.AutoString(CalculatedPercent);
								} else {
									// Important that pEntry.m_Value tested first because remote computer can have a MenuGraph_Menu_Value002 entry but not
									// a MenuGraph_Menu_Value01
									if( !pEntry.IsNumber() && pEntry.m_Value != null ) {
										if (TempFormat == null || TempFormat.Length == 0) {
											pGi.m_InternalText = pEntry.m_Value;
											DisplayPercent = false;
										} else {
											TempFormat += pEntry.m_Value;
										}
									} else {
										if( TempFormat != null) {
											TempFormat += CToo.AutoString(pEntry.m_Double);
										} else {
											TempFormat = CToo.AutoString(pEntry.m_Double);
										}
									}
								}
								EntryDone = true;
							}
						}
						// ImageGI: the choice picks another item of the menu by name, this item's
						// name with the choice added onto its trailing digits, and that item's
						// graphic is drawn in this item's place. Choice 1, which is 0 after the
						// decrement, builds only '00' and looks nothing up.
						if (!EntryDone && m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_ImageGI) {
							m_Sb.Length = 0;
							Choice--;
							if( Choice == 0 ) {
								m_Sb += "00";
							} else {
								m_Sb += pGi.m_Name;
								ToCopy = m_Sb.Length;
								// Below 99, the last two characters take tens and units with a
								// carry: 'Pic05' with 7 gives 'Pic12', and 'Pic00' with 23 gives
								// 'Pic23'.
								if( Choice < 99) {
									m_Sb.m_Sb [ToCopy - 1] += (char)(Choice % 10);
									if (m_Sb.m_Sb[ToCopy - 1] > '9') {
										m_Sb.m_Sb [ToCopy - 1] -= (char)10;
										m_Sb.m_Sb [ToCopy - 2]++;
									}
									m_Sb.m_Sb [ToCopy - 2] += (char)(Choice / 10);
								} else if (Choice < 999) {
									// From 99 up, the last two characters are replaced by digits
									// of Choice + 1 and more are appended: 99 becomes 100, so
									// 'Pic00' gives 'Pic100'.
									Choice++; // to see 01 and not 00
									m_Sb.m_Sb [ToCopy - 2] = (char)(Choice / 100 + '0');
									m_Sb.m_Sb [ToCopy - 1] = (char)(Choice / 10 % 10 + '0');
									m_Sb += (char)(Choice % 10 + '0');
								} else {
									Choice++; // to see 01 and not 00
									m_Sb.m_Sb [ToCopy - 2] = (char)(Choice / 1000 + '0');
									m_Sb.m_Sb [ToCopy - 1] = (char)(Choice / 100 % 10 + '0');
									m_Sb += (char)(Choice / 10 % 10 + '0');
									m_Sb += (char)(Choice % 10 + '0');
								}

								CMenuItem pItem = pMenu.GetItem (m_Sb.ToString());
								if (pItem != null) {
									m_gi.UpdatePos ();
									Pos += m_gi.m_Pos + m_gi.m_Justify;
									pGi = pItem.m_gi;
									if ((m_gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_CouldBeSelectable) != 0) {
										pGi.m_Flag |= CGraphicItem.ERenderFlag.e_Rf_CouldBeSelectable;
									}
									// Keep-size mode draws the target with this item's zone and
									// font; the target's own are saved in the statics and restored
									// after drawing.
									if ((m_gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_ImageGiKeepSize) != 0) {
										m_FontParamBak.CopyFrom( pGi.m_FontParam );
										m_BackZone = pGi.m_Zone;
										RestoreZone = true;
										pGi.m_FontParam.CopyFrom( m_gi.m_FontParam );
										pGi.m_Zone = m_gi.m_Zone;
									}
								} else {
									Debug.LogWarningFormat ("Warning: can't find Item '{0}' for ImageGI in Item '{1}'\n", m_Sb.ToString (), pGi.m_Name);
								}
							}
						} else if (!EntryDone && m_RenderFormat != CMenuItem.ERenderFormat.e_Rf_Image) {
							// User may want to map other things than numbers but still wants to change the text
							m_Sb.Length = 0;
							// Localized text is chosen by name: the graphic's name plus a two- or
							// three-digit choice. Trailing digits in the name act as a base, so
							// 'Opt10' with Choice 3 looks up 'Opt13', and 'Volume' with 3 looks up
							// 'Volume03'.
							m_Sb += pGi.m_Name;
							ToCopy = m_Sb.Length;
							
							if( m_Sb.m_Sb[ToCopy - 1] >= '0' && m_Sb.m_Sb[ToCopy - 1] <= '9') {
								Choice += m_Sb.m_Sb[ToCopy - 1] - '0' + (m_Sb.m_Sb[ToCopy - 2] - '0') * 10;
								m_Sb.Length -= 2; // to have X instead of X0
							}
							if( Choice >= 100 ) {
								m_Sb += (char)( '0' + ( Choice / 100 ) % 10 );
							}
							m_Sb += (char)( '0' + ( Choice / 10 ) % 10);
							m_Sb += (char)( '0' + Choice % 10);
							string  NewString = CMenuManagerSys.GetTextDirect( m_Sb.ToString() );
							// TextFPT: the item's text is used as a format, with the choice text
							// as {0} plus two special arguments; the raw value is used when no
							// such text exists.
							if( m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_TextFPT ) {
								if (NewString == null) {
									if (TempFormat != null) {
										TempFormat += CToo.AutoString(CalculatedPercent);
									} else {
										TempFormat = CToo.AutoString(CalculatedPercent);
									}
									NewString = TempFormat;
								}
								pGi.m_InternalText = string.Format(ActualText.GetText (false), NewString, pGi.GetSpecialArg(0), pGi.GetSpecialArg(1));
								DisplayPercent = false;
							} else if( NewString == null ) {
								if (TempFormat != null) {
									TempFormat += CToo.AutoString(CalculatedPercent);
								} else {
									TempFormat = CToo.AutoString(CalculatedPercent);
								}
							} else {
								// With text arguments the choice text is itself a format. With no
								// format prefix it is the whole text; otherwise it is appended.
								if( pGi.m_pTextArg != null ) {
									pGi.m_InternalText = string.Format( NewString, pGi.GetSpecialArg(0), pGi.GetSpecialArg(1) );
									DisplayPercent = false;
								} else if (TempFormat == null || TempFormat.Length == 0) {
									pGi.m_InternalText = NewString;
									DisplayPercent = false;
								} else {
									TempFormat += NewString;
								}
							}
						}
					} else if( m_RenderFormat == CMenuItem.ERenderFormat.e_Rf_Percent ) {
						int     Value;
						// Percentage rounded by adding 0.5 before truncation: min 0, max 200 and
						// value 51 give 26%.
						Value = (int )(((CalculatedPercent - m_pCfg.GetValue(0)) * 100.0) / (m_pCfg.GetValue(1) - m_pCfg.GetValue(0)) + 0.5);
						TempFormat += string.Format( "{0:D}", Value );
						TempFormat += "%";
					} else if( m_RenderFormat != CMenuItem.ERenderFormat.e_Rf_None ) {
						int     ToCopy = m_ActionToCopy;
						if( ToCopy != -1 && m_pAction[ToCopy].Action == CMenuItem.EAction.e_JoyCfg ) {
							TempFormat += CGraphicItem.FillJoyInputName( m_pCfg.m_pEntry );
						} else {
							if( ToCopy != -1 && ( m_pAction[ToCopy].Action == CMenuItem.EAction.e_KeyCfg || m_pAction[ToCopy].Action == CMenuItem.EAction.e_AnyKeyCfg ) ) {
								UnityEngine.KeyCode     KeyCode;
								string          Name;
								int                     KeyModifier;

								Name = m_pCfg.GetString(-1);
								KeyModifier = 0;
								// Key values may end in a space and a digit 0–5 giving a modifier:
								// 'Space 2' becomes key 'Space' with modifier 2.
								if( Name.Length > 2 && Name[ Name.Length - 2 ] == ' ') {
									char     c;
									
									c = Name[ Name.Length - 1 ];
									if( c >= '0' && c <= '5') {
										Name = Name.Substring(0, Name.Length - 2);
										KeyModifier = c - '0';
									}
								}
								// A name that maps to a key code with no display name shows
								// '<KeyNotFound>'. A name that maps to no key code keeps its own
								// text and still gets the modifier description.
								if (CInput.m_KeyNameToCode.TryGetValue (Name, out KeyCode) &&  !CInput.m_KeyCodeToName.TryGetValue (KeyCode, out Name)) {
									Name = "<KeyNotFound>";
								} else {
									Name = CInput.AddModifierDesc(Name, KeyModifier);
								}
								TempFormat += Name;
							} else {
								TempFormat += m_pCfg.GetString(-1);
							}
						}
					} else {
						// Format None shows only the item's own text, if it has any.
						DisplayPercent = m_gi.m_pText != null;
					}
					// TempFormat holds the text built above; branches that set m_InternalText
					// themselves turned DisplayPercent off.
					if( DisplayPercent ) {
						pGi.m_InternalText = TempFormat;
					}
					pGi.m_pFont.CopyFrom ( pGi.m_FontParam );
					CGui.SetFont( pGi.m_pFont );
					pGi.Justify(null, true);
					JustifySucceeded = true;
				}
				break;
			}
			// Every help box, and any graphic with a background that was not justified above, asks
			// the graphic to justify itself.
			CGraphicItem.CBackground    pBackground = pGi.GetBackground (Selected);
			if( ( m_Flag & CMenuItem.EFlag.es_HelpBox ) != 0 || ( JustifySucceeded == false && pBackground != null) ) {
				RenderFlag |= CGraphicItem.ERenderFlag.e_Rf_Justify;
			}
			int     NewRel;
			// This result and SubGiWith, from a graphic drawn earlier, feed the pointer handling.
			// A nonzero value on either, for a selectable or activating item, matches item links,
			// and -2 on either skips the focus step.
			NewRel = pGi.Render(pMenu, Pos, RenderFlag);
			if( (SubGiWith != 0 || NewRel != 0 ) && 
				( ( m_Flag & CMenuItem.EFlag.es_Selectable ) != 0 || ( m_Flag & CMenuItem.EFlag.es_ActivatingAnother ) != 0 ) ) {
				bool OkMatchItemLink = true;

				if( (m_Flag & CMenuItem.EFlag.es_ActivatingAnother ) != 0 ) {
					CMenuItem pItem;
					CInterpreter.CTreeLeafObj pParamTree;
					
					// For ActivatingAnother, action 0 is the e_SelectingAnother action, and its
					// first parameter is the item whose ActivatedByPreviousItem line created it.
					pParamTree = m_pAction[0].pCfg.GetParam(0).m_Tree as CInterpreter.CTreeLeafObj;
					pItem = pParamTree.m_Object as CMenuItem;
					if( ( pItem.m_Flag & CMenuItem.EFlag.es_Selectable ) == 0 || ( pItem.m_Flag & CMenuItem.EFlag.es_Invisible ) != 0) {
						OkMatchItemLink = false;
					} else if( pMenu.m_Selected && pMenu.m_pItemLink[(int)EItemLink.e_IL_Focus] == pItem && !CMenuManagerSys.m_LastFocusWasIndirect ) {
						Rect	ItemOffLimit;
						float	Lx, Ly;
						
						// While that item already has direct focus, the pointer is retested
						// against the last mouse-in rectangle grown by half the cursor size on
						// each side; inside it, no link changes.
						ItemOffLimit = CMenuManagerSys.m_LastMouseIn;
						Lx = CMenuManagerSys.m_CursorZone.width * 0.5f;
						Ly = CMenuManagerSys.m_CursorZone.height * 0.5f;
						ItemOffLimit.x -= Lx; ItemOffLimit.width += Lx * 2;
						ItemOffLimit.y -= Ly; ItemOffLimit.height += Ly * 2;
						// If a mouse click (in) produce a indirect focus switch (label selection), the artificial mouse move is based on the label rect, if not, retest
						if( ItemOffLimit.Contains(CMenuManagerSys.m_Cursor) ) {
							OkMatchItemLink = false;
						}
					}
					if( OkMatchItemLink == true ) {
						// UnderCursor points at the target item for the matching below, then back
						// at this item.
						pMenu.m_pItemLink[(int)EItemLink.e_IL_UnderCursor ] = pItem;
					}
				}
				if( OkMatchItemLink ) {
					bool    MouseCheckFocus;

					MouseCheckFocus = false;
					// Matching fills the current link from the item under the pointer, then the
					// new-focus link. A focus change records the mouse rectangle and whether it
					// came through another item.
					CMenuManagerSys.MatchItemLink(EItemLink.e_IL_UnderCursor, true, EItemLink.e_IL_Current);
					if( SubGiWith != -2 && NewRel != -2 ) {
						MouseCheckFocus = CMenuManagerSys.MatchItemLink(EItemLink.e_IL_NewFocus, true, EItemLink.e_IL_Current);
						CMenuManagerSys.m_ClearMouseCheckFocus = true;
						// Might be right after creation, it's just to handle the case where another menu makes the same menu lose the select item focus
						if( MouseCheckFocus ) {
							CMenuManagerSys.m_FocusedItemMightHaveChanged = true;
							CMenuManagerSys.m_LastMouseInOnFocusChange = CGraphicItem.m_LastMouseIn;
							CMenuManagerSys.m_LastFocusWasIndirect = ( m_Flag & CMenuItem.EFlag.es_ActivatingAnother ) != 0;
						}
						// Usefull for dynamic help message : Tooltips changes on the fly while the cursor move on a list of label : we need an update while the cursor moves and also for any cursor move!
						if( SubGiWith != 0 ) {
							CMenuManagerSys.m_MouseRelativePos = SubGiWith;
						} else {
							CMenuManagerSys.m_MouseRelativePos = NewRel;
						}
					}
					if( ( m_Flag & CMenuItem.EFlag.es_ActivatingAnother ) != 0 ) {
						pMenu.m_pItemLink[(int)EItemLink.e_IL_UnderCursor] = this;
					}
				}
			}
			// Restores the text that was overwritten for this frame.
			m_gi.m_pText = ActualText;
			m_gi.m_InternalText = ActualInternalText;
			// A default-help item pushes its help into a help box that has no text of its own.
			if( ( m_Flag & CMenuItem.EFlag.es_DefaultHelpMessage ) != 0 && 
				m_gi.HasHelp() && 
				CMenuManagerSys.m_pHelpBox != null && CMenuManagerSys.m_pHelpBox.m_gi.m_pText == null ) {
				CMenuManagerSys.m_pHelpBox.GetHelpText (m_gi);
				CGraphicItem.m_HelpTextSetThisFrame = true;
			}
			// A help box clears its text when pointer focus was checked and no help was set this
			// frame.
			if( ( m_Flag & CMenuItem.EFlag.es_HelpBox ) != 0
			   && CMenuManagerSys.m_MouseCheckFocus == true && CGraphicItem.m_HelpTextSetThisFrame == false ) {
				ClearHelpText();
			}

			if( RestoreZone ) {
				pGi.m_FontParam.CopyFrom( m_FontParamBak );
				pGi.m_Zone = m_BackZone;
			}
			// The item the manager is waiting on for a dynamic tooltip sends its help when it is
			// selectable or shows help while unselectable.
			if( this == CMenuManagerSys.m_LookingForDynamicTooltip && pGi.HasHelp() && CMenuManagerSys.m_pHelpBox != null ) {
				if( ( RenderFlag & CGraphicItem.ERenderFlag.e_Rf_Selectable ) != 0 || ( m_gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_ShowIfUnselectable ) != 0) {
					CMenuManagerSys.m_pHelpBox.GetHelpText (pGi);
					CGraphicItem.m_HelpTextSetThisFrame = true;
				}
			}
		}		
		return true;
	}
	
	public void Dispose()
	{
		Uninit();
	}
	
	/// <summary>
	/// Shared scratch builder for the names Render builds, reused on every call.
	/// </summary>
	private static CStringBuilder m_Sb = new CStringBuilder();
	private static readonly CTooFont   m_FontParamBak = new CTooFont();

	/// <summary>
	/// Empties the item's text and stops the manager waiting for a dynamic tooltip.
	/// </summary>
	public void ClearHelpText()
	{
		m_gi.m_InternalText = null;
		m_gi.m_pText = null;
		CMenuManagerSys.m_LookingForDynamicTooltip = null;
	}
}
