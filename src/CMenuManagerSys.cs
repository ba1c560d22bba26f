/*
 * Runs a layered menu system on static state that every caller shares. Init loads Global.Def and
 * each .menu file into m_pMenu. SetTopMenu and MenuBack push and pop menus on a linked stack whose
 * head is m_pTopMenu, and whose m_Next leads to the menu underneath. Process, through ProcessSub,
 * turns each frame's input into focus moves (SelectItem) and item actions (DoAction), and Render
 * draws the stack from the lowest visible menu up to the top, then the edit field and the menu
 * cursor. SetCurrentMenu must point at the menu whose parameters an action or a render evaluates,
 * because it rebinds the five runtime variables to that menu's parameter set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public partial class CMenuManagerSys
{
	/// <summary>
	/// Player names that start with this prefix are left out of the version-check request, which
	/// tests the same literal text.
	/// </summary>
	public const string es_FakeName = "[Fake] ";

	/// <summary>
	/// Capacity of m_SavedCfg; SaveCfg asserts that the count stays below it while a menu tree
	/// records its Apply config actions.
	/// </summary>
	public const int es_MaxSavedCfg = 32;

	/// <summary>
	/// Instance whose virtual members (SwitchAction, MenuOff, CreateList, CheckInactivity, Reload)
	/// the static code calls; set by the constructor and again by Init.
	/// </summary>
	public static CMenuManagerSys m_pCurrent;

	/// <summary>
	/// Cleared by RenderSub just before the top menu is drawn.
	/// </summary>
	public static bool m_DrawSelected;

	/// <summary>
	/// True only during the SetTopMenu call that MenuBack makes while popping a menu.
	/// </summary>
	public static bool m_MenuBack;

	/// <summary>
	/// Set by ProcessSub when Tab goes down this frame; Activated uses it to drop the release of an
	/// Alt-bound button and to block such a button while Tab is held.
	/// </summary>
	public static bool m_TabPressed;

	/// <summary>
	/// Escape request for this frame: seeded from m_ForceEscape, then set by the Escape key, by a
	/// TimeBack timeout or by the text field, and consumed in ProcessSub.
	/// </summary>
	public static bool m_EscPressed;

	/// <summary>
	/// One-shot escape request, copied into m_EscPressed by the next ProcessSub and cleared there.
	/// </summary>
	public static bool m_ForceEscape;

	public static CTooFontEx m_pSelectedFont;

	public static CTooFontEx m_pFont3d;

	public static GUIStyle m_SelectedStyle;

	public static int m_NbText;

	/// <summary>
	/// Index into m_CleanedResolution of the mode nearest the current screen, chosen by
	/// InitScreenResolutions and written to the ini by FindBestVideoMode.
	/// </summary>
	public static int m_CurrentVideoMode;

	public static int m_NbMenu;

	/// <summary>
	/// Side of a left/right item the mouse is on. -1 or 1 picks the arrow cursor in Render and is
	/// passed as Way when the mouse activates the item under the cursor. 0 means no side, and
	/// Render resets it to 0 whenever m_MouseCheckFocus is set.
	/// </summary>
	public static int m_MouseRelativePos;

	/// <summary>
	/// Folder of the main menu files, DirName plus '/'; Init reads its MenuList file and its .menu
	/// files.
	/// </summary>
	public static string m_Path;

	/// <summary>
	/// Selection glyph strings, assigned in Init.
	/// </summary>
	public static string m_SelectLeft;

	public static string m_SelectRight;

	public static string m_SelectUp;

	public static string m_SelectDown;

	public static CTooFontEx m_p1stFont;

	/// <summary>
	/// Last virtual mouse position seen by ProcessSub; any difference from CGui.m_VirtualMousePos
	/// counts as mouse movement. Render draws the menu cursor here.
	/// </summary>
	public static Vector2 m_Cursor;

	/// <summary>
	/// Fraction the mouse gives a percentable slider or list item; -1 means none. RenderSub resets
	/// it each frame and ProcessSub resets it before each non-mouse input, so only mouse input
	/// reaches SlideCfg and ListCfg with a value.
	/// </summary>
	public static float m_MousePercent;

	/// <summary>
	/// Read from [Menu]JoyDeadZone and clamped to 0..0.95 in Init. SetTopMenu applies it when the
	/// first menu opens and removes it (-1) when the last one closes. JoyCfg derives its axis
	/// threshold from it.
	/// </summary>
	public static float m_JoyDeadZone;

	public static CImage m_pImageSelected;

	/// <summary>
	/// Item that shows help text for the focus; ClearTooltip empties it and sets it to null each
	/// time SetTopMenu runs.
	/// </summary>
	public static CMenuItem m_pHelpBox;

	public static CMenuItem m_pDrawFps;

	/// <summary>
	/// Focused item, possibly inside a submenu of the top menu; after changing it,
	/// FocusedItemChanged keeps the selected 3D object in step.
	/// </summary>
	public static CMenuItem m_pFocusItem;

	public static CMenuItem m_pTooltip;

	/// <summary>
	/// Set by SelectItem to the new focus when that item has no static help, at the same time as
	/// the help box is emptied.
	/// </summary>
	public static CMenuItem m_LookingForDynamicTooltip;

	public static CMenuItem m_pArrowLeft;

	public static CMenuItem m_pArrowRight;

	public static CMenuItem m_pArrowUp;

	public static CMenuItem m_pArrowDown;

	public static CMenuItem m_pInputTip;

	public static string m_EditText;

	/// <summary>
	/// Menu whose parameter set is bound to the runtime variables; normally changed only through
	/// SetCurrentMenu, which does the rebinding.
	/// </summary>
	public static CMenu m_pCurrentMenu;

	/// <summary>
	/// Head of the open-menu stack; null means no menu is shown.
	/// </summary>
	public static CMenu m_pTopMenu;

	/// <summary>
	/// Menu that MenuRestore reopens beneath the current top menu, then clears.
	/// </summary>
	public static CMenu m_pSavedMenu;

	/// <summary>
	/// Menu that owns m_pFocusItem; SelectItem walks it down into submenus and back up through
	/// m_pMenuBackLink[0].
	/// </summary>
	public static CMenu m_pFocusMenu;

	/// <summary>
	/// Menu named "Crash", looked up once in Init and drawn by GuiCrash.
	/// </summary>
	public static CMenu m_pCrashMenu;

	/// <summary>
	/// All loaded menus: slot 0 holds Global.Def and the other slots hold the .menu files in load
	/// order. m_NbMenu counts all of them.
	/// </summary>
	public static CMenu[] m_pMenu;

	/// <summary>
	/// Set to 2 by SetTopMenu and lowered by one near the start of each ProcessSub. While it is 2
	/// or more, keyboard and joystick input is skipped; the focus-change sound in RenderSub waits
	/// until it reaches 0.
	/// </summary>
	public static int m_TopMenuJustSet;

	/// <summary>
	/// Screen mode last applied by SetViewPort; ClearScreenMode sets it to e_Nb so that the mode is
	/// applied again.
	/// </summary>
	public static EScreenMode m_ScreenMode;

	/// <summary>
	/// Asks for the focus under the mouse to be checked again. Mouse movement and clicks set it;
	/// ProcessSub clears it when the mouse is still, and Render clears it once it has reset
	/// m_MouseRelativePos.
	/// </summary>
	public static bool m_MouseCheckFocus;

	/// <summary>
	/// When set, RenderSub clears both this flag and m_MouseCheckFocus after drawing.
	/// </summary>
	public static bool m_ClearMouseCheckFocus;

	/// <summary>
	/// When set, RenderSub clears it and matches the focus link against the new focus, playing the
	/// move sound if the focus changed.
	/// </summary>
	public static bool m_FocusedItemMightHaveChanged;

	public static bool m_LastFocusWasIndirect;

	/// <summary>
	/// Set while KeyCfg or JoyCfg waits for input; ProcessSub then skips the mouse update and the
	/// Tab/Escape reading.
	/// </summary>
	public static bool m_MouseBlockedToConfigureInput;

	/// <summary>
	/// Re-entrancy guard for Process. DefaultBack clears it when it returns false, and TextInput
	/// asserts it before opening an edit menu.
	/// </summary>
	public static bool m_InProcess;

	/// <summary>
	/// True from TextInput until StopTextInput; while it stays set, ProcessSub hands each frame to
	/// TextInputing and does nothing else.
	/// </summary>
	public static bool m_InTextInput;

	/// <summary>
	/// Hides the menu cursor; while it is set, ProcessSub stops right after handling Escape.
	/// </summary>
	public static bool m_HideMouse;

	/// <summary>
	/// True while RenderSub draws the top menu; MatchItemLink only works outside rendering or
	/// during this part.
	/// </summary>
	public static bool m_RenderingTopMenu;

	public static bool m_Rendering;

	/// <summary>
	/// When set, the next ProcessSub clears it and returns false without doing anything else.
	/// </summary>
	public static bool m_ExitFromLastOnEnter;

	/// <summary>
	/// Reset at the start of RenderSub; when set, Render skips drawing the menu cursor.
	/// </summary>
	public static bool m_HideMouseThisFrame;

	/// <summary>
	/// In dev mode, makes the next ProcessSub reload the top menu and return.
	/// </summary>
	public static bool m_AutoReload;

	public static bool m_DefaultFontJustifies;

	public static bool m_NeverGetFullVersion;

	public static bool m_BgGameAvailable;

	/// <summary>
	/// Whether the first menu down the stack that carries es_InGame exists, as worked out by
	/// SetTopMenu.
	/// </summary>
	public static bool m_InGame;

	public static bool m_ExitedFromAction;

	/// <summary>
	/// Set when the edit field loses focus, so the next ProcessSub treats the mouse as clicked even
	/// without a new press.
	/// </summary>
	public static bool m_MouseActivatedOnNextCheck;

	/// <summary>
	/// From [Menu]HardwareCursor. When true, the menu cursor image is not drawn and SetSysCursor
	/// shows the system cursor instead.
	/// </summary>
	public static bool m_HardwareCursor;

	/// <summary>
	/// True for the whole duration of SetTopMenu.
	/// </summary>
	public static bool m_SettingTopMenu;

	/// <summary>
	/// Whether the left/right input tip is shown; ProcessSub rewrites m_InputTip only when this
	/// value changes.
	/// </summary>
	public static bool m_NeedInputTip;

	/// <summary>
	/// Index of the attached input that last produced an action, set by ProcessSub.
	/// </summary>
	public static EInput m_LastUsedInterface;

	/// <summary>
	/// Cursor state last applied, so SetSysCursor touches Cursor only on a change or when forced.
	/// </summary>
	public static CMenuManagerSys.ESystemCursor m_ShowSysCursor;

	/// <summary>
	/// Menu cursor images, loaded in Init and released in Uninit; Render picks a directional one
	/// for left/right items.
	/// </summary>
	public static CImage m_pCursor;

	public static CImage m_pCursorLeft;

	public static CImage m_pCursorRight;

	public static CImage m_pCursorUp;

	public static CImage m_pCursorDown;

	/// <summary>
	/// Ini entries bound by name in Init through CGameSys.TrackEntry, with the defaults given
	/// there.
	/// </summary>
	public static CGameSys.CIniEntry m_pHelp;

	public static CGameSys.CIniEntry m_pCarretX;

	public static CGameSys.CIniEntry m_pCarretY;

	public static CGameSys.CIniEntry m_pItemXr;

	public static CGameSys.CIniEntry m_pItemYd;

	/// <summary>
	/// SlideCfg writes these before it changes a value: the value before the slide goes here, the
	/// direction goes into m_pWay.
	/// </summary>
	public static CGameSys.CIniEntry m_pSlided;

	public static CGameSys.CIniEntry m_pWay;

	/// <summary>
	/// Virtual screen borders, published by SetViewPort whenever the screen mode changes.
	/// </summary>
	public static CGameSys.CIniEntry m_ScreenBorderLeft;

	public static CGameSys.CIniEntry m_ScreenBorderRight;

	public static CGameSys.CIniEntry m_ScreenBorderTop;

	public static CGameSys.CIniEntry m_ScreenBorderBottom;

	/// <summary>
	/// Text of the left/right input tip, or -1 when no tip is needed; written by ProcessSub.
	/// </summary>
	public static CGameSys.CIniEntry m_InputTip;

	/// <summary>
	/// Config and its text saved by BackupInAction and put back once by RestoreInAction, while a
	/// binding coroutine shows a prompt in the config's place.
	/// </summary>
	public static CCfg m_InActionCfgBak;

	public static string m_pRawText;

	public static string m_pDefaultRawText;

	public static string m_InActionValueBak;

	/// <summary>
	/// Button that is currently auto-repeating, or -1; Activated uses the shorter 0.1 s delay only
	/// for this button.
	/// </summary>
	public static int m_InRepeat;

	/// <summary>
	/// Inactivity counter, where 0 means off. SetTopMenu starts it at 1 for menus outside the game.
	/// ProcessSub adds frame time while no input arrives and then asks CheckInactivity.
	/// </summary>
	public static int m_Inactivity;

	/// <summary>
	/// Time of the last accepted press. Several calls set it 0.5 s into the future, which mutes
	/// held or repeated input for that long.
	/// </summary>
	public static double m_LastInputTime;

	/// <summary>
	/// CToo.m_Time at the moment the top menu was set; ProcessSub measures TimeBack from it.
	/// </summary>
	public static double m_MenuEnterTime;

	public static int m_NbSavedCfg;

	/// <summary>
	/// Game time scale saved while a menu that doesn't run the game is open, and restored when the
	/// game runs again.
	/// </summary>
	public static float m_TimeScaleBak;

	/// <summary>
	/// Rectangle of the cursor image relative to m_Cursor, set to -16..16 on both axes in Init.
	/// </summary>
	public static Rect m_CursorZone;

	/// <summary>
	/// 3D object selected for the focus, kept so that FocusedItemChanged can unselect it on the
	/// next change.
	/// </summary>
	public static C3dMenuObject m_Previous3dMenuObject;

	private const int es_MaxRecursiveFunctionCall = 15;

	/// <summary>
	/// Display strings and Resolution values, one per distinct mode and in the same order; built
	/// once by InitScreenResolutions.
	/// </summary>
	private static string[] m_Resolution;

	private static Resolution[] m_CleanedResolution;

	/// <summary>
	/// True when TextInput opened an edit menu, which TextInputing pops with MenuBack when editing
	/// ends.
	/// </summary>
	public static bool m_TextInputDoMenuBack;

	/// <summary>
	/// Asks GuiTextInput to give the field focus on its next call.
	/// </summary>
	public static bool m_TextInputGiveFocus;

	/// <summary>
	/// Set when editing ends; TextInputing then writes EditResult and stops editing.
	/// </summary>
	public static bool m_TextInputDone;

	/// <summary>
	/// While set, TextInputing returns at once, GuiTextInput keeps focusing the field, and losing
	/// focus does not end editing. StopTextInput clears it.
	/// </summary>
	public static bool m_ManualTextInputStop;

	/// <summary>
	/// Item whose graphic shows the edited text: the item passed in, or the "Edit" item of the edit
	/// menu.
	/// </summary>
	private static CMenuItem m_TextInputItem;

	public static CGraphicItem m_TextInputGi;

	/// <summary>
	/// Action being edited; its config receives the result.
	/// </summary>
	private static CMenuItem.SAction m_TextInputAction;

	/// <summary>
	/// Entry value before editing, used to detect an unchanged text and to restore the value on
	/// cancel.
	/// </summary>
	private static string m_TextInputBack;

	/// <summary>
	/// Maximum text length, taken from parameter 0 of the action config.
	/// </summary>
	private static int m_TextInputMaxChar;

	public static Color m_TextInputColor;

	public static Vector2 m_TextInputPos;

	/// <summary>
	/// Enter ends editing only once 0.5 s have passed since this time.
	/// </summary>
	private static double m_TextInputStartTime;

	/// <summary>
	/// Also one of the characters that CEntry.CleanName removes from list names.
	/// </summary>
	public const char es_StringListDelimiter = '~';

	public const string es_Website = "https://www.game-maker.example/";

	/// <summary>The maker's site: http://[Menu]WebsiteHost/ when set (ini values can't hold "//"), else es_Website.</summary>
	public static string GetWebsite()
	{
		string Host = CToo.m_Ini.GetString("Menu", "WebsiteHost", null);
		return Host == null ? es_Website : "http://" + Host + "/";
	}

	/// <summary>
	/// Key of the last KeyDown event in the edit field; set back to None after each repaint has
	/// handled it.
	/// </summary>
	private static KeyCode m_LastKeyDownForTextInput;

	/// <summary>
	/// Whether the text changed since the last repaint; a key press that changed the text is not
	/// checked as Escape or pause.
	/// </summary>
	private static bool m_TextInputChangeSinceLastFrame;

	/// <summary>
	/// Escape seen in the field since the last repaint, either from the Escape key or from Control
	/// and Command held together.
	/// </summary>
	private static bool m_TextInputEscapePressed;

	/// <summary>
	/// Resets the shared static tables and makes this instance m_pCurrent. Because all state is
	/// static, every new instance starts with empty menu tables.
	/// </summary>
	public CMenuManagerSys()
	{
		CMenuManagerSys.m_pDefaultRawText = null;
		CMenuManagerSys.m_pRawText = null;
		CMenuManagerSys.m_NbText = 0;
		CMenuManagerSys.m_LastInputTime = 0.0;
		CMenuManagerSys.m_InProcess = false;
		CMenu.m_NbVariableRT = 0;
		CMenuManagerSys.m_NbMenu = 0;
		CMenuManagerSys.m_pMenu = null;
		CMenuManagerSys.m_pCurrentMenu = null;
		CMenuManagerSys.m_pTopMenu = null;
		CMenuManagerSys.m_pCurrent = this;
	}

	/// <summary>
	/// Matches a link on the top menu. During rendering it returns false, except while the top menu
	/// itself is being drawn.
	/// </summary>
	public static bool MatchItemLink(EItemLink Link, bool DoIt = false, EItemLink From = EItemLink.e_IL_Current)
	{
		return (!CMenuManagerSys.m_Rendering || CMenuManagerSys.m_RenderingTopMenu) && CMenuManagerSys.m_pTopMenu.MatchItemLink(Link, DoIt, From, null);
	}

	/// <summary>
	/// Keeps the 3D selection in step with the focus. The previous object is unselected, then the
	/// object connected to the new focus, if any, is selected and remembered. Call after each
	/// change of m_pFocusItem.
	/// </summary>
	public static void FocusedItemChanged()
	{
		if (CMenuManagerSys.m_Previous3dMenuObject != null)
		{
			CMenuManagerSys.m_Previous3dMenuObject.Unselect();
			CMenuManagerSys.m_Previous3dMenuObject = null;
		}
		if (CMenuManagerSys.m_pFocusItem != null)
		{
			CMenuManagerSys.m_Previous3dMenuObject = CMenuManagerSys.m_pFocusItem.GetConnected3dObject(EItemLink.e_IL_Focus, true);
			if (CMenuManagerSys.m_Previous3dMenuObject != null)
			{
				CMenuManagerSys.m_Previous3dMenuObject.Select();
			}
		}
	}

	/// <summary>
	/// Moves focus by Delta (-1 back, 1 forward) through the top menu and its submenus; with 0 it
	/// checks the current focus and moves forward if that item can't be selected. Focus may land in
	/// a submenu: m_pFocusMenu follows it and m_pMenuBackLink[0] leads back to the parent.
	/// Afterwards it updates the 3D selection and help, and plays the move sound unless the menu is
	/// entering or silent.
	/// </summary>
	public static void SelectItem(int Delta)
	{
		// Only a real move plays the sound at the end.
		bool moved = Delta != 0;
		CMenu pCurrentMenu = CMenuManagerSys.m_pCurrentMenu;
		if (CMenuManagerSys.m_pTopMenu == null)
		{
			return;
		}
		// With no focus yet, the first item becomes the focus; a menu with no items does nothing.
		if (CMenuManagerSys.m_pTopMenu.m_pItemLink[0] == null)
		{
			if (CMenuManagerSys.m_pTopMenu.m_NbItem == 0)
			{
				return;
			}
			CMenuManagerSys.m_pFocusItem = (CMenuManagerSys.m_pTopMenu.m_pItemLink[0] = CMenuManagerSys.m_pTopMenu.m_pItem[0]);
			CMenuManagerSys.m_pFocusMenu = CMenuManagerSys.m_pTopMenu;
			CMenuManagerSys.m_pTopMenu.m_FocusItemNum = 0;
		}
		// Called for its side effects: it descends the focus link, setting submenu parameters and
		// the current menu along the way.
		CMenuManagerSys.FollowLink(EItemLink.e_IL_Focus, true);
		// Counts wraps at the top level; a second wrap means every item has been tried.
		int wrapCount = 0;
		for (;;)
		{
			CMenu pFocusMenu = CMenuManagerSys.m_pFocusMenu;
			CMenuManagerSys.SetCurrentMenu(pFocusMenu);
			// Stepping past either end of a submenu returns to its parent, with the submenu index
			// pinned at that end, so the next pass steps the parent past the submenu item.
			// Example: a submenu at parent index 1 with focus 0 and Delta -1 gives -1, so focus
			// goes to the parent, which then tries index 0.
			pFocusMenu.m_FocusItemNum += Delta;
			if (pFocusMenu.m_FocusItemNum < 0)
			{
				if (pFocusMenu.m_pMenuBackLink[0] != null)
				{
					pFocusMenu.m_FocusItemNum = 0;
					CMenuManagerSys.m_pFocusMenu = pFocusMenu.m_pMenuBackLink[0];
					continue;
				}
				CAssert.Check(pFocusMenu == CMenuManagerSys.m_pTopMenu, string.Empty);
				// Only the top menu can lack a back link (asserted), so it wraps to the other end.
				// Example: with 3 items, index 2 and Delta 1 give 3, which wraps to 0.
				pFocusMenu.m_FocusItemNum = pFocusMenu.m_NbItem - 1;
				wrapCount++;
				if (wrapCount == 2)
				{
					// Nothing selectable was found, so the focus links of the top menu are cleared
					// and the loop stops.
					pFocusMenu.m_pItemLink[0] = (pFocusMenu.m_pItemLink[4] = null);
					break;
				}
			}
			else if (pFocusMenu.m_FocusItemNum >= pFocusMenu.m_NbItem)
			{
				if (pFocusMenu.m_pMenuBackLink[0] != null)
				{
					pFocusMenu.m_FocusItemNum = pFocusMenu.m_NbItem - 1;
					CMenuManagerSys.m_pFocusMenu = pFocusMenu.m_pMenuBackLink[0];
					continue;
				}
				CAssert.Check(pFocusMenu == CMenuManagerSys.m_pTopMenu, string.Empty);
				pFocusMenu.m_FocusItemNum = 0;
				wrapCount++;
				if (wrapCount == 2)
				{
					pFocusMenu.m_pItemLink[0] = (pFocusMenu.m_pItemLink[4] = null);
					break;
				}
			}
			CMenuManagerSys.m_pFocusItem = (pFocusMenu.m_pItemLink[0] = pFocusMenu.m_pItem[pFocusMenu.m_FocusItemNum]);
			// A visible submenu item is entered rather than focused. Its menu is resolved by name
			// from config parameter 0 on first use and gets a back link to this menu. Its first
			// item (moving forward) or last item (moving back) becomes the candidate. A missing or
			// empty submenu leaves the submenu item itself as the candidate.
			while (CMenuManagerSys.m_pFocusItem.m_Type == CMenuItem.EType.e_SubMenu && (CMenuManagerSys.m_pFocusItem.m_Flag & CMenuItem.EFlag.es_Invisible) == 0)
			{
				if (CMenuManagerSys.m_pFocusItem.m_pSubMenu == null)
				{
					CMenuManagerSys.m_pFocusItem.m_pSubMenu = CMenuManagerSys.GetMenu(CMenuManagerSys.m_pFocusItem.m_pCfg.GetString(0));
				}
				if (CMenuManagerSys.m_pFocusItem.m_pSubMenu == null || CMenuManagerSys.m_pFocusItem.m_pSubMenu.m_NbItem == 0)
				{
					break;
				}
				CMenuManagerSys.m_pFocusItem.SetSubMenuParam(false, null);
				CMenuManagerSys.m_pFocusMenu = CMenuManagerSys.m_pFocusItem.m_pSubMenu;
				CMenuManagerSys.m_pFocusMenu.m_pMenuBackLink[0] = pFocusMenu;
				pFocusMenu = CMenuManagerSys.m_pFocusMenu;
				CMenuManagerSys.SetCurrentMenu(pFocusMenu);
				if (Delta < 0)
				{
					pFocusMenu.m_FocusItemNum = pFocusMenu.m_NbItem - 1;
				}
				else if (Delta > 0)
				{
					pFocusMenu.m_FocusItemNum = 0;
				}
				CMenuManagerSys.m_pFocusItem = (pFocusMenu.m_pItemLink[0] = pFocusMenu.m_pItem[pFocusMenu.m_FocusItemNum]);
			}
			// After the first pass a zero Delta becomes 1, so a rejected candidate is skipped
			// forward.
			if (Delta == 0)
			{
				Delta = 1;
			}
			CMenuManagerSys.m_pFocusItem = (pFocusMenu.m_pItemLink[0] = pFocusMenu.m_pItem[pFocusMenu.m_FocusItemNum]);
			// A candidate is accepted only when three things hold. It isn't waiting on Apply: an
			// es_Apply item needs m_Apply to carry es_Apply. Its parent's focused item is visible.
			// UpdateVisibility leaves it selectable.
			if ((CMenuManagerSys.m_pFocusItem.m_Flag & CMenuItem.EFlag.es_Apply) == 0 || (CMenuManagerSys.m_Apply.m_Flag & CMenuItem.EFlag.es_Apply) != 0)
			{
				if (pFocusMenu.m_pMenuBackLink[0] == null || (pFocusMenu.m_pMenuBackLink[0].m_pItemLink[0].m_Flag & CMenuItem.EFlag.es_Invisible) == 0)
				{
					CMenuManagerSys.m_pFocusItem.UpdateVisibility();
					if ((CMenuManagerSys.m_pFocusItem.m_Flag & CMenuItem.EFlag.es_Selectable) != 0)
					{
						break;
					}
				}
			}
		}
		CMenuManagerSys.FocusedItemChanged();
		// While the previous current menu is still entering, help and sound are left alone.
		bool entering = pCurrentMenu != null && (pCurrentMenu.m_Flag & CMenu.EFlag.es_Entering) != 0;
		if (!entering && CMenuManagerSys.m_pHelpBox != null)
		{
			// Static help is copied now; otherwise the help box is emptied and the item is kept
			// for a dynamic tooltip.
			if (CMenuManagerSys.m_pFocusItem.m_gi.HasHelp())
			{
				CMenuManagerSys.m_pHelpBox.GetHelpText(CMenuManagerSys.m_pFocusItem.m_gi, null);
			}
			else
			{
				CMenuManagerSys.m_pHelpBox.m_gi.m_pText = null;
				CMenuManagerSys.m_LookingForDynamicTooltip = CMenuManagerSys.m_pFocusItem;
			}
		}
		if (moved && !entering && (CMenuManagerSys.m_pTopMenu == null || (CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_SilentMode) == 0))
		{
			CGameSys.PlaySound(ESound.e_Sound_MenuMove, false, 0, 0, -1, 0, 1f);
		}
	}

	/// <summary>
	/// Keeps focus valid when pMenu's focused item is a submenu item that UpdateVisibility reports
	/// as hidden. Focus then moves to pItem, whose submenu takes over at a proportional index, and
	/// the global focus follows if it was in the old submenu. pItem must have a submenu (asserted).
	/// </summary>
	public static void CheckCurrentItemVisibility(CMenu pMenu, CMenuItem pItem)
	{
		if (pMenu == null || pMenu.m_pItemLink[0] == null || pMenu.m_pItemLink[0].m_Type != CMenuItem.EType.e_SubMenu)
		{
			return;
		}
		CMenuItem focusItem = pMenu.m_pItemLink[0];
		CMenu subMenu = pMenu.m_pItemLink[0].m_pSubMenu;
		CAssert.Check(subMenu != null, string.Empty);
		// A visible focus item, or a missing submenu, needs no change.
		if (focusItem.UpdateVisibility() || subMenu == null)
		{
			return;
		}
		CMenu newSubMenu = pItem.m_pSubMenu;
		CAssert.Check(newSubMenu != null, string.Empty);
		// From here on, focusItem is the old submenu's focused item, which is compared below with
		// the global focus.
		focusItem = subMenu.m_pItemLink[0];
		// The integer arithmetic truncates before RoundToInt sees the value. Example: index 3 of 4
		// items mapped onto 6 items gives 18 / 4 = 4.
		newSubMenu.m_FocusItemNum = Mathf.RoundToInt((float)(subMenu.m_FocusItemNum * newSubMenu.m_NbItem / subMenu.m_NbItem));
		newSubMenu.m_pMenuBackLink[0] = subMenu.m_pMenuBackLink[0];
		if (CMenuManagerSys.m_pFocusMenu == subMenu)
		{
			CMenuManagerSys.m_pFocusMenu = newSubMenu;
		}
		pMenu.m_pItemLink[0] = pItem;
		pMenu.m_FocusItemNum = pItem.m_Index;
		newSubMenu.m_pItemLink[0] = newSubMenu.m_pItem[newSubMenu.m_FocusItemNum];
		if (CMenuManagerSys.m_pFocusItem == focusItem)
		{
			CMenuManagerSys.m_pFocusItem = newSubMenu.m_pItemLink[0];
			CMenuManagerSys.FocusedItemChanged();
		}
	}

	/// <summary>
	/// Case-insensitive linear search over all loaded menus, including Global.Def at slot 0;
	/// returns null when nothing matches or no menu is loaded.
	/// </summary>
	public static CMenu GetMenu(string Name)
	{
		for (int i = 0; i < CMenuManagerSys.m_NbMenu; i++)
		{
			if (CMenuManagerSys.m_pMenu[i].m_Name.Equals(Name, StringComparison.OrdinalIgnoreCase))
			{
				return CMenuManagerSys.m_pMenu[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Pops the top menu. With Default and HandleCfg, saved configs are restored first, which
	/// undoes unapplied changes. If a menu lies underneath, it becomes the top through SetTopMenu,
	/// without DoExit because OnExit already ran here, and without the In sound. The last menu goes
	/// to MenuOff. Returns true while menus keep running, MenuOff's result otherwise, and true when
	/// no menu was open.
	/// </summary>
	public static bool MenuBack(bool Default = false, bool HandleCfg = true)
	{
		bool result;
		if (CMenuManagerSys.m_pTopMenu == null)
		{
			result = true;
		}
		else
		{
			if (Default && HandleCfg)
			{
				CMenuManagerSys.RestoreCfg();
			}
			if ((CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_Entering) == 0 && (CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_SilentMode) == 0)
			{
				CGameSys.PlaySound(ESound.e_Sound_MenuOut, false, 0, 0, -1, 0, 1f);
			}
			if (CMenuManagerSys.m_pTopMenu.m_Next != null)
			{
				CMenuManagerSys.m_MenuBack = true;
				CMenu nextMenu = CMenuManagerSys.m_pTopMenu.m_Next as CMenu;
				CMenu prevMenu = CMenuManagerSys.m_pTopMenu.m_Prev as CMenu;
				// Unlinks the popped menu by hand before Remove, so that nextMenu's m_Prev no
				// longer points at it.
				if (nextMenu != null)
				{
					nextMenu.m_Prev = prevMenu;
				}
				if (prevMenu != null)
				{
					prevMenu.m_Next = nextMenu;
				}
				CMenuManagerSys.m_pTopMenu.Remove();
				CMenuManagerSys.m_pTopMenu.OnExit(true);
				CMenuManagerSys.m_pTopMenu = nextMenu;
				CMenuManagerSys.SetTopMenu(nextMenu, HandleCfg ? CMenuManagerSys.ESetTopMenuFlag.e_STM_HandleCfg : 0);
				CMenuManagerSys.m_MenuBack = false;
				result = true;
			}
			else
			{
				CMenuManagerSys.m_pTopMenu.OnExit(true);
				result = CMenuManagerSys.m_pCurrent.MenuOff(HandleCfg);
			}
		}
		return result;
	}

	/// <summary>
	/// Follows one item link from the top menu down through submenus. Each step reads slot Link of
	/// the menu's link table; if that item is visible and has a submenu, the walk continues in the
	/// submenu. Returns the last item reached, or null for e_IL_None or an empty slot, and leaves
	/// the current menu set to the menu that owns it. With SetParam, each submenu item crossed sets
	/// its submenu's parameters first.
	/// </summary>
	public static CMenuItem FollowLink(EItemLink Link, bool SetParam = true)
	{
		if (Link == EItemLink.e_IL_None)
		{
			return null;
		}
		CMenu pTopMenu = CMenuManagerSys.m_pTopMenu;
		if (SetParam && pTopMenu != CMenuManagerSys.m_pCurrentMenu)
		{
			CMenuManagerSys.SetCurrentMenu(pTopMenu);
		}
		CMenuItem item;
		while (true)
		{
			item = pTopMenu.m_pItemLink[(int)Link];
			// Empty slots are expected only for the default-back and focus links.
			CAssert.Check(item != null || Link == EItemLink.e_IL_DefaultBack || Link == EItemLink.e_IL_Focus, string.Empty);
			if (item == null || (item.m_Flag & CMenuItem.EFlag.es_Invisible) != 0 || item.m_pSubMenu == null)
			{
				break;
			}
			if (SetParam)
			{
				item.SetSubMenuParam(false, null);
			}
			pTopMenu = item.m_pSubMenu;
		}
		if (pTopMenu != CMenuManagerSys.m_pCurrentMenu)
		{
			CMenuManagerSys.SetCurrentMenu(pTopMenu);
		}
		return item;
	}

	/// <summary>
	/// Runs pItem's actions from StartIndex, resolving pItem through Link when it is null. Flag 0
	/// runs every action; otherwise only actions sharing a bit with Flag run, silently unless an
	/// action sets a sound. An action may suspend, and the rest of the list is then stored in
	/// m_Suspended for ProcessSub to resume. Returns the ret value left by SwitchAction, true by
	/// default; callers stop processing on false.
	/// </summary>
	public static bool DoAction(CMenuItem pItem, EItemLink Link = EItemLink.e_IL_Focus, int Way = 1, CMenuItem.EFlag Flag = 0, CMenuItem pApplyOnItem = null, int StartIndex = 0)
	{
		bool ret = true;
		bool applied = false;
		int defaultSound;
		if (Flag == 0)
		{
			defaultSound = 1;
		}
		else
		{
			defaultSound = 0;
		}
		int sound = defaultSound;
		int actionIndex;
		if (pItem == null)
		{
			pItem = CMenuManagerSys.FollowLink(Link, true);
			if (pItem == null)
			{
				// A click where no item lies only requests a new focus check under the mouse.
				if (Link == EItemLink.e_IL_UnderCursor && CMenuManagerSys.m_pTopMenu != null)
				{
					CMenuManagerSys.m_MouseCheckFocus = true;
				}
				return true;
			}
		}
		else
		{
			CMenuManagerSys.FollowLink(Link, true);
			if (Link == EItemLink.e_IL_Focus)
			{
				// A focused item that can't be selected buzzes and runs nothing.
				pItem.UpdateVisibility();
				if ((pItem.m_Flag & CMenuItem.EFlag.es_Selectable) == 0)
				{
					CGameSys.PlaySound(ESound.e_Sound_MenuBuzz, false, 0, 0, -1, 0, 1f);
					return true;
				}
			}
			// Actions are evaluated in the item's own menu, unless the caller marked the current
			// menu as already set.
			if ((Flag & CMenuItem.EFlag.es_CurrentMenuSet) == 0)
			{
				if (pItem.m_Owner != null)
				{
					CMenuManagerSys.SetCurrentMenu(pItem.m_Owner);
				}
				else
				{
					CMenuManagerSys.SetCurrentMenu(CMenuManagerSys.m_pTopMenu);
				}
			}
		}
		// Keeps only the listed bits; es_CurrentMenuSet, which the list leaves out, is dropped
		// after its use above.
		Flag &= (CMenuItem.EFlag.es_Selectable | CMenuItem.EFlag.es_Apply | CMenuItem.EFlag.es_SelectLR | CMenuItem.EFlag.es_OnEnter | CMenuItem.EFlag.es_Invisible | CMenuItem.EFlag.es_Unselectable | CMenuItem.EFlag.es_Cfg | CMenuItem.EFlag.es_Update | CMenuItem.EFlag.es_Cycle | CMenuItem.EFlag.es_Help | CMenuItem.EFlag.es_Life | CMenuItem.EFlag.es_HelpBox | CMenuItem.EFlag.es_DefaultHelpMessage | CMenuItem.EFlag.es_SelectedFrom | CMenuItem.EFlag.es_Negative | CMenuItem.EFlag.es_Positive | CMenuItem.EFlag.es_Percentable | CMenuItem.EFlag.es_AbsDelta | CMenuItem.EFlag.es_OnEnterReal | CMenuItem.EFlag.es_OnExit | CMenuItem.EFlag.es_OnExitReal | CMenuItem.EFlag.es_NoSubmenuReset | CMenuItem.EFlag.es_OnEnterAlways | CMenuItem.EFlag.es_ActivatingAnother | CMenuItem.EFlag.es_NoMod | CMenuItem.EFlag.es_NoFontCopyToSubGi | CMenuItem.EFlag.es_OnRender | CMenuItem.EFlag.es_ScrollDown | CMenuItem.EFlag.es_ScrollUp | CMenuItem.EFlag.es_Floor | CMenuItem.EFlag.es_AbsoluteValue);
		CAssert.Check(pItem.m_pAction != null || pItem.m_NbAction == 0, string.Empty);
		CMenu pCurrentMenu = CMenuManagerSys.m_pCurrentMenu;
		for (actionIndex = StartIndex; actionIndex < pItem.m_NbAction; actionIndex++)
		{
			CMenuItem.SAction action = pItem.m_pAction[actionIndex];
			// An action's es_UnitTest bit must also match Flag's for the action to run.
			if ((Flag == 0 || (action.Flag & Flag) != 0) && ((action.Flag ^ Flag) & CMenuItem.EFlag.es_UnitTest) == 0)
			{
				if (action.pCfg != null)
				{
					action.pCfg.UpdateEntry();
				}
				// A forced direction also carries over to the following actions, since Way is
				// never reset.
				if ((action.Flag & CMenuItem.EFlag.es_Positive) != 0)
				{
					Way = 1;
				}
				else if ((action.Flag & CMenuItem.EFlag.es_Negative) != 0)
				{
					Way = -1;
				}
				// Exposes the running action. SwitchAction may move actionIndex or set it to -1 to
				// stop, and may change ret and sound.
				CMenuItem.m_CurrentParsedItem = pItem;
				CMenuItem.m_CurrentAction = actionIndex;
				bool suspend = CMenuManagerSys.m_pCurrent.SwitchAction(pItem, ref actionIndex, Way, ref ret, ref sound, pApplyOnItem);
				if ((action.Flag & CMenuItem.EFlag.es_Apply) != 0)
				{
					applied = true;
				}
				// Restores the current menu after each action, since an action may have switched
				// it.
				if (CMenuManagerSys.m_pCurrentMenu != pCurrentMenu)
				{
					CMenuManagerSys.SetCurrentMenu(pCurrentMenu);
				}
				if (actionIndex == -1)
				{
					break;
				}
				// A suspension is stored only while a slot is free. The slot is picked by
				// m_NbRecursFuncCall, and resuming starts after this action.
				if (suspend && CMenuManagerSys.m_NbRecursFuncCall < CMenuManagerSys.m_Suspended.Length)
				{
					CMenuManagerSys.CSuspended suspended = CMenuManagerSys.m_Suspended[CMenuManagerSys.m_NbRecursFuncCall];
					suspended.m_pItem = pItem;
					suspended.m_pApplyOnItem = pApplyOnItem;
					suspended.m_Link = Link;
					suspended.m_Way = Way;
					suspended.m_Flag = Flag;
					suspended.m_CurrentIndex = actionIndex + 1;
					break;
				}
			}
		}
		CMenuItem.m_CurrentAction = -1;
		// Any Apply action updates m_Apply's pending state. If m_Apply has actions of its own it
		// is simply marked; otherwise it is marked only when some saved config now differs from
		// its current value.
		if (applied)
		{
			if (CMenuManagerSys.m_Apply.m_NbAction != 0)
			{
				CMenuManagerSys.m_Apply.m_Flag |= CMenuItem.EFlag.es_Apply;
			}
			else
			{
				// Clears es_Apply, the one bit this list leaves out, before the comparison.
				CMenuManagerSys.m_Apply.m_Flag &= (CMenuItem.EFlag.es_Selectable | CMenuItem.EFlag.es_SelectLR | CMenuItem.EFlag.es_OnEnter | CMenuItem.EFlag.es_Invisible | CMenuItem.EFlag.es_Unselectable | CMenuItem.EFlag.es_Cfg | CMenuItem.EFlag.es_Update | CMenuItem.EFlag.es_Cycle | CMenuItem.EFlag.es_Help | CMenuItem.EFlag.es_Life | CMenuItem.EFlag.es_HelpBox | CMenuItem.EFlag.es_DefaultHelpMessage | CMenuItem.EFlag.es_SelectedFrom | CMenuItem.EFlag.es_Negative | CMenuItem.EFlag.es_Positive | CMenuItem.EFlag.es_Percentable | CMenuItem.EFlag.es_AbsDelta | CMenuItem.EFlag.es_CurrentMenuSet | CMenuItem.EFlag.es_OnEnterReal | CMenuItem.EFlag.es_OnExit | CMenuItem.EFlag.es_OnExitReal | CMenuItem.EFlag.es_NoSubmenuReset | CMenuItem.EFlag.es_OnEnterAlways | CMenuItem.EFlag.es_ActivatingAnother | CMenuItem.EFlag.es_NoMod | CMenuItem.EFlag.es_NoFontCopyToSubGi | CMenuItem.EFlag.es_OnRender | CMenuItem.EFlag.es_ScrollDown | CMenuItem.EFlag.es_ScrollUp | CMenuItem.EFlag.es_Floor | CMenuItem.EFlag.es_AbsoluteValue);
				for (int j = 0; j < CMenuManagerSys.m_NbSavedCfg; j++)
				{
					if ((CMenuManagerSys.m_SavedCfg[j].pStr != null && !CMenuManagerSys.m_SavedCfg[j].pEntry.GetString(string.Empty, false).Equals(CMenuManagerSys.m_SavedCfg[j].Text, StringComparison.OrdinalIgnoreCase)) || (CMenuManagerSys.m_SavedCfg[j].pStr == null && CMenuManagerSys.m_SavedCfg[j].Value != CMenuManagerSys.m_SavedCfg[j].pEntry.GetValue(false)))
					{
						CMenuManagerSys.m_Apply.m_Flag |= CMenuItem.EFlag.es_Apply;
						break;
					}
				}
			}
		}
		// Actions triggered by OnEnter, and silent menus, make no sound. A sound of -1 buzzes; any
		// other non-zero value plays the move sound.
		if ((Flag & CMenuItem.EFlag.es_OnEnter) == 0)
		{
			if (CMenuManagerSys.m_pTopMenu == null || (CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_SilentMode) == 0)
			{
				if (sound == -1)
				{
					CGameSys.PlaySound(ESound.e_Sound_MenuBuzz, false, 0, 0, -1, 0, 1f);
				}
				else if (sound != 0 && (Flag & CMenuItem.EFlag.es_OnEnter) == 0)
				{
					CGameSys.PlaySound(ESound.e_Sound_MenuMove, false, 0, 0, -1, 0, 1f);
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Closes every open menu. Each one is exited and unlinked from the top down, and the silent
	/// mode of any of them carries over to the final SetTopMenu(null), which also uses HandleCfg
	/// and DoExit.
	/// </summary>
	public static void ExitMenu()
	{
		CMenuManagerSys.m_FullScreen = false;
		if (CMenuManagerSys.m_pTopMenu == null)
		{
			return;
		}
		CMenuManagerSys.ESetTopMenuFlag setTopMenuFlag = CMenuManagerSys.ESetTopMenuFlag.e_STM_HandleCfg | CMenuManagerSys.ESetTopMenuFlag.e_STM_DoExit;
		while (CMenuManagerSys.m_pTopMenu.m_Next != null)
		{
			if ((CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_SilentMode) != 0)
			{
				setTopMenuFlag |= CMenuManagerSys.ESetTopMenuFlag.e_STM_SilentMode;
			}
			CMenuManagerSys.m_pTopMenu.OnExit(true);
			CMenuManagerSys.m_pTopMenu = (CMenuManagerSys.m_pTopMenu.m_Next as CMenu);
			CMenuManagerSys.m_pTopMenu.m_Prev.Remove();
		}
		CMenuManagerSys.m_pTopMenu.OnExit(true);
		CMenuManagerSys.m_pTopMenu.Remove();
		CMenuManagerSys.SetTopMenu(null, setTopMenuFlag);
	}

	/// <summary>
	/// Tells whether Button on In fires this frame: on a new press, or while held once the repeat
	/// delay has passed since m_LastInputTime. Example: a press at 10.0 fires and clears
	/// m_InRepeat; if held, it fires again at 10.4, sets m_InRepeat, and then fires every 0.1 s.
	/// </summary>
	public static bool Activated(CTooInterface In, EInButton Button)
	{
		// Buttons the interface doesn't define never fire.
		if ((int)Button >= In.m_Input.Length || In.m_Input[(int)Button] == null)
		{
			return false;
		}
		float repeatDelay = (CMenuManagerSys.m_InRepeat != (int)Button) ? 0.4f : 0.1f;
		CInputData.EDeltaState deltaState = In.GetDeltaState((int)Button);
		bool activated = false;
		int state = In.GetState((int)Button, false);
		// Keyboard buttons bound with Alt, or with Shift when m_Steam is set, fire on release
		// instead of on press. Tab pressed during the hold cancels that release and blocks the
		// button while it stays held.
		if (In.m_Type == CTooInterface.EType.e_Keyboard && (In.m_Input[(int)Button].IsUsing(KeyCode.LeftAlt) || In.m_Input[(int)Button].IsUsing(KeyCode.RightAlt) || (CGameSys.m_Steam && (In.m_Input[(int)Button].IsUsing(KeyCode.LeftShift) || In.m_Input[(int)Button].IsUsing(KeyCode.RightShift)))))
		{
			if (deltaState == CInputData.EDeltaState.es_Released)
			{
				if (!CMenuManagerSys.m_TabPressed)
				{
					activated = (CMenuManagerSys.m_LastInputTime <= CMenuManagerSys.m_LastAltTime + 0.1);
				}
				else
				{
					CMenuManagerSys.m_TabPressed = false;
				}
			}
			else if (deltaState == CInputData.EDeltaState.es_Pushed)
			{
				// The press pushes m_LastInputTime 0.5 s ahead and records that mark in
				// m_LastAltTime; the release fires only if m_LastInputTime hasn't moved more than
				// 0.1 s past the mark.
				CMenuManagerSys.m_LastInputTime = CToo.m_SystemTime + 0.5;
				CMenuManagerSys.m_LastAltTime = CMenuManagerSys.m_LastInputTime;
			}
			else if (state != 0 && CMenuManagerSys.m_TabPressed)
			{
				return false;
			}
		}
		else
		{
			activated = (deltaState == CInputData.EDeltaState.es_Pushed);
		}
		// Any held modifier stops keyboard buttons, both the press and the repeat.
		if (In.m_Type == CTooInterface.EType.e_Keyboard && CInput.m_ModifierFlag != 0)
		{
			state = 0;
			activated = false;
		}
		// While a percentable control is dragged with the mouse there is no repeat delay, so the
		// value follows the mouse every frame.
		if (CMenuManagerSys.m_MouseDrag != 0L && In == CGameSys.m_pAttachedInput[(int)EInput.e_Mouse] && CMenuManagerSys.m_MousePercent != -1f)
		{
			repeatDelay = 0f;
		}
		if (activated || (state != 0 && CToo.m_SystemTime - CMenuManagerSys.m_LastInputTime >= (double)repeatDelay))
		{
			// A repeat marks the button as repeating; a fresh press clears that mark, so the next
			// hold starts with the long delay again.
			if (!activated)
			{
				CMenuManagerSys.m_InRepeat = (int)Button;
			}
			else
			{
				CMenuManagerSys.m_InRepeat = -1;
			}
			CMenuManagerSys.m_LastInputTime = CToo.m_SystemTime;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Builds m_Resolution and m_CleanedResolution once. A first pass counts modes that differ from
	/// the previous entry in width, height or refresh rate; a second pass fills the arrays and
	/// picks the mode nearest the current screen. Only adjacent duplicates are merged.
	/// </summary>
	private static void InitScreenResolutions()
	{
		if (CMenuManagerSys.m_Resolution == null)
		{
			int bestMode = 0;
			int bestDistance = -1;
			Resolution[] resolutions = Screen.resolutions;
			for (int pass = 0; pass < 2; pass++)
			{
				int count = 0;
				for (int j = 0; j < resolutions.Length; j++)
				{
					bool isNew = j == 0 || resolutions[j].width != resolutions[j - 1].width || resolutions[j].height != resolutions[j - 1].height || resolutions[j].refreshRate != resolutions[j - 1].refreshRate;
					if (isNew)
					{
						if (pass == 1)
						{
							CMenuManagerSys.m_Resolution[count] = resolutions[j].ToString();
							CMenuManagerSys.m_CleanedResolution[count] = resolutions[j];
							// The distance weights the refresh-rate difference ten times. Example
							// for a 1920x1080 screen at 60 Hz: 1920x1080 at 59 Hz scores 10, and
							// 1280x720 at 60 Hz scores 640² + 360² = 539200.
							int distance = CMath.SquaredI(resolutions[j].width - Screen.width) + CMath.SquaredI(resolutions[j].height - Screen.height) + CMath.SquaredI(resolutions[j].refreshRate - Screen.currentResolution.refreshRate) * 10;
							if (bestDistance < 0 || distance < bestDistance)
							{
								bestMode = count;
								bestDistance = distance;
							}
						}
						count++;
					}
				}
				if (pass == 0)
				{
					CMenuManagerSys.m_Resolution = new string[count];
					CMenuManagerSys.m_CleanedResolution = new Resolution[count];
				}
			}
			CMenuManagerSys.m_CurrentVideoMode = bestMode;
		}
	}

	/// <summary>
	/// Opens a menu by name with five parameters. The first menu opened is marked in-game. If the
	/// menu is already on top, OnEnter runs again with the new parameters instead. Returns false
	/// when the name is unknown or when SetTopMenu leaves no menu open.
	/// </summary>
	public static bool OpenMenu(string Name, float Param0 = 0f, float Param1 = 0f, float Param2 = 0f, float Param3 = 0f, float Param4 = 0f, CMenuManagerSys.ESetTopMenuFlag Flag = (CMenuManagerSys.ESetTopMenuFlag.e_STM_In | CMenuManagerSys.ESetTopMenuFlag.e_STM_HandleCfg | CMenuManagerSys.ESetTopMenuFlag.e_STM_DoExit))
	{
		CMenu menu = CMenuManagerSys.GetMenu(Name);
		if (menu == null)
		{
			return false;
		}
		bool result = true;
		menu.SetParamSet();
		menu.m_ParamSet.SetValue(0, (double)Param0);
		menu.m_ParamSet.SetValue(1, (double)Param1);
		menu.m_ParamSet.SetValue(2, (double)Param2);
		menu.m_ParamSet.SetValue(3, (double)Param3);
		menu.m_ParamSet.SetValue(4, (double)Param4);
		if (menu != CMenuManagerSys.m_pTopMenu)
		{
			bool noTopMenu = CMenuManagerSys.m_pTopMenu == null;
			if (noTopMenu)
			{
				menu.m_Flag |= (CMenu.EFlag.es_InGame | CMenu.EFlag.es_AutoInGame);
			}
			else if ((menu.m_Flag & CMenu.EFlag.es_AutoInGame) != 0)
			{
				menu.m_Flag &= (CMenu.EFlag)(-3);
			}
			result = CMenuManagerSys.SetTopMenu(menu, Flag);
		}
		else
		{
			menu.OnEnter(false);
		}
		return result;
	}

	/// <summary>
	/// Empties the help box and forgets it; used whenever the top menu changes.
	/// </summary>
	private static void ClearTooltip()
	{
		if (CMenuManagerSys.m_pHelpBox != null)
		{
			CMenuManagerSys.m_pHelpBox.ClearHelpText();
			CMenuManagerSys.m_pHelpBox = null;
		}
	}

	/// <summary>
	/// Makes pMenu the top menu, or closes the menu system when pMenu is null. The order matters.
	/// First the new menu is linked in front of the old top, the music is chosen, the old top may
	/// get OnExit, and game time is paused or restored. Only then is the top switched, configs
	/// saved (with HandleCfg), OnEnter run, one render pass made and the focus selected. Returns
	/// true when a menu remains on top.
	/// </summary>
	public static bool SetTopMenu(CMenu pMenu, CMenuManagerSys.ESetTopMenuFlag Flag = (CMenuManagerSys.ESetTopMenuFlag.e_STM_In | CMenuManagerSys.ESetTopMenuFlag.e_STM_HandleCfg | CMenuManagerSys.ESetTopMenuFlag.e_STM_DoExit))
	{
		CMenuManagerSys.m_SettingTopMenu = true;
		CMenuManagerSys.SetSysCursor(CMenuManagerSys.ESystemCursor.e_OutsideGameWindow, false);
		CMenuManagerSys.ClearTooltip();
		// A menu already in the stack (m_Prev set) keeps its place; a detached menu is inserted in
		// front of the old top, so m_Next leads down the stack.
		if (pMenu != null && pMenu != CMenuManagerSys.m_pTopMenu)
		{
			CAssert.Check(pMenu != CMenuManagerSys.m_pTopMenu, string.Empty);
			pMenu.Remove();
			if (CMenuManagerSys.m_pTopMenu != null)
			{
				if (pMenu.m_Prev == null)
				{
					CAssert.Check(pMenu.m_Next == null, string.Empty);
					pMenu.AddBefore(CMenuManagerSys.m_pTopMenu);
				}
				// With es_RantPrevious, the new menu takes es_NoRant from the menu below it.
				if ((pMenu.m_Flag & CMenu.EFlag.es_RantPrevious) != 0)
				{
					pMenu.m_Flag &= (CMenu.EFlag)(-2);
					pMenu.m_Flag |= (CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_NoRant);
				}
			}
			else if ((pMenu.m_Flag & CMenu.EFlag.es_InGame) == 0)
			{
				CAssert.Check(pMenu.m_Prev == null, string.Empty);
				CAssert.Check(pMenu.m_Next == null, string.Empty);
			}
		}
		if (pMenu != null)
		{
			EMusic music = EMusic.e_None;
			bool restart = false;
			// Music choice. In-game menus use their own music, restarted, or else the in-game menu
			// music. Other menus get the in-game menu music when opened over an in-game menu with
			// music of its own. Otherwise they use their own music when set, or fall back to menu
			// music, or to the hiscore music when opened over another menu while the in-game menu
			// music plays.
			if ((pMenu.m_Flag & CMenu.EFlag.es_InGame) != 0)
			{
				if (pMenu.m_Music == EMusic.e_Auto)
				{
					music = EMusic.e_Music_MenuInGame;
				}
				else
				{
					music = pMenu.m_Music;
					restart = true;
				}
			}
			else if (CMenuManagerSys.m_pTopMenu != null && (CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_InGame) != 0 && CMenuManagerSys.m_pTopMenu.m_Music != EMusic.e_Auto && pMenu.m_Music == EMusic.e_Auto)
			{
				music = EMusic.e_Music_MenuInGame;
			}
			else if (pMenu.m_Music != EMusic.e_Auto)
			{
				music = pMenu.m_Music;
			}
			else
			{
				music = ((CGameSys.m_CurrentMusic != EMusic.e_Music_MenuInGame || CMenuManagerSys.m_pTopMenu == null || pMenu == CMenuManagerSys.m_pTopMenu) ? EMusic.e_Music_Menu : EMusic.e_Music_MenuHiscore);
			}
			if (CGameSys.m_CurrentMusic != music)
			{
				CGameSys.PlayMusic(music, restart);
			}
		}
		if (CMenuManagerSys.m_pTopMenu != null)
		{
			if ((Flag & CMenuManagerSys.ESetTopMenuFlag.e_STM_DoExit) != 0)
			{
				CMenuManagerSys.m_pTopMenu.OnExit(false);
			}
		}
		else
		{
			CGameSys.SetJoyDeadZone(CMenuManagerSys.m_JoyDeadZone);
		}
		// Opening the first menu records whether it is in-game, marks the game's menu state as
		// running, mutes input for 0.5 s and flushes pending input.
		if (CMenuManagerSys.m_pTopMenu == null)
		{
			CToo.m_Ini.SetValue("Menu", "InGame", pMenu == null || (pMenu.m_Flag & CMenu.EFlag.es_InGame) != 0);
			CMenuManagerSys.m_ExitFromLastOnEnter = false;
			CGameSys.m_Menu = EMenuState.e_Running;
			CMenuManagerSys.m_LastInputTime = CToo.m_SystemTime + 0.5;
			CGameSys.ProcessAllInput(false);
		}
		// When the old top lets the game run, or there is no old top, the time scale is saved and
		// set to 0. After the switch, a new top that runs the game, or no top at all, gets the
		// scale back unless the game is paused. Example: opening a menu without es_RunGame during
		// play stores scale 1 and leaves 0; closing the last menu later restores 1.
		if (CMenuManagerSys.m_pTopMenu == null || CMenuManagerSys.RunGame())
		{
			if (CGameSys.m_TimeScale != 0f)
			{
				CMenuManagerSys.m_TimeScaleBak = CGameSys.m_TimeScale;
				CGameSys.m_TimeScale = 0f;
			}
		}
		// Decided before the switch: an entering or silent old top, or the silent flag, keeps the
		// In sound quiet.
		bool silent = CMenuManagerSys.m_pTopMenu != null && (CMenuManagerSys.m_pTopMenu.m_Flag & (CMenu.EFlag.es_Entering | CMenu.EFlag.es_SilentMode)) != 0 || (Flag & CMenuManagerSys.ESetTopMenuFlag.e_STM_SilentMode) != 0;
		CMenuManagerSys.m_pTopMenu = pMenu;
		CMenuManagerSys.SetCurrentMenu(CMenuManagerSys.m_pTopMenu);
		CMenuManagerSys.m_InRepeat = -1;
		CMenuManagerSys.m_MouseRelativePos = 0;
		CMenuManagerSys.m_TopMenuJustSet = 2;
		// Clears the pending-Apply bit for the new menu.
		CMenuManagerSys.m_Apply.m_Flag &= (CMenuItem.EFlag.es_Selectable | CMenuItem.EFlag.es_SelectLR | CMenuItem.EFlag.es_OnEnter | CMenuItem.EFlag.es_Invisible | CMenuItem.EFlag.es_Unselectable | CMenuItem.EFlag.es_Cfg | CMenuItem.EFlag.es_Update | CMenuItem.EFlag.es_Cycle | CMenuItem.EFlag.es_Help | CMenuItem.EFlag.es_Life | CMenuItem.EFlag.es_HelpBox | CMenuItem.EFlag.es_DefaultHelpMessage | CMenuItem.EFlag.es_SelectedFrom | CMenuItem.EFlag.es_Negative | CMenuItem.EFlag.es_Positive | CMenuItem.EFlag.es_Percentable | CMenuItem.EFlag.es_AbsDelta | CMenuItem.EFlag.es_CurrentMenuSet | CMenuItem.EFlag.es_OnEnterReal | CMenuItem.EFlag.es_OnExit | CMenuItem.EFlag.es_OnExitReal | CMenuItem.EFlag.es_NoSubmenuReset | CMenuItem.EFlag.es_OnEnterAlways | CMenuItem.EFlag.es_ActivatingAnother | CMenuItem.EFlag.es_NoMod | CMenuItem.EFlag.es_NoFontCopyToSubGi | CMenuItem.EFlag.es_OnRender | CMenuItem.EFlag.es_ScrollDown | CMenuItem.EFlag.es_ScrollUp | CMenuItem.EFlag.es_Floor | CMenuItem.EFlag.es_AbsoluteValue);
		if ((Flag & CMenuManagerSys.ESetTopMenuFlag.e_STM_In) != 0 && !silent)
		{
			CGameSys.PlaySound(ESound.e_Sound_MenuIn, false, 0, 0, -1, 0, 1f);
		}
		if (CMenuManagerSys.m_pTopMenu == null || CMenuManagerSys.RunGame())
		{
			CMenuManagerSys.m_Inactivity = 0;
			CGameSys.m_TimeScale = ((!CGameSys.m_Pause) ? CMenuManagerSys.m_TimeScaleBak : 0f);
		}
		if (CMenuManagerSys.m_pTopMenu == null)
		{
			CGameSys.SetJoyDeadZone(-1f);
			CMenuManagerSys.m_SettingTopMenu = false;
			return false;
		}
		CGui.LockCursor(false);
		if ((Flag & CMenuManagerSys.ESetTopMenuFlag.e_STM_InGame) != 0)
		{
			CMenuManagerSys.m_pTopMenu.m_Flag |= CMenu.EFlag.es_InGame;
		}
		CMenu menu;
		// Finds the first in-game menu down the stack, or else the bottom menu, to set m_InGame.
		for (menu = CMenuManagerSys.m_pTopMenu; menu.m_Next != null && (menu.m_Flag & CMenu.EFlag.es_InGame) == 0; menu = (menu.m_Next as CMenu))
		{
		}
		CMenuManagerSys.m_InGame = ((menu.m_Flag & CMenu.EFlag.es_InGame) != 0);
		// Leaving the game for a menu closes the demo once and starts the inactivity counter.
		if (!CMenuManagerSys.m_InGame && CMenuManagerSys.m_Inactivity == 0)
		{
			CGameSys.m_pCurrent.DemoClose();
			CMenuManagerSys.m_Inactivity = 1;
		}
		CMenuManagerSys.m_InRepeat = -1;
		CMenuManagerSys.m_LastInputTime = CToo.m_SystemTime;
		CMenuManagerSys.m_MenuEnterTime = CToo.m_Time;
		CMenuManagerSys.m_pFocusMenu = CMenuManagerSys.m_pTopMenu;
		CMenuManagerSys.m_pTopMenu.m_pMenuBackLink[0] = null;
		// Restores the focus from the stored focus links. Each submenu on the path gets a back
		// link, and the item's m_pSubMenu is cleared so that SelectItem and SaveCfg resolve it
		// again by name.
		CMenuItem item;
		for (;;)
		{
			item = CMenuManagerSys.m_pFocusMenu.m_pItemLink[0];
			if (item == null || item.m_pSubMenu == null)
			{
				break;
			}
			item.m_pSubMenu.m_pMenuBackLink[0] = CMenuManagerSys.m_pFocusMenu;
			CMenuManagerSys.m_pFocusMenu = item.m_pSubMenu;
			item.m_pSubMenu = null;
		}
		CMenuManagerSys.m_pFocusItem = item;
		CMenuManagerSys.FocusedItemChanged();
		CMenuManagerSys.m_pTopMenu.m_pItemLink[4] = null;
		// Snapshots every Apply config in the menu tree so a cancel can restore them; the links
		// that SaveCfg rebuilds start empty.
		if ((Flag & CMenuManagerSys.ESetTopMenuFlag.e_STM_HandleCfg) != 0)
		{
			CMenuManagerSys.m_pTopMenu.m_pMenuBackLink[1] = null;
			CMenuManagerSys.m_pTopMenu.m_pItemLink[1] = null;
			CMenuManagerSys.SaveCfg(CMenuManagerSys.m_pTopMenu, true);
		}
		// OnEnter may open another menu; in that case this call stops here and reports whether a
		// menu is open.
		CMenuManagerSys.m_pTopMenu.OnEnter(false);
		if (CMenuManagerSys.m_pTopMenu != pMenu)
		{
			CMenuManagerSys.m_SettingTopMenu = false;
			return CMenuManagerSys.m_pTopMenu != null;
		}
		// One render pass, flagged as rendering, runs before the focus is chosen; it too may
		// change the top menu.
		bool rendering = CMenuManagerSys.m_Rendering;
		CMenuManagerSys.m_Rendering = true;
		CMenuManagerSys.m_pTopMenu.Render(new Vector2(0f, 0f), true, false, false);
		CMenuManagerSys.m_Rendering = rendering;
		if (CMenuManagerSys.m_pTopMenu != pMenu)
		{
			CMenuManagerSys.m_SettingTopMenu = false;
			return CMenuManagerSys.m_pTopMenu != null;
		}
		// Checks the focus with Delta 0, which moves it to a selectable item.
		CMenuManagerSys.SelectItem(0);
		CMenuManagerSys.m_pTopMenu.SetBackground3d(0, false);
		if (CMenuManagerSys.m_pTopMenu.m_BackgroundScene != null)
		{
			CGameSys.m_pCurrent.LoadScene(CMenuManagerSys.m_pTopMenu.m_BackgroundScene);
		}
		CMenuManagerSys.m_SettingTopMenu = false;
		// Drops the parameter backups that refer to the new top menu.
		for (int i = 0; i < CMenuManagerSys.m_NbRecursFuncCall; i++)
		{
			if (CMenuManagerSys.m_MenuParamFuncBak[i].m_Menu == CMenuManagerSys.m_pTopMenu)
			{
				CMenuManagerSys.m_MenuParamFuncBak[i].m_Menu = null;
			}
		}
		return true;
	}

	/// <summary>
	/// Routes a write to a two-character entry with no section into the current menu's parameters,
	/// indexed by the entry's second character. Example: a name whose second character is '3'
	/// writes parameter 2. Other characters, or indices at or beyond es_NbParam, are ignored.
	/// </summary>
	public static void CheckCurrentMenuParam(CTooIni.CEntry pEntry, string Str, float f = 0f)
	{
		if (pEntry.m_Section == null && CMenuManagerSys.m_pCurrentMenu != null && pEntry.m_Name.Length == 2)
		{
			int index = pEntry.m_Name[1] - '1';
			if (index >= 0 && index < CMenu.es_NbParam)
			{
				if (Str != null)
				{
					CMenuManagerSys.m_pCurrentMenu.m_ParamSet.SetValue(index, Str);
				}
				else
				{
					CMenuManagerSys.m_pCurrentMenu.m_ParamSet.SetValue(index, (double)f);
				}
			}
		}
	}

	/// <summary>
	/// Makes pMenu current and binds the five runtime variables to its first five parameters, or
	/// sets them to 0 when there is no menu. The binding is skipped until Init has created the
	/// variables; Global.Def must define exactly five. Always returns true.
	/// </summary>
	public static bool SetCurrentMenu(CMenu pMenu)
	{
		CMenuManagerSys.m_pCurrentMenu = pMenu;
		if (pMenu != null)
		{
			pMenu.SetParamSet();
		}
		if (CMenu.m_NbVariableRT >= 5)
		{
			for (int i = 0; i < 5; i++)
			{
				if (pMenu != null)
				{
					CMenu.m_VariableRT[i].Entry.SetBasics(pMenu.m_ParamSet.m_Param[i]);
				}
				else
				{
					CMenu.m_VariableRT[i].Entry.SetValue(0.0);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Records the current value of every Apply+Cfg action in pMenu and, recursively, in its
	/// submenus; First empties the list. String entries keep their text, others their number.
	/// m_pMenuBackLink[1] chains each submenu to the menu that holds it. A submenu already on that
	/// chain is logged as a recursion and makes the game exit with an error status.
	/// </summary>
	public static void SaveCfg(CMenu pMenu, bool First = true)
	{
		if (First)
		{
			CMenuManagerSys.m_NbSavedCfg = 0;
		}
		for (int i = 0; i < pMenu.m_NbItem; i++)
		{
			CMenuItem item = pMenu.m_pItem[i];
			for (int j = 0; j < item.m_NbAction; j++)
			{
				CMenuItem.SAction action = item.m_pAction[j];
				if ((action.Flag & CMenuItem.EFlag.es_Apply) != 0 && (action.Flag & CMenuItem.EFlag.es_Cfg) != 0)
				{
					CAssert.Check(CMenuManagerSys.m_NbSavedCfg < CMenuManagerSys.es_MaxSavedCfg, string.Empty);
					CMenuManagerSys.m_SavedCfg[CMenuManagerSys.m_NbSavedCfg].pEntry = action.pCfg.m_pEntry;
					CMenuManagerSys.m_SavedCfg[CMenuManagerSys.m_NbSavedCfg].pStr = action.pCfg.m_pEntry.m_Value;
					if (CMenuManagerSys.m_SavedCfg[CMenuManagerSys.m_NbSavedCfg].pStr != null)
					{
						CMenuManagerSys.m_SavedCfg[CMenuManagerSys.m_NbSavedCfg].Text = action.pCfg.m_pEntry.m_Value;
					}
					else
					{
						CMenuManagerSys.m_SavedCfg[CMenuManagerSys.m_NbSavedCfg].Value = action.pCfg.GetValue(-1);
					}
					CMenuManagerSys.m_NbSavedCfg++;
				}
			}
			if (item.m_Type == CMenuItem.EType.e_SubMenu)
			{
				// Submenu items are resolved again by name from config parameter 0 on every call.
				item.m_pSubMenu = CMenuManagerSys.GetMenu(item.m_pCfg.GetString(0));
			}
			if (item.m_pSubMenu != null)
			{
				item.m_pSubMenu.m_pMenuBackLink[1] = pMenu;
				pMenu.m_pItemLink[1] = item;
				CMenu menu = pMenu;
				do
				{
					if (item.m_pSubMenu == menu)
					{
						Debug.LogWarningFormat("Error: recursion detected in Menus !!! (submenu: '{0}', in menu: '{1}')\n", new object[]
						{
							menu.m_Name,
							pMenu.m_Name
						});
						CGameSys.m_pCurrent.Exit(EStatus.GENERIC_ERR);
					}
					menu = menu.m_pMenuBackLink[1];
				}
				while (menu != null);
				CMenuManagerSys.SaveCfg(item.m_pSubMenu, false);
			}
		}
	}

	/// <summary>
	/// Writes every saved value back, then empties the list. If a string entry's value no longer
	/// starts with the saved text after SetValue, an assert fires and the text is set directly.
	/// </summary>
	public static void RestoreCfg()
	{
		for (int i = 0; i < CMenuManagerSys.m_NbSavedCfg; i++)
		{
			if (CMenuManagerSys.m_SavedCfg[i].pStr != null)
			{
				CMenuManagerSys.m_SavedCfg[i].pEntry.SetValue(CMenuManagerSys.m_SavedCfg[i].pStr);
				if (!CToo.StartsWith(CMenuManagerSys.m_SavedCfg[i].pEntry.m_Value, CMenuManagerSys.m_SavedCfg[i].Text, 0))
				{
					CAssert.Check(false, string.Empty);
					CMenuManagerSys.m_SavedCfg[i].pEntry.m_Value = CMenuManagerSys.m_SavedCfg[i].Text;
				}
			}
			else
			{
				CMenuManagerSys.m_SavedCfg[i].pEntry.SetValue(CMenuManagerSys.m_SavedCfg[i].Value);
			}
		}
		CMenuManagerSys.m_NbSavedCfg = 0;
	}

	/// <summary>
	/// Binds a key description to a keyboard entry. For section names that end in a digit,
	/// StringKey2Ini looks for the entry that already uses Value, trying up to three key sections
	/// in turn; that entry takes this entry's old string, so the two swap. The input system is
	/// rebuilt right away unless an Apply is pending or Update is false.
	/// </summary>
	public static void SetKeyCfg(CTooIni.CEntry pEntry, string Value, bool Update)
	{
		string section = pEntry.m_Section.m_Name;
		int length = section.Length;
		bool endsWithDigit = length > 0 && section[length - 1] >= '0' && section[length - 1] <= '9';
		if (endsWithDigit)
		{
			char keyboardChar = section[length - 1];
			for (int i = 0; i < 3; i++)
			{
				string iniName = CGameSys.StringKey2Ini(section, pEntry.m_Name, Value);
				if (iniName != null)
				{
					// In the first section, finding this same entry means no swap is needed.
					if (i > 0 || !iniName.Equals(pEntry.m_Name, StringComparison.OrdinalIgnoreCase))
					{
						CToo.m_Ini.SetValue(section, iniName, pEntry.GetString(string.Empty, false));
					}
					break;
				}
				// Next section to try: digit '1' moves to "KeysN2", '2' wraps to "Keys0", and '0'
				// moves to "KeysN1".
				keyboardChar++;
				if (keyboardChar > '2')
				{
					keyboardChar = '0';
				}
				switch (keyboardChar)
				{
				case '0':
					section = "Keys0";
					break;
				case '1':
					section = "KeysN1";
					break;
				case '2':
					section = "KeysN2";
					break;
				}
			}
		}
		pEntry.SetValue(Value);
		if ((CMenuManagerSys.m_Apply.m_Flag & CMenuItem.EFlag.es_Apply) == 0 && Update)
		{
			CGameSys.m_pCurrent.InitInterface();
			CGameSys.ProcessAllInput(false);
		}
	}

	/// <summary>
	/// Joystick counterpart of SetKeyCfg; it checks only the entry's own section.
	/// </summary>
	public static void SetJoyCfg(CTooIni.CEntry pEntry, string Value, bool Update)
	{
		string section = pEntry.m_Section.m_Name;
		string iniName = CGameSys.StringJoy2Ini(section, pEntry.m_Name, Value, null);
		if (iniName != null && !iniName.Equals(pEntry.m_Name, StringComparison.OrdinalIgnoreCase))
		{
			CToo.m_Ini.SetValue(section, iniName, pEntry.GetString(string.Empty, false));
		}
		pEntry.SetValue(Value);
		if ((CMenuManagerSys.m_Apply.m_Flag & CMenuItem.EFlag.es_Apply) == 0 && Update)
		{
			CGameSys.m_pCurrent.InitInterface();
			CGameSys.ProcessAllInput(false);
		}
	}

	/// <summary>
	/// Stores the mode index chosen at startup as [VideoMode]CurrentMode; the action argument is
	/// not used.
	/// </summary>
	public static void FindBestVideoMode(CMenuItem.SAction pAction = null)
	{
		CToo.m_Ini.SetValue("VideoMode", "CurrentMode", (double)CMenuManagerSys.m_CurrentVideoMode);
	}

	/// <summary>
	/// Starts editing a config as text. Parameter 0 of the action config gives the maximum length.
	/// An e_EditCfg action starts from the current value and may name the edit menu in parameter 1
	/// (default "TextCfg"); other actions start empty. With "#None" the text is edited in place;
	/// otherwise the edit menu opens and its "Edit" item is focused and used for display.
	/// [Intern]EditResult starts at 0. Always returns true; a missing menu or item just means
	/// editing doesn't start.
	/// </summary>
	public static bool TextInput(CMenuItem pItem, CMenuItem.SAction Action)
	{
		CMenu menu = null;
		string menuName = "TextCfg";
		CMenuManagerSys.m_TextInputBack = null;
		CMenuManagerSys.m_TextInputItem = pItem;
		CMenuManagerSys.m_TextInputDoMenuBack = false;
		CMenuManagerSys.m_TextInputAction = Action;
		CToo.m_Ini.SetValue("Intern", "EditResult", 0.0);
		CMenuManagerSys.m_TextInputMaxChar = Action.pCfg.GetInt(0);
		if (Action.Action == CMenuItem.EAction.e_EditCfg)
		{
			CMenuManagerSys.m_EditText = Action.pCfg.GetString(-1);
			if (Action.pCfg.m_NbParam > 1)
			{
				menuName = Action.pCfg.GetString(1);
			}
		}
		else
		{
			CMenuManagerSys.m_EditText = string.Empty;
		}
		CMenuManagerSys.m_TextInputBack = Action.pCfg.m_pEntry.m_Value;
		if (!menuName.Equals("#None", StringComparison.OrdinalIgnoreCase))
		{
			CAssert.Check(CMenuManagerSys.m_InProcess, string.Empty);
			CMenuManagerSys.m_TextInputDoMenuBack = true;
			menu = CMenuManagerSys.GetMenu(menuName);
			if (menu == null)
			{
				Debug.LogWarningFormat("Warning: needed Menu '{0}' doesn't exist (in {1}/{2:D})\n", new object[]
				{
					menuName,
					CMenuManagerSys.m_pCurrentMenu.m_Name,
					CMenuManagerSys.m_pCurrentMenu.m_FocusItemNum + 1
				});
				return true;
			}
			if (menu.m_NbItem == 0 || !CMenuManagerSys.SetTopMenu(menu, CMenuManagerSys.ESetTopMenuFlag.e_STM_In | CMenuManagerSys.ESetTopMenuFlag.e_STM_DoExit))
			{
				return true;
			}
			CMenuManagerSys.m_TextInputItem = menu.GetItem("Edit", false, false);
			if (CMenuManagerSys.m_TextInputItem == null)
			{
				Debug.LogWarningFormat("Warning: needed item 'Edit' doesn't exist (in Menu {0}/{1:D})\n", new object[]
				{
					CMenuManagerSys.m_pCurrentMenu.m_Name,
					CMenuManagerSys.m_pCurrentMenu.m_FocusItemNum + 1
				});
				return true;
			}
			menu.m_pItemLink[1] = CMenuManagerSys.m_TextInputItem;
			CMenuManagerSys.MatchItemLink(EItemLink.e_IL_Focus, true, EItemLink.e_IL_Current);
			CAssert.Check(CMenuManagerSys.m_pFocusItem == CMenuManagerSys.m_TextInputItem, string.Empty);
			CAssert.Check(menu.m_pItemLink[0] == CMenuManagerSys.m_TextInputItem, string.Empty);
			CMenuManagerSys.m_TextInputItem.m_gi.m_InternalText = CMenuManagerSys.m_EditText;
			CMenuManagerSys.m_TextInputItem.m_gi.m_pText = null;
		}
		else
		{
			// Without an edit menu, the entry shows the edit text at once, and GuiTextInput then
			// writes each change straight into the entry.
			Action.pCfg.SetString(CMenuManagerSys.m_EditText, -1, false);
		}
		CMenuManagerSys.m_InTextInput = true;
		CMenuManagerSys.m_TextInputGiveFocus = true;
		CMenuManagerSys.m_TextInputDone = false;
		CMenuManagerSys.m_LastKeyDownForTextInput = KeyCode.None;
		CMenuManagerSys.m_TextInputEscapePressed = false;
		CMenuManagerSys.m_TextInputGi = CMenuManagerSys.m_TextInputItem.m_gi;
		// Clears the input axes so the key that started editing isn't read again.
		Input.ResetInputAxes();
		CMenuManagerSys.m_TextInputStartTime = CToo.m_SystemTime;
		return true;
	}

	/// <summary>
	/// Runs every frame during editing, called from ProcessSub. Escape or the mouse back button
	/// cancels. When editing is done, [Intern]EditResult gets -1 for cancel, 2 for an empty text, 0
	/// for an unchanged text, or 1 for a new value, which is then stored. Editing then stops, and
	/// an edit menu is popped without restoring configs. Returns false only when that MenuBack
	/// returns false.
	/// </summary>
	public static bool TextInputing()
	{
		if (CMenuManagerSys.m_ManualTextInputStop)
		{
			return true;
		}
		bool ret = true;
		bool cancelled = false;
		if (CMenuManagerSys.m_EscPressed || CMenuManagerSys.Activated(CGameSys.m_pAttachedInput[(int)EInput.e_Mouse], EInButton.e_MenuBack))
		{
			cancelled = true;
			CMenuManagerSys.m_TextInputDone = true;
		}
		if (!CMenuManagerSys.m_TextInputDone)
		{
			return ret;
		}
		if (cancelled)
		{
			CToo.m_Ini.SetValue("Intern", "EditResult", -1.0);
			if (!CMenuManagerSys.m_TextInputDoMenuBack)
			{
				// Without an edit menu the entry was changed live, so a cancel puts the old value
				// back.
				CMenuManagerSys.m_TextInputAction.pCfg.m_pEntry.SetValue(CMenuManagerSys.m_TextInputBack);
			}
		}
		else if (CMenuManagerSys.m_EditText.Length == 0)
		{
			CToo.m_Ini.SetValue("Intern", "EditResult", 2.0);
		}
		else if (CMenuManagerSys.m_TextInputBack != null && CMenuManagerSys.m_EditText == CMenuManagerSys.m_TextInputBack)
		{
			CToo.m_Ini.SetValue("Intern", "EditResult", 0.0);
		}
		else
		{
			CToo.m_Ini.SetValue("Intern", "EditResult", 1.0);
			CMenuManagerSys.m_TextInputAction.pCfg.SetString(CMenuManagerSys.GetIniText(CMenuManagerSys.m_EditText), -1, false);
		}
		CMenuManagerSys.StopTextInput();
		if (CMenuManagerSys.m_TextInputDoMenuBack)
		{
			ret &= CMenuManagerSys.MenuBack(false, false);
		}
		return ret;
	}

	public static void StopTextInput()
	{
		CMenuManagerSys.m_HideMouse = false;
		CMenuManagerSys.m_MouseBlockedToConfigureInput = false;
		CMenuManagerSys.m_InTextInput = false;
		CMenuManagerSys.m_TextInputItem = null;
		CMenuManagerSys.m_TextInputGi = null;
		CMenuManagerSys.m_ManualTextInputStop = false;
	}

	/// <summary>
	/// Picks the file base name next to pCurrent among files matching pFilter, in case-insensitive
	/// order. Way 0 keeps pCurrent if it exists and otherwise takes the first name; -1 and 1 take
	/// the nearest name below or above. At either end it returns pDefault when one is given, or
	/// else wraps around; starting from pDefault it enters at the last name (going back) or the
	/// first. Example: with a, b, c, current b and Way 1 give c, and from c the result is pDefault
	/// or a. With no files, pCurrent comes back.
	/// </summary>
	public static string CycleFile(string pFilter, string pCurrent, int Way, string pDefault, bool ProfileFile = false)
	{
		string first = string.Empty;
		string last = string.Empty;
		string found = string.Empty;
		if (ProfileFile)
		{
			pFilter = CGameSys.m_Profile + pFilter;
		}
		// Splits the filter into a folder and a pattern.
		string folder = CTooFile.PutName(pFilter, string.Empty);
		pFilter = CTooFile.GetName(pFilter);
		string[] files = CTooFile.FindFilesDirect(folder, pFilter, true, false, true);
		foreach (string file in files)
		{
			string name = CTooFile.PutExt(file, string.Empty);
			if (first.Length == 0)
			{
				first = name;
				last = name;
			}
			else if (string.Compare(name, first, StringComparison.OrdinalIgnoreCase) < 0)
			{
				first = name;
			}
			else if (string.Compare(name, last, StringComparison.OrdinalIgnoreCase) > 0)
			{
				last = name;
			}
			if (Way == 0)
			{
				if (name.Equals(pCurrent, StringComparison.OrdinalIgnoreCase))
				{
					found = name;
				}
			}
			else if (Way == -1)
			{
				if (string.Compare(name, pCurrent, StringComparison.OrdinalIgnoreCase) < 0)
				{
					if (found.Length == 0 || string.Compare(name, found, StringComparison.OrdinalIgnoreCase) > 0)
					{
						found = name;
					}
				}
			}
			else if (string.Compare(name, pCurrent, StringComparison.OrdinalIgnoreCase) > 0 && (found.Length == 0 || string.Compare(name, found, StringComparison.OrdinalIgnoreCase) < 0))
			{
				found = name;
			}
		}
		if (first.Length == 0)
		{
			return pCurrent;
		}
		if (Way == 0 && found.Length == 0)
		{
			CMenuManagerSys.m_EditText = first;
			return CMenuManagerSys.m_EditText;
		}
		if (pDefault != null && pCurrent.Equals(pDefault, StringComparison.OrdinalIgnoreCase))
		{
			if (Way == -1)
			{
				CMenuManagerSys.m_EditText = last;
			}
			else
			{
				CMenuManagerSys.m_EditText = first;
			}
			return CMenuManagerSys.m_EditText;
		}
		if ((pCurrent.Equals(first, StringComparison.OrdinalIgnoreCase) && Way == -1) || (pCurrent.Equals(last, StringComparison.OrdinalIgnoreCase) && Way == 1))
		{
			if (pDefault != null)
			{
				return pDefault;
			}
			if (Way == -1)
			{
				CMenuManagerSys.m_EditText = last;
			}
			else
			{
				CMenuManagerSys.m_EditText = first;
			}
			return CMenuManagerSys.m_EditText;
		}
		else
		{
			CMenuManagerSys.m_EditText = found;
			return CMenuManagerSys.m_EditText;
		}
	}

	/// <summary>
	/// Handles a back request. It runs the menu's default-back item when one is linked and visible.
	/// Without such an item, only Escape on the main menu backs out, restoring configs; anywhere
	/// else nothing happens. Returns false when the caller should stop, and then also clears
	/// m_InProcess.
	/// </summary>
	public static bool DefaultBack(bool FromEsc = false)
	{
		CMenuItem item = CMenuManagerSys.FollowLink(EItemLink.e_IL_DefaultBack, false);
		if (item != null)
		{
			if ((item.m_Flag & CMenuItem.EFlag.es_Invisible) != 0)
			{
				return true;
			}
			if (!CMenuManagerSys.DoAction(null, EItemLink.e_IL_DefaultBack, 1, 0, null, 0))
			{
				CMenuManagerSys.m_InProcess = false;
				return false;
			}
		}
		else if (FromEsc && CMenuManagerSys.m_pTopMenu.m_Name.Equals(CMenuManagerSys.m_MainMenu, StringComparison.OrdinalIgnoreCase) && !CMenuManagerSys.MenuBack(true, true))
		{
			CMenuManagerSys.m_InProcess = false;
			return false;
		}
		return true;
	}

	public static bool IsTopMenu(string Name)
	{
		return CMenuManagerSys.m_pTopMenu != null && string.Equals(CMenuManagerSys.m_pTopMenu.m_Name, Name, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Applies a cursor state. The system cursor shows for e_Everywhere in a window, or for
	/// e_OutsideGameWindow with a hardware cursor, and it is locked only for e_None. Force
	/// reapplies a state that hasn't changed.
	/// </summary>
	public static void SetSysCursor(CMenuManagerSys.ESystemCursor Visibility, bool Force = false)
	{
		if (CMenuManagerSys.m_ShowSysCursor != Visibility || Force)
		{
			CMenuManagerSys.m_ShowSysCursor = Visibility;
			Cursor.visible = ((Visibility == CMenuManagerSys.ESystemCursor.e_Everywhere && !Screen.fullScreen) || (Visibility == CMenuManagerSys.ESystemCursor.e_OutsideGameWindow && CMenuManagerSys.m_HardwareCursor));
			Cursor.lockState = ((Visibility == CMenuManagerSys.ESystemCursor.e_None) ? CursorLockMode.Locked : CursorLockMode.None);
		}
	}

	/// <summary>
	/// Switches to the profile named in [Game]Profile; the localized default profile name means
	/// "Default". Returns Same if that profile is already active. Otherwise the current ini is
	/// saved (unless deleting), m_Profile moves, and the profile's ini is loaded. An unknown
	/// profile starts as a copy of the current settings saved under the new file name, and returns
	/// New. A loaded profile gets sound, music and input refreshed, chat entries rewritten and
	/// [Menu]ForceT carried over, and returns Loaded.
	/// </summary>
	public virtual CMenuManagerSys.EUpProfile UpdateProfile(bool FromDelete = false)
	{
		string profile = CToo.m_Ini.GetString("Game", "Profile", "Default");
		string name = CTooFile.GetName(CGameSys.m_Profile);
		if (profile.Equals(CMenuManagerSys.GetTextDirect("DefaultProfile", true, false), StringComparison.OrdinalIgnoreCase))
		{
			if (name.Equals("Default"))
			{
				CToo.m_Ini.SetValue("Game", "Profile", "Default");
			}
			profile = "Default";
		}
		// A current profile other than "Default" is written back as [Game]Profile.
		if (!name.Equals("Default"))
		{
			CToo.m_Ini.SetValue("Game", "Profile", name);
		}
		if (profile.Equals(CTooFile.GetName(CGameSys.m_Profile), StringComparison.OrdinalIgnoreCase))
		{
			return CMenuManagerSys.EUpProfile.e_UpProfile_Same;
		}
		CTooIni pPrev = CToo.m_Ini;
		if (!FromDelete)
		{
			CToo.m_Ini.Save(null);
		}
		int forceT = CToo.m_Ini.GetInt("Menu", "ForceT", 0, true);
		CGameSys.m_Profile = CGameSys.m_DataFolder + "Profiles/" + profile;
		if (profile.Equals("Default", StringComparison.OrdinalIgnoreCase))
		{
			CToo.m_Ini = new CTooIni(CGameSys.m_pIniDft, true, false);
		}
		else
		{
			// A named profile still writes its name into the default ini and saves that ini.
			CTooIni defaultIni = new CTooIni(CGameSys.m_pIniDft, true, false);
			defaultIni.SetValue("Game", "Profile", CTooFile.GetName(CGameSys.m_Profile));
			defaultIni.Save(null);
			defaultIni = null;
			string fileName = CGameSys.m_Profile + ".ini";
			if (CTooFile.Exist(fileName, true))
			{
				CToo.m_Ini = new CTooIni(fileName, true, false);
			}
			else
			{
				// The current ini becomes the new profile's file; pPrev is dropped so UpdateIni
				// copies nothing.
				CToo.m_Ini.m_FileName = fileName;
				CToo.m_Ini.Save(null);
				pPrev = null;
			}
		}
		CMenuManagerSys.UpdateIni(CToo.m_Ini, pPrev, true);
		if (pPrev != null)
		{
			CGameSys.m_pCurrent.UpdateFxVolume();
			CGameSys.UpdateMusicVolume();
			CGameSys.m_pCurrent.InitInterface();
			if (!string.IsNullOrEmpty(CNetworkSys.m_pChatEntry))
			{
				CMenuManagerSys.ClearCfg("NW_Intern", CNetworkSys.m_pChatEntry, string.Empty, true, 16);
			}
			CGameSys.ProcessAllInput(false);
			CToo.m_Ini.SetValue("Menu", "ForceT", (double)forceT);
			return CMenuManagerSys.EUpProfile.e_UpProfile_Loaded;
		}
		return CMenuManagerSys.EUpProfile.e_UpProfile_New;
	}

	/// <summary>
	/// Installs pNew as the live ini. With pPrev, defaults are set (when SetProfile is true) and
	/// the alternate ini is kept. Sections marked DoNotSave are copied over and stay unsaved. Every
	/// tracked config and parameter tree is then rebound to the new ini, before the ini-linked
	/// values and the video mode are refreshed.
	/// </summary>
	public static void UpdateIni(CTooIni pNew, CTooIni pPrev, bool SetProfile)
	{
		CToo.m_Ini = pNew;
		if (pPrev != null)
		{
			if (SetProfile)
			{
				CGameSys.SetDefaultIniEntries();
			}
			CToo.m_Ini.m_pAlternate = pPrev.m_pAlternate;
		}
		if (SetProfile)
		{
			CToo.m_Ini.SetValue("Game", "Profile", CTooFile.GetName(CGameSys.m_Profile));
			CToo.m_Ini.SetValue("Hiscore", "Last", CTooFile.GetName(CGameSys.m_Profile));
		}
		if (pPrev != null)
		{
			CToo.m_Ini.SetValue("Game", "ProfileStartUp", (double)pPrev.GetInt("Game", "ProfileStartUp", 0, true));
			CTooIni.CSection section = pPrev.Get1stSection();
			while (section != null)
			{
				if (section.m_DoNotSave)
				{
					for (CTooIni.CEntry entry = section.m_Entry; entry != null; entry = (entry.m_Next as CTooIni.CEntry))
					{
						if (!entry.IsNumber())
						{
							CToo.m_Ini.SetValue(CMenuManagerSys.GetIniText(section.m_Name), CMenuManagerSys.GetIniText(entry.m_Name), CMenuManagerSys.GetIniText(entry.m_Value));
						}
						else
						{
							CToo.m_Ini.SetValue(CMenuManagerSys.GetIniText(section.m_Name), CMenuManagerSys.GetIniText(entry.m_Name), entry.m_Double);
						}
					}
					CTooIni.CSection newSection = CToo.m_Ini.FindSection(section.m_Name, true, true);
					CAssert.Check(newSection != null || section.m_Entry == null, string.Empty);
					if (newSection != null)
					{
						newSection.m_DoNotSave = true;
					}
				}
				section = (section.m_Next as CTooIni.CSection);
			}
			for (CLinkedStack cfgStack = CMenuItem.m_pCfgStack; cfgStack != null; cfgStack = cfgStack.m_Next)
			{
				CCfg cfg = cfgStack.m_Obj as CCfg;
				if (cfg.m_pEntry != null && cfg.m_pEntry.m_Section != null)
				{
					// Looks each tracked config's entry up again by section and name, passing the
					// config's current value to GetEntry.
					cfg.m_pEntry = CGameSys.GetEntry(cfg.m_pEntry.m_Section.m_Name, cfg.m_pEntry.m_Name, cfg.GetValue(-1), true);
				}
			}
			for (CLinkedStack paramStack = CMenuItem.m_pParamStack; paramStack != null; paramStack = paramStack.m_Next)
			{
				CParam param = paramStack.m_Obj as CParam;
				if (param.m_Tree != null)
				{
					param.m_Tree.UpdateIni();
				}
			}
			CGameSys.SetIniEntry();
			CMenuManagerSys.FindBestVideoMode(null);
		}
	}

	/// <summary>
	/// Writes the width, height and refresh rate of mode [VideoMode]CurrentMode into Section; Bits
	/// is always 32.
	/// </summary>
	public static void EmitVideoMode(string Section)
	{
		int mode = CToo.m_Ini.GetInt("VideoMode", "CurrentMode", 0, true);
		CToo.m_Ini.SetValue(Section, "Width", (double)CMenuManagerSys.m_CleanedResolution[mode].width);
		CToo.m_Ini.SetValue(Section, "Height", (double)CMenuManagerSys.m_CleanedResolution[mode].height);
		CToo.m_Ini.SetValue(Section, "Bits", 32ul);
		CToo.m_Ini.SetValue(Section, "RefreshRate", (double)CMenuManagerSys.m_CleanedResolution[mode].refreshRate);
	}

	public static void EmitVideoDevice(CMenuItem.SAction Action)
	{
		CToo.m_Ini.SetValue(Action.pCfg.GetString(0), "Device", SystemInfo.graphicsDeviceName);
	}

	/// <summary>
	/// Finds localized text for a numbered value: the current graphic item's name plus the last two
	/// digits of f+1. Example: item "Diff" with f = 2 looks up "Diff03". When no such text exists,
	/// or there is no current item, f is formatted by AutoString.
	/// </summary>
	public static string GetTextCode(float f)
	{
		if (CGraphicItem.m_pCurrent != null)
		{
			int index = (int)f + 1;
			string pCode = string.Concat(new object[]
			{
				CGraphicItem.m_pCurrent.m_Name,
				(char)(48 + index / 10 % 10),
				(char)(48 + index % 10)
			});
			string text = CMenuManagerSys.GetTextDirect(pCode, false, false);
			if (text != null)
			{
				return text;
			}
		}
		return CToo.AutoString(f);
	}

	/// <summary>
	/// Finds an item by name across all menus in load order; menus still being built (m_pItem null)
	/// are searched through their item list.
	/// </summary>
	public static CMenuItem FindItem(string Name)
	{
		for (int i = 0; i < CMenuManagerSys.m_NbMenu; i++)
		{
			CMenu menu = CMenuManagerSys.m_pMenu[i];
			if (menu.m_pItem == null)
			{
				for (CMenuItem item = menu.m_pItemList; item != null; item = item.m_Next)
				{
					if (item.m_gi.m_Name.Equals(Name, StringComparison.OrdinalIgnoreCase))
					{
						return item;
					}
				}
			}
			else
			{
				for (int j = 0; j < menu.m_NbItem; j++)
				{
					if (menu.m_pItem[j].m_gi.m_Name.Equals(Name, StringComparison.OrdinalIgnoreCase))
					{
						return menu.m_pItem[j];
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Moves a numeric config for a slider item and returns the new value. Config parameters 0 and
	/// 1 give the ends and parameter 2 the step. With es_AbsDelta the value moves by that step;
	/// otherwise parameter 2 is a number of equal steps across the range. Percentable items follow
	/// m_MousePercent instead of Way. The previous value and Way are published first, in m_pSlided
	/// and m_pWay.
	/// </summary>
	public static float SlideCfg(CMenuItem pItem, ref int ActionNum, int Way, ref bool Ret, ref int Sound)
	{
		CMenuItem.SAction action = pItem.m_pAction[ActionNum];
		float step = action.pCfg.GetFloat(2);
		CMenuManagerSys.m_pWay.SetValue((double)Way);
		CMenuManagerSys.m_pSlided.SetValue(action.pCfg.GetValue(-1));
		float value;
		if ((action.Flag & CMenuItem.EFlag.es_AbsDelta) != 0)
		{
			float delta = step;
			// The range is trimmed to a whole number of steps unless es_NoMod is set. Example:
			// ends 0 and 10 with step 3 give range 9.
			float range = (delta < 0f) ? Mathf.Min(action.pCfg.GetFloat(1) - action.pCfg.GetFloat(0), 0f) : Mathf.Max(action.pCfg.GetFloat(1) - action.pCfg.GetFloat(0), 0f);
			float remainder = (delta != 0f) ? (range % delta) : 0f;
			if ((action.Flag & CMenuItem.EFlag.es_NoMod) != 0)
			{
				remainder = 0f;
			}
			range -= remainder;
			if (CMenuManagerSys.m_MousePercent != -1f && (pItem.m_Flag & CMenuItem.EFlag.es_Percentable) != 0)
			{
				// The 0.999 step margin lets the far end of the bar reach the last step. Example:
				// percent 0.5, range 9 and step 3 give 5.9985, floored to 3; percent 1 gives 9.
				value = CMenuManagerSys.m_MousePercent * (range + delta * 0.999f);
				value -= ((delta != 0f) ? (value % delta) : 0f);
				// Only the first frame of a drag plays a sound; later frames are silent.
				if (CMenuManagerSys.m_MouseDrag != 0L && CMenuManagerSys.m_MouseDrag != CGameSys.m_NbFrame)
				{
					Sound = 0;
				}
				else
				{
					CMenuManagerSys.m_MouseDrag = CGameSys.m_NbFrame;
				}
			}
			else
			{
				value = (float)(action.pCfg.GetValue(-1) - action.pCfg.GetValue(0));
				// Example with range 9 and step 3: 6 goes to 9. From 9, a cycling item goes to 0
				// and other items clamp at 9.
				if (Way > 0 && value + delta * (float)Way > range && (pItem.m_Flag & CMenuItem.EFlag.es_Cycle) != 0)
				{
					if ((action.Flag & CMenuItem.EFlag.es_NoMod) != 0)
					{
						value = ((value == range) ? 0f : range);
					}
					else
					{
						value = 0f;
					}
				}
				else
				{
					value += delta * (float)Way;
					// A cycling item that steps below 0 off the step grid lands on 0.
					if (value < 0f && (pItem.m_Flag & CMenuItem.EFlag.es_Cycle) != 0 && delta != 0f && value % delta != 0f)
					{
						value = 0f;
					}
				}
			}
			// Cycling wraps to the other end, following the sign of the step. With a step of 0, or
			// without cycling, the value is clamped to the range.
			if ((pItem.m_Flag & CMenuItem.EFlag.es_Cycle) != 0)
			{
				if (delta > 0f)
				{
					if (value < 0f)
					{
						value = range;
					}
					else if (value > range)
					{
						value = 0f;
					}
				}
				else if (delta < 0f)
				{
					if (value > 0f)
					{
						value = range;
					}
					else if (value < range)
					{
						value = 0f;
					}
				}
				else
				{
					value = Mathf.Clamp(value, 0f, range);
				}
			}
			else if (delta >= 0f)
			{
				value = Mathf.Clamp(value, 0f, range);
			}
			else
			{
				value = Mathf.Clamp(value, range, 0f);
			}
		}
		else
		{
			// In this mode the value is normalized to 0..1 of the span and snapped to one of
			// steps+1 positions.
			float span = (float)(action.pCfg.GetValue(1) - action.pCfg.GetValue(0));
			if (step == 0f)
			{
				step = Mathf.Abs(span);
			}
			if (CMenuManagerSys.m_MousePercent != -1f && (pItem.m_Flag & CMenuItem.EFlag.es_Percentable) != 0)
			{
				value = CMenuManagerSys.m_MousePercent;
				Way = 0;
				if (CMenuManagerSys.m_MouseDrag != 0L && CMenuManagerSys.m_MouseDrag != CGameSys.m_NbFrame)
				{
					Sound = 0;
				}
				else
				{
					CMenuManagerSys.m_MouseDrag = CGameSys.m_NbFrame;
				}
			}
			else
			{
				value = (float)(action.pCfg.GetValue(-1) - action.pCfg.GetValue(0));
				if (span != 0f)
				{
					value /= span;
				}
			}
			int steps = (int)step;
			// Example: ends 0 and 100 with 4 steps and value 50. 0.5 gives position 2, Way 1 gives
			// 3, stored as 75. At 100, position 5 buzzes and clamps to 4.
			int stepIndex = (int)(steps * value + 0.5f) + Way;
			if ((pItem.m_Flag & CMenuItem.EFlag.es_Cycle) != 0)
			{
				stepIndex = CMath.Modulo(stepIndex, steps + 1);
			}
			else
			{
				if (stepIndex > steps || stepIndex < 0)
				{
					Sound = -1;
				}
				stepIndex = Mathf.Clamp(stepIndex, 0, steps);
			}
			value = (float)stepIndex * span;
			if (steps != 0)
			{
				value /= (float)steps;
			}
		}
		// The stored and returned value is absolute, offset by parameter 0.
		value += action.pCfg.GetFloat(0);
		action.pCfg.SetValue((double)value, -1);
		return value;
	}

	/// <summary>
	/// Hook that builds the named lists ListCfg uses; the base version logs a warning and returns a
	/// one-entry list naming the missing list.
	/// </summary>
	public virtual CMenuManagerSys.CStringList CreateList(string Name, CMenuItem pItem)
	{
		Debug.LogWarningFormat("Warning: List {0} not found (in Item '{1}')\n", new object[]
		{
			Name,
			pItem.m_gi.m_Name
		});
		return new CMenuManagerSys.CStringList(string.Format("<List {0} not found>", Name));
	}

	/// <summary>
	/// Steps a config through a named string list and returns the fraction of the previous
	/// position. The list is built once by CreateList and cached by name. Optional parameter 1
	/// receives the list length, and parameter 2 the chosen index (-1 for numerical entries).
	/// es_NoMod keeps Way at 0.
	/// </summary>
	public static float ListCfg(CMenuItem pItem, ref int ActionNum, int Way, ref bool Ret, ref int Sound)
	{
		CMenuItem.SAction action = pItem.m_pAction[ActionNum];
		string listName = action.pCfg.GetString(0);
		if ((action.Flag & CMenuItem.EFlag.es_NoMod) != 0)
		{
			Way = 0;
		}
		CMenuManagerSys.CStringList list;
		if (!CMenuManagerSys.m_StringListDic.TryGetValue(listName, out list))
		{
			list = CMenuManagerSys.m_pCurrent.CreateList(listName, pItem);
			CMenuManagerSys.m_StringListDic.Add(listName, list);
		}
		CInterpreter.CTreeLeafIni indexLeaf = null;
		if (action.pCfg.m_NbParam > 1)
		{
			CInterpreter.CTreeLeafIni countLeaf = action.pCfg.GetParam(1).m_Tree as CInterpreter.CTreeLeafIni;
			if (countLeaf != null)
			{
				countLeaf.m_Cfg.SetValue((double)list.m_Entry.Length, -1);
			}
			if (action.pCfg.m_NbParam > 2)
			{
				indexLeaf = (action.pCfg.GetParam(2).m_Tree as CInterpreter.CTreeLeafIni);
			}
		}
		int lastIndex = list.m_Entry.Length - 1;
		float percent;
		if (CMenuManagerSys.m_MousePercent != -1f && (pItem.m_Flag & CMenuItem.EFlag.es_Percentable) != 0 && (action.Flag & CMenuItem.EFlag.es_NoMod) == 0)
		{
			percent = CMenuManagerSys.m_MousePercent;
			Way = 0;
			if (CMenuManagerSys.m_MouseDrag != 0L && CMenuManagerSys.m_MouseDrag != CGameSys.m_NbFrame)
			{
				Sound = 0;
			}
			else
			{
				CMenuManagerSys.m_MouseDrag = CGameSys.m_NbFrame;
			}
		}
		else
		{
			string current = action.pCfg.GetString(-1);
			CMenuManagerSys.CStringList.CEntry entry;
			if (!list.m_EntryDic.TryGetValue(current, out entry))
			{
				// A single digit d also matches the two-digit entry d+1, so "3" finds "04". An
				// unmatched value resets to the first entry and returns 0.
				if (!(current.Length == 1 && current[0] >= '0' && current[0] <= '9' && list.m_EntryDic.TryGetValue((CToo.ParseInt(current, 0) + 1).ToString("D2"), out entry)))
				{
					action.pCfg.SetString(list.m_Entry[0].m_Name, -1, false);
					if (indexLeaf != null)
					{
						indexLeaf.m_Cfg.SetValue((double)(list.m_Entry[0].m_Numerical ? -1 : 0), -1);
					}
					return 0f;
				}
			}
			// Example: with 5 entries, current index 2 gives 0.5, and Way 1 gives round(4 × 0.5) +
			// 1 = 3.
			percent = (float)entry.m_Index / Mathf.Max(1f, (float)lastIndex);
		}
		int index = Mathf.RoundToInt((float)lastIndex * percent) + Way;
		if ((pItem.m_Flag & CMenuItem.EFlag.es_Cycle) != 0)
		{
			index = CMath.Modulo(index, lastIndex + 1);
		}
		else
		{
			if (index > lastIndex || index < 0)
			{
				Sound = -1;
			}
			index = Mathf.Clamp(index, 0, lastIndex);
		}
		action.pCfg.SetString(list.m_Entry[index].m_Name, -1, false);
		if (indexLeaf != null)
		{
			indexLeaf.m_Cfg.SetValue((double)(list.m_Entry[index].m_Numerical ? -1 : index), -1);
		}
		return percent;
	}

	/// <summary>
	/// Copies ini sections between the live ini and a file. Load reads the file into the live ini;
	/// otherwise the live ini is written to a freshly deleted file. The file sits in the data
	/// folder (AddUserFolder), in the profile folder when IniName has no '/', or else at IniName,
	/// with ".ini" added when forced or when the name has no extension. Returns false when the
	/// section is missing or nothing was copied; the file is saved only after a successful write.
	/// </summary>
	public static bool BackupIniSection(string pBackUpSection, string IniName, bool Load, string pForceName, bool AllFromRoot = false, bool Warning = true, bool AddIniExt = false, bool AddUserFolder = false)
	{
		string pCode = IniName;
		bool ok = true;
		string path = string.Empty;
		if (AddUserFolder)
		{
			path = CGameSys.m_DataFolder;
		}
		else if (IniName.IndexOf('/') < 0)
		{
			CTooFile.CreateDir(CGameSys.m_Profile);
			path = CGameSys.m_Profile + '/';
		}
		path += IniName;
		if (AddIniExt || CTooFile.GetExt(path).Length == 0)
		{
			path = CTooFile.PutExt(path, ".ini");
		}
		if (!Load)
		{
			CTooFile.Delete(path);
		}
		CTooIni file = new CTooIni(path, Load, false);
		CTooIni pRead;
		CTooIni pWrite;
		if (Load)
		{
			pRead = file;
			pWrite = CToo.m_Ini;
		}
		else
		{
			pRead = CToo.m_Ini;
			pWrite = file;
		}
		string prefix = (Load && pForceName != null) ? pForceName : pBackUpSection;
		int count = 0;
		for (CTooIni.CSection section = pRead.Get1stSection(); section != null; section = (section.m_Next as CTooIni.CSection))
		{
			// Single-section mode. The section is found by pForceName or pBackUpSection, falling
			// back to "Section" on load. It is written as pBackUpSection on load, or as pForceName
			// (else pBackUpSection) on save.
			if (!AllFromRoot)
			{
				if (Load)
				{
					if (pForceName != null)
					{
						section = pRead.FindSection(pForceName, false, false);
					}
					else
					{
						section = pRead.FindSection(pBackUpSection, false, false);
						if (section == null)
						{
							section = pRead.FindSection("Section", false, false);
						}
					}
					pCode = CMenuManagerSys.GetIniText(pBackUpSection);
				}
				else
				{
					section = pRead.FindSection(pBackUpSection, false, false);
					pCode = CMenuManagerSys.GetIniText(pForceName ?? pBackUpSection);
				}
				if (section == null)
				{
					if (Warning)
					{
						Debug.LogWarningFormat("Warning: can't find section '{0}' in '{1}'\n", new object[]
						{
							pBackUpSection,
							pRead.m_FileName
						});
					}
					ok = false;
					break;
				}
			}
			else
			{
				// Prefix mode copies every section whose name starts with the prefix, swapping the
				// prefix when pForceName is given. Example: saving with "Hi" and pForceName "Old"
				// writes "HiScore" as "OldScore"; loading with the same arguments maps it back.
				if (!CToo.StartsWithCase(section.m_Name, prefix))
				{
					continue;
				}
				if (pForceName != null)
				{
					path = (Load ? pBackUpSection : pForceName);
					path += section.m_Name.Substring(prefix.Length);
					pCode = CMenuManagerSys.GetIniText(path);
				}
				else
				{
					pCode = (Load ? CMenuManagerSys.GetIniText(section.m_Name) : section.m_Name);
				}
			}
			for (CTooIni.CEntry entry = section.m_Entry; entry != null; entry = (entry.m_Next as CTooIni.CEntry))
			{
				if (!Load)
				{
					if (!entry.IsNumber())
					{
						pWrite.SetValue(pCode, entry.m_Name, entry.m_Value);
					}
					else
					{
						pWrite.SetValue(pCode, entry.m_Name, entry.m_Double);
					}
				}
				else
				{
					// On load, both entry names and values pass through GetIniText.
					pWrite.SetValue(pCode, CMenuManagerSys.GetIniText(entry.m_Name), CMenuManagerSys.GetIniText(entry.GetString(string.Empty, false)));
				}
			}
			count++;
			if (!AllFromRoot)
			{
				break;
			}
		}
		if (count == 0)
		{
			ok = false;
		}
		if (ok && !Load)
		{
			file.Save(null);
		}
		return ok;
	}

	/// <summary>
	/// Writes Str to a numbered sibling of pEntry: each decimal digit of n is added to the
	/// character at the same place from the end of the entry name. Example: "Name00" with n = 12
	/// gives "Name12".
	/// </summary>
	public static void SetEntryNum(string Str, CTooIni.CEntry pEntry, int n)
	{
		CAssert.Check(!(pEntry.m_Section == null), string.Empty);
		CMenuManagerSys.m_Sb.Length = 0;
		CMenuManagerSys.m_Sb += pEntry.m_Name;
		for (int i = CMenuManagerSys.m_Sb.Length - 1; i >= 0; i--)
		{
			if (n <= 0)
			{
				break;
			}
			StringBuilder sb = CMenuManagerSys.m_Sb.m_Sb;
			sb[i] = (char)(sb[i] + n % 10);
			n /= 10;
		}
		CToo.m_Ini.SetValue(pEntry.m_Section.m_Name, CMenuManagerSys.GetIniText(CMenuManagerSys.m_Sb.ToString()), CMenuManagerSys.GetIniText(Str));
	}

	/// <summary>
	/// Recursively resets parameter 3 of each submenu item's config to 0, unless the item has
	/// es_NoSubmenuReset.
	/// </summary>
	public static void ResetSubMenu(CMenu pMenu)
	{
		for (int i = 0; i < pMenu.m_NbItem; i++)
		{
			if (pMenu.m_pItem[i].m_Type == CMenuItem.EType.e_SubMenu)
			{
				if (pMenu.m_pItem[i].m_pSubMenu != null)
				{
					CMenuManagerSys.ResetSubMenu(pMenu.m_pItem[i].m_pSubMenu);
				}
				if ((pMenu.m_pItem[i].m_Flag & CMenuItem.EFlag.es_NoSubmenuReset) == 0)
				{
					pMenu.m_pItem[i].m_pCfg.SetValue(0.0, 3);
				}
			}
		}
	}

	/// <summary>
	/// Writes Value into NbEntry entries named Entry plus 00, 01 and so on; a trailing "00" on
	/// Entry is removed first. Example: "Msg00" with 3 entries writes Msg00, Msg01 and Msg02. For
	/// chat, the base name is remembered, and the first 16 entries take their text from m_Chat
	/// (overwritten by Value when it isn't null) and their peer-local flags under the same name
	/// plus "l".
	/// </summary>
	public static void ClearCfg(string Section, string Entry, string Value, bool ForChat, int NbEntry)
	{
		CTooIni.CSection section = CToo.m_Ini.FindSection(Section, false, true);
		if (CToo.EndsWith(Entry, "00"))
		{
			Entry = Entry.Substring(0, Entry.Length - 2);
		}
		if (ForChat)
		{
			CNetworkSys.m_pChatEntry = Entry;
		}
		for (int i = 0; i < NbEntry; i++)
		{
			string name = Entry + i.ToString("D2");
			if (ForChat && i < 16)
			{
				if (Value != null)
				{
					CNetworkSys.m_Chat[i] = Value;
				}
				section.SetValue(CMenuManagerSys.GetIniText(name), CNetworkSys.m_Chat[i], CToo.m_Ini);
				section.SetValue(CMenuManagerSys.GetIniText(name + "l"), CNetworkSys.m_ChatPeerLocal[i], CToo.m_Ini);
			}
			else
			{
				section.SetValue(CMenuManagerSys.GetIniText(name), Value, CToo.m_Ini);
			}
		}
	}

	/// <summary>
	/// Coroutine that asks the game site about the latest build. Only URLs under es_Website are
	/// handled, with the host replaced by GetWebsite. pResult holds e_Waiting (2) during the
	/// request and the ECheckBuildResult afterwards; if something else changes pResult meanwhile,
	/// the reply is ignored. The reply also fills network, changelog, session and ban entries, and
	/// the item named FunctionOnDone runs at the end.
	/// </summary>
	public static IEnumerator CheckNewBuild(string Url, CMenuManagerSys.ECheckBuild Mode, string PlayerName, CCfg pResult, string FunctionOnDone)
	{
		CMenu pMenu = CMenuManagerSys.m_pTopMenu;
		Debug.Log(Url);
		if (CToo.StartsWith(Url, CMenuManagerSys.es_Website, 0))
		{
			Url = CMenuManagerSys.GetWebsite() + Url.Substring(CMenuManagerSys.es_Website.Length);
			bool HasGotId = false;
			// Days since the last check, by day of year and wrapped at year end. Example: a last
			// check on day 364 and today being day 2 give -362 + 365 = 3. With no earlier check,
			// the default treats the last one as 7 days ago.
			int num = DateTime.Now.DayOfYear - CToo.m_Ini.GetInt("Menu", "LastVersionCheck", -7, true);
			if (num < 0)
			{
				num += 365;
			}
			// e_Auto needs 3 days since the last check and e_Silent needs 7; other modes always
			// run.
			if ((Mode != CMenuManagerSys.ECheckBuild.e_Auto || num >= 3) && (Mode != CMenuManagerSys.ECheckBuild.e_Silent || num >= 7))
			{
				if (CGameSys.m_Steam && Mode != CMenuManagerSys.ECheckBuild.e_CheckId)
				{
					CSteam.CheckAuth();
				}
				else
				{
					if (CGameSys.m_Store)
					{
						yield break;
					}
					CMenuManagerSys.ECheckBuildResult Result = CMenuManagerSys.ECheckBuildResult.e_UpToDate;
					bool bIniApplied = false;
					pResult.SetValue(2.0, -1);
					string GroupCode = CGameSys.m_pTrialAccount != null ? PlayerPrefs.GetString(CGameSys.m_pTrialAccount) : string.Empty;
					CNetworkSys.m_EmailCode = 2271560481u;
					if (!CGameSys.m_Trial || CGameSys.m_Steam)
					{
						if (!CGameSys.m_Store)
						{
							// Folds the email into an int. For each character the value shifts
							// left by one bit, the bit that was bit 30 before the shift moves to
							// bit 0, bit 30 after the shift is cleared, and the character code is
							// added. The result is sent as eight hex digits.
							int temp = 0;
							char[] array = CGameSys.m_UserEmail.ToCharArray();
							for (int i = 0; i < array.Length; i++)
							{
								char c = array[i];
								int num2 = (temp & 1073741824) >> 30;
								temp <<= 1;
								temp &= -1073741825;
								temp |= num2;
								temp += (int)c;
							}
							CNetworkSys.m_EmailCode = (uint)temp;
						}
						else
						{
							CNetworkSys.m_EmailCode = 1126270821u;
						}
						// A missing user name or email forces trial mode instead of sending a
						// code.
						if (CGameSys.m_UserName.Length == 0 || CGameSys.m_UserEmail.Length == 0)
						{
							CGameSys.ForceTrial(false);
							bIniApplied = true;
						}
						else
						{
							Url += string.Format("?code={0}&email={1:X8}", CGameSys.m_UserCode, CNetworkSys.m_EmailCode);
						}
						if (GroupCode.Length > 0)
						{
							Url = Url + "&tc=" + GroupCode;
						}
					}
					else if (CGameSys.m_pTrialAccount != null && Mode == CMenuManagerSys.ECheckBuild.e_CheckId)
					{
						CNetworkSys.m_EmailCode = 2271560481u;
						if (GroupCode.Length > 0)
						{
							Url += string.Format("?code={0}&email={1:X}", GroupCode, 2271560481u);
							CGameSys.m_UserCode = GroupCode;
						}
						else
						{
							Url += string.Format("?code={0}&email={1:X}", "87654321", 2271560481u);
							HasGotId = true;
						}
						string text = GroupCode;
						CNetworkSys.m_KeyCode = text;
						CGameSys.m_UserCode = text;
					}
					else
					{
						Url += string.Format("?code={0}&email={1:X}", "12345678", 2271560481u);
					}
					// The default player name, and names with the fake prefix, are not sent.
					if (!"Player 1".Equals(PlayerName, StringComparison.OrdinalIgnoreCase) && !CToo.StartsWith(PlayerName, "[Fake] ", 0))
					{
						Url = Url + "&n=" + CToo.EscapeURL(PlayerName);
					}
					Url = Url + "&Os=" + CToo.GetOsTag() + "&Unity=1";
					UnityWebRequest www = UnityWebRequest.Get(Url);
					yield return CInternet.SendRequest(www);
					// Something else changed pResult during the request, so this reply is dropped.
					if (pResult.GetInt(-1) != 2)
					{
						yield break;
					}
					bool bVersionNoError = true;
					string Version = string.Empty;
					int j = 0;
					if (!CInternet.GotError(www))
					{
						Version = www.downloadHandler.text;
						// The reply is parsed only when it contains "\nMG-on" followed by a count
						// equal to the number of newlines, and contains neither "Warning" nor
						// "Error". Otherwise the result is e_Error.
						int num3 = Version.IndexOf("\nMG-on");
						if (num3 >= 0)
						{
							int.TryParse(Version.Substring(num3 + 6), out j);
							bVersionNoError = (Version.Contains("Warning") || Version.Contains("Error") || j != CToo.CountChar(Version, '\n', 0, -1));
						}
					}
					else
					{
						Debug.LogWarningFormat("Warning: couldn't get URL content ('{0}')", new object[]
						{
							www.error
						});
					}
					if (!bVersionNoError)
					{
						// The first lines give the latest build, the sub build, the big build and
						// the patchable limit; reading then restarts at the second line for the
						// remaining values, which come in a fixed order.
						int NextLine = 0;
						int DataStart = CToo.GoToNextLine(Version, NextLine);
						int LastBuild = CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false));
						if (!CGameSys.m_Trial && !bIniApplied && CToo.m_Ini.GetInt("Menu", "ForceT", 0, true) > -1234)
						{
							CToo.m_Ini.SetValue("Menu", "ForceT", false);
						}
						// A newer build means e_NewBuildAvailable; so does a newer sub build when
						// the build is the same, the local sub build is non-zero and the mode
						// isn't e_CheckId.
						Result = ((LastBuild <= (long)((ulong)CGameSys.m_GameBuild)) ? CMenuManagerSys.ECheckBuildResult.e_UpToDate : CMenuManagerSys.ECheckBuildResult.e_NewBuildAvailable);
						int LastSubBuild = CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false));
						if (Result == CMenuManagerSys.ECheckBuildResult.e_UpToDate && CGameSys.m_GameSubBuild != 0u && Mode != CMenuManagerSys.ECheckBuild.e_CheckId)
						{
							Result = ((LastSubBuild <= (long)((ulong)CGameSys.m_GameSubBuild)) ? CMenuManagerSys.ECheckBuildResult.e_UpToDate : CMenuManagerSys.ECheckBuildResult.e_NewBuildAvailable);
						}
						int LastBigBuild = CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false));
						CToo.m_Ini.SetValue("NW_Intern", "UpdateRequired", LastBigBuild > (long)((ulong)CGameSys.m_GameSubBuild) || LastBuild > (long)((ulong)CGameSys.m_GameBuild));
						int PatchableUpToBuild = CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false));
						CToo.m_Ini.SetValue("Intern", "Patchable", (long)((ulong)CGameSys.m_GameSubBuild) >= PatchableUpToBuild);
						// A negative build number forces trial mode; e_CheckId and e_Silent then
						// report e_Invalid, other modes a new build.
						if (LastBuild < 0)
						{
							if (!CGameSys.m_Trial)
							{
								CGameSys.ForceTrial(false);
							}
							if (Mode == CMenuManagerSys.ECheckBuild.e_CheckId || Mode == CMenuManagerSys.ECheckBuild.e_Silent)
							{
								Result = CMenuManagerSys.ECheckBuildResult.e_Invalid;
							}
							else
							{
								Result = CMenuManagerSys.ECheckBuildResult.e_NewBuildAvailable;
							}
						}
						if (Mode != CMenuManagerSys.ECheckBuild.e_CheckId)
						{
							CToo.m_Ini.SetValue("Menu", "LastVersionCheck", (double)DateTime.Now.DayOfYear);
						}
						NextLine = DataStart;
						int FromServer = CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false));
						if (FromServer == -3)
						{
							CToo.m_Ini.SetValue("NW_Intern", "ConnectionTest", -1.0);
						}
						NextLine = CToo.GoToNextLine(Version, NextLine);
						string pStr = CToo.GetString(Version, ref NextLine, true, false);
						CToo.m_Ini.SetValue("NW_Intern", "ChangeLog", (pStr.Length == 0 || pStr[0] == '0') ? "-1" : pStr);
						NextLine = CToo.GoToNextLine(Version, NextLine);
						CNetworkSys.ParseSessionId(CToo.GetString(Version, ref NextLine, true, false), true);
						CToo.m_Ini.SetValue("NW_Intern", "SessionId", (double)CNetworkSys.m_SessionId);
						// A session id of -1 is published as -1, then kept internally as 0.
						if (CNetworkSys.m_SessionId == -1)
						{
							CNetworkSys.m_SessionId = 0;
						}
						CNetworkSys.m_OnlineId = CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false));
						CToo.m_Ini.SetValue("NW_Intern", "MyReputation", (double)CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false)));
						NextLine = CToo.GoToNextLine(Version, NextLine);
						string pStr2 = CToo.GetString(Version, ref NextLine, true, false);
						CToo.m_Ini.SetValue("NW_Intern", "DetectedIp", pStr2);
						NextLine = CToo.GoToNextLine(Version, NextLine);
						CToo.m_Ini.SetValue("NW_Intern", "NameUsed", (double)CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false)));
						CNetworkSys.m_LastContactTime = CToo.m_SystemTime;
						if (HasGotId)
						{
							NextLine = CToo.GoToNextLine(Version, NextLine);
							CGameSys.m_UserCode = CToo.GetString(Version, ref NextLine, true, false);
							PlayerPrefs.SetString(CGameSys.m_pTrialAccount, CGameSys.m_UserCode);
						}
						NextLine = CToo.GoToNextLine(Version, NextLine);
						string pStr3 = CToo.GetString(Version, ref NextLine, true, false);
						CToo.m_Ini.SetValue("NW_Intern", "BanInfo", (pStr3.Length == 0 || pStr3[0] == '0') ? "-1" : pStr3);
						// Replies that count at least 8 lines add rating values. All of them are
						// decoded with the same XOR, and they are applied only when the first one
						// is neither negative nor zero.
						if (j >= 8)
						{
							NextLine = CToo.GoToNextLine(Version, NextLine);
							string pStr4 = CToo.GetString(Version, ref NextLine, true, false);
							int Elo = CToo.GetNum(pStr4) ^ 17185;
							if (pStr4.Length > 0 && pStr4[0] != '-' && Elo != 0)
							{
								int EloGained = CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false)) ^ 17185;
								int EloLost = CToo.GetNum(CToo.GetString(Version, ref NextLine, true, false)) ^ 17185;
								CGameSys.m_pCurrent.BackupElo(Elo, EloGained, EloLost, false, true, false);
							}
						}
						// Replies that count at least 9 lines add a port range "min-max", clamped
						// to 1024..65535; a single number sets both ends.
						if (j >= 9)
						{
							NextLine = CToo.GoToNextLine(Version, NextLine);
							string ports = CToo.GetString(Version, ref NextLine, true, false);
							string[] token = CToo.GetToken(ports, '-');
							if (token.Length > 0)
							{
								CNetworkSys.m_PushThroughTestPortMin = Mathf.Clamp(CToo.ParseInt(token[0], 0), 1024, 65535);
								CNetworkSys.m_PushThroughTestPortMax = ((token.Length > 1) ? Mathf.Clamp(CToo.ParseInt(token[1], 0), 1024, 65535) : CNetworkSys.m_PushThroughTestPortMin);
							}
						}
					}
					else
					{
						Result = CMenuManagerSys.ECheckBuildResult.e_Error;
					}
					CMenuManagerSys.m_CanUnlock = (Result == CMenuManagerSys.ECheckBuildResult.e_UpToDate);
					pResult.SetValue((double)Result, -1);
					// FunctionOnDone runs only if the user's menu is still on top, or when the
					// check wasn't started by the user.
					if (CMenuManagerSys.m_pTopMenu == pMenu || Mode != CMenuManagerSys.ECheckBuild.e_User)
					{
						CMenuItem item = CMenuManagerSys.FindItem(FunctionOnDone);
						if (item != null)
						{
							CMenuManagerSys.DoAction(item, EItemLink.e_IL_None, 0, 0, null, 0);
						}
						else
						{
							Debug.LogWarningFormat("Warning: didn't find item '{0} for CheckNewBuild", new object[]
							{
								FunctionOnDone
							});
						}
					}
					if (CToo.m_Ini.GetBool("OnlineRanking", "Elo", false))
					{
						CMenuManagerSys.BackupIniSection("OnlineRanking", "Profiles/Mana.dat", false, null, false, true, false, true);
					}
					yield break;
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Coroutine that sends a customer id to request a key. pResult holds e_Waiting (4) while
	/// waiting. It then gets e_WrongID (1) when the reply starts with "Invalid", or e_CantWWW (3)
	/// when the signature marker is missing. Otherwise the key text is saved to Key.txt with CRLF
	/// line ends and pResult gets CheckTrial's result. The item named FunctionOnDone runs if a menu
	/// is open.
	/// </summary>
	public static IEnumerator Register(string pCustomerId, CCfg pResult, string FunctionOnDone)
	{
		pResult.SetValue(4.0, -1);
		string Url = string.Format("{3}paypal/KeyRequest.php?g={0}&Id={1}&Os={2}", CGameSys.m_GameNameShort, pCustomerId, CToo.GetOsTag(), CMenuManagerSys.GetWebsite());
		UnityWebRequest www = UnityWebRequest.Get(Url);
		yield return CInternet.SendRequest(www);
		if (pResult.GetInt(-1) != 4)
		{
			yield break;
		}
		if (CInternet.GotError(www))
		{
			Debug.LogWarningFormat("Warning: couldn't get URL content ('{0}')", new object[]
			{
				www.error
			});
		}
		if (CToo.EndsWith(www.downloadHandler.text, "MG-Sign"))
		{
			if (CToo.StartsWith(www.downloadHandler.text, "Invalid", 0))
			{
				pResult.SetValue(1.0, -1);
			}
			else
			{
				CTooTextFile keyFile = CTooFile.CreateText("Key.txt", true);
				keyFile.WriteString(www.downloadHandler.text.Replace("MG-Sign", string.Empty).Replace("\n", "\r\n"));
				keyFile.Close();
				keyFile = null;
				pResult.SetValue((double)((int)CMenuManagerSys.CheckTrial(true)), -1);
			}
		}
		else
		{
			pResult.SetValue(3.0, -1);
		}
		if (CMenuManagerSys.m_pTopMenu != null)
		{
			CMenuItem item = CMenuManagerSys.FindItem(FunctionOnDone);
			if (item != null)
			{
				CMenuManagerSys.DoAction(item, EItemLink.e_IL_None, 0, 0, null, 0);
			}
			else
			{
				Debug.LogWarningFormat("Warning: didn't find item '{0} for CheckNewBuild", new object[]
				{
					FunctionOnDone
				});
			}
		}
		yield break;
	}

	/// <summary>
	/// Validates the key file; on success it stores the user name and email, reloads the encrypted
	/// menus and notifies the game. Without Registering, a missing Key.txt gives e_NoKeyFile. A
	/// failed CGameSys.CheckTrial gives e_FailedKey.
	/// </summary>
	public static CMenuManagerSys.ERegisterResult CheckTrial(bool Registering = false)
	{
		if (!Registering && !CTooFile.Exist(CGameSys.m_DataFolder + "Key.txt", true))
		{
			return CMenuManagerSys.ERegisterResult.e_NoKeyFile;
		}
		if (CGameSys.CheckTrial(true))
		{
			return CMenuManagerSys.ERegisterResult.e_FailedKey;
		}
		CToo.m_Ini.SetValue("Intern", "UserName", CGameSys.m_UserName);
		CToo.m_Ini.SetValue("Intern", "UserEmail", CGameSys.m_UserEmail);
		CMenu pTopMenu = CMenuManagerSys.m_pTopMenu;
		// Reloading bumps the global load count, and the top menu is put back if a reload replaced
		// it.
		CMenu.m_GlobalLoadCount++;
		for (int i = 0; i < CMenuManagerSys.m_NbMenu; i++)
		{
			CMenu menu = CMenuManagerSys.m_pMenu[i];
			if ((menu.m_Flag & CMenu.EFlag.es_Crypted) != 0)
			{
				menu.Init(menu.m_Name + ".menu", CMenu.EReload.e_Reloading);
			}
		}
		if (CMenuManagerSys.m_pTopMenu != pTopMenu)
		{
			CMenuManagerSys.m_pTopMenu = pTopMenu;
			CMenuManagerSys.SetCurrentMenu(pTopMenu);
		}
		CGameSys.m_pCurrent.Registered();
		return CMenuManagerSys.ERegisterResult.e_Ok;
	}

	public static void UpdateMouse(CMenuItem.SAction Action)
	{
		// Mouse sensitivity from parameter 0, kept within 0.002..100.
		CGameSys.m_MouseSens = Mathf.Clamp((float)Action.pCfg.GetValue(0), 0.002f, 100f);
	}

	/// <summary>
	/// Handles backing out of the last menu. An in-game menu closes the menu system and resumes the
	/// game with its music, returning false. Any other menu that isn't the main one, or any menu in
	/// a browser build, is dropped without SetTopMenu and returns true. The main menu restores
	/// configs and exits the game, returning false.
	/// </summary>
	public virtual bool MenuOff(bool HandleCfg)
	{
		CMenuManagerSys.m_FullScreen = false;
		CMenuManagerSys.ClearTooltip();
		if ((CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_InGame) != 0)
		{
			CGameSys.ProcessAllInput(false);
			CMenuManagerSys.SetTopMenu(CMenuManagerSys.m_pTopMenu.m_Next as CMenu, HandleCfg ? CMenuManagerSys.ESetTopMenuFlag.e_STM_HandleCfg : 0);
			CGameSys.m_pCurrent.SetPause(false, 1);
			CGameSys.PlayMusic(EMusic.e_Music_Game, true);
		}
		else
		{
			if (!CMenuManagerSys.m_pTopMenu.m_Name.Equals(CMenuManagerSys.m_MainMenu, StringComparison.OrdinalIgnoreCase) || CToo.m_InBrowser)
			{
				CMenuManagerSys.m_pTopMenu = null;
				return true;
			}
			Debug.Log("=== Exit from MenuBack() ===\n");
			CMenuManagerSys.RestoreCfg();
			CGameSys.m_pCurrent.Exit(EStatus.STATUS_OK);
		}
		return false;
	}

	/// <summary>
	/// Network callbacks publish 1 for success and -1 for failure through the action's config.
	/// </summary>
	private static void OnServerContacted(bool Success, object UserObj)
	{
		(UserObj as CMenuItem.SAction).pCfg.SetValue((double)(Success ? 1 : -1), -1);
	}

	private static void OnHostSessionResult(bool Success, object UserObj)
	{
		(UserObj as CMenuItem.SAction).pCfg.SetValue((double)(Success ? 1 : -1), -1);
		CToo.m_Ini.SetValue("NW_Intern", "UsedPort", (double)CNetworkSys.m_UsedPort);
	}

	private static void OnServerListReceived(int NbWaitingServer)
	{
		CToo.m_Ini.SetValue("NW_Intern", "NbServerAll", (double)NbWaitingServer);
	}

	/// <summary>
	/// Reopens m_pSavedMenu. If a menu is on top, the saved menu becomes the top just long enough
	/// for SetTopMenu to push the current menu back above it, and [Menu]InGame then follows the
	/// bottom menu of the stack. With no menu on top, the saved menu is simply opened.
	/// </summary>
	public static void MenuRestore()
	{
		if (CMenuManagerSys.m_pSavedMenu != null)
		{
			CMenu pTopMenu = CMenuManagerSys.m_pTopMenu;
			CMenuManagerSys.m_pTopMenu = CMenuManagerSys.m_pSavedMenu;
			if (pTopMenu != null)
			{
				CMenuManagerSys.SetTopMenu(pTopMenu, CMenuManagerSys.ESetTopMenuFlag.e_STM_In | CMenuManagerSys.ESetTopMenuFlag.e_STM_HandleCfg | CMenuManagerSys.ESetTopMenuFlag.e_STM_DoExit);
				while (pTopMenu.m_Next != null)
				{
					pTopMenu = (pTopMenu.m_Next as CMenu);
				}
				if ((pTopMenu.m_Flag & CMenu.EFlag.es_InGame) != 0)
				{
					CToo.m_Ini.SetValue("Menu", "InGame", 1.0);
				}
				else
				{
					CToo.m_Ini.SetValue("Menu", "InGame", 0.0);
				}
			}
			else
			{
				CMenuManagerSys.SetTopMenu(CMenuManagerSys.m_pTopMenu, CMenuManagerSys.ESetTopMenuFlag.e_STM_In | CMenuManagerSys.ESetTopMenuFlag.e_STM_HandleCfg | CMenuManagerSys.ESetTopMenuFlag.e_STM_DoExit);
			}
			CMenuManagerSys.m_pSavedMenu = null;
		}
	}

	/// <summary>
	/// Coroutine that binds a keyboard key. The prompt replaces the config text, which is backed up
	/// first, and [Intern]WaitingInput stays true while waiting. Parameter 0 picks the mode. Plain
	/// modes take the first key press. Combination modes collect held keys as "A + B", commit after
	/// 1.5 s without change, wait until all keys are released, and give up after 5 s without
	/// change. Mouse buttons, joystick buttons and Escape (unless the mode is e_Escape) cancel,
	/// except what e_AnyKeyCfg allows. The coroutine ends with a buzz if nothing was bound, and
	/// mutes input for 0.5 s.
	/// </summary>
	public static IEnumerator KeyCfg(CMenuItem.SAction Action)
	{
		CMenuManagerSys.BackupInAction(Action.pCfg);
		string DefaultTxt = Action.pCfg.GetString(1);
		Action.pCfg.SetString(DefaultTxt, -1, false);
		CMenuManagerSys.m_HideMouse = true;
		CMenuManagerSys.m_MouseBlockedToConfigureInput = true;
		CMenuManagerSys.EKeyCfgMode Mode = (CMenuManagerSys.EKeyCfgMode)Action.pCfg.GetInt(0);
		bool DoingCombination = Mode >= CMenuManagerSys.EKeyCfgMode.e_Combination;
		bool UseModifier = Mode != CMenuManagerSys.EKeyCfgMode.e_IgnoreModifier && !DoingCombination;
		bool Set = false;
		bool Done = false;
		bool WaitingForRelease = false;
		double LastCombiChangeTime = CToo.m_SystemTime;
		string Combi = string.Empty;
		string Section = Action.pCfg.m_pEntry.m_Section.m_Name;
		// Keyboard number from the last character of the section name, where '1' is the first
		// keyboard.
		int KeyboardNum = (Section.Length > 0) ? (Section[Section.Length - 1] - '1') : 0;
		CTooInterface Interface = CGameSys.m_pAttachedInput[(int)EInput.e_Keyboard1 + KeyboardNum];
		CToo.m_Ini.SetValue("Intern", "WaitingInput", true);
		while (!Done)
		{
			// Set again on every frame spent waiting.
			CInput.m_IgnoreKey = 2;
			yield return null;
			if (UseModifier)
			{
				// In modifier mode, held modifiers are shown as they are pressed.
				Action.pCfg.SetString((CInput.m_ModifierFlag != 0) ? CInput.AddModifierDesc(string.Empty, CInput.m_ModifierFlag) : DefaultTxt, -1, false);
			}
			if (DoingCombination)
			{
				string NewCombi = string.Empty;
				for (int i = 0; i < CInput.m_KeyCodeValue.Length; i++)
				{
					KeyCode Code = (KeyCode)CInput.m_KeyCodeValue.GetValue(i);
					if ((Action.Action != CMenuItem.EAction.e_AnyKeyCfg || Code < KeyCode.JoystickButton0 || Code > KeyCode.JoystickButton19) && Code != KeyCode.AltGr)
					{
						if (Mode == CMenuManagerSys.EKeyCfgMode.e_CombinationWithAllDirection || !CMenuManagerSys.IsInputUsedByIndependant(Mode, Interface, Code, 0))
						{
							if (CInput.GetKey(Code))
							{
								if (((Action.Action == CMenuItem.EAction.e_AnyKeyCfg && (Code < KeyCode.Mouse0 || Code > KeyCode.Mouse2)) || ((Code < KeyCode.Mouse0 || Code > KeyCode.Mouse6) && (Code < KeyCode.JoystickButton0 || Code > KeyCode.Joystick8Button19))) && (Mode == CMenuManagerSys.EKeyCfgMode.e_Escape || !CInput.GetKeyDown(EKey.e_Escape)))
								{
									string KeyName;
									if (CInput.m_KeyCodeToName.TryGetValue(Code, out KeyName))
									{
										if (NewCombi.Length > 0)
										{
											NewCombi += " + ";
										}
										NewCombi += KeyName;
									}
								}
								else if (CInput.GetKeyDown(Code))
								{
									CMenuManagerSys.RestoreInAction();
									Done = true;
								}
							}
						}
					}
				}
				if (WaitingForRelease)
				{
					if (NewCombi.Length == 0)
					{
						Done = true;
					}
				}
				else if (NewCombi != Combi)
				{
					Combi = NewCombi;
					LastCombiChangeTime = CToo.m_SystemTime;
					Action.pCfg.SetString((Combi.Length > 0) ? Combi : DefaultTxt, -1, false);
				}
				else if (CToo.m_SystemTime > LastCombiChangeTime + 1.5 && Combi.Length > 0)
				{
					CMenuManagerSys.RestoreInAction();
					CMenuManagerSys.SetKeyCfg(Action.pCfg.m_pEntry, Combi, true);
					Set = true;
					WaitingForRelease = true;
					CToo.m_Ini.SetValue("Intern", "WaitingInput", false);
					CGameSys.PlaySound(ESound.e_Sound_MenuMove, false, 0, 0, -1, 0, 1f);
				}
				else if (CToo.m_SystemTime > LastCombiChangeTime + 5.0)
				{
					CMenuManagerSys.RestoreInAction();
					Done = true;
				}
			}
			else if (CInput.AnyKeyDown())
			{
				for (int i = 0; i < CInput.m_KeyCodeValue.Length; i++)
				{
					KeyCode Code = (KeyCode)CInput.m_KeyCodeValue.GetValue(i);
					if (Action.Action != CMenuItem.EAction.e_AnyKeyCfg || Code < KeyCode.JoystickButton0 || Code > KeyCode.JoystickButton19)
					{
						if (CInput.GetKeyDown(Code))
						{
							if (!UseModifier || !CInput.IsModifier(Code))
							{
								CMenuManagerSys.RestoreInAction();
								if (((Action.Action == CMenuItem.EAction.e_AnyKeyCfg && (Code < KeyCode.Mouse0 || Code > KeyCode.Mouse2)) || ((Code < KeyCode.Mouse0 || Code > KeyCode.Mouse6) && (Code < KeyCode.JoystickButton0 || Code > KeyCode.Joystick8Button19))) && (Mode == CMenuManagerSys.EKeyCfgMode.e_Escape || !CInput.GetKeyDown(EKey.e_Escape)))
								{
									string KeyName;
									if (CInput.m_KeyCodeToName.TryGetValue(Code, out KeyName))
									{
										// Held modifiers are appended to the key name.
										if (UseModifier && CInput.m_ModifierFlag != 0)
										{
											KeyName = KeyName + " " + CInput.m_ModifierFlag;
										}
										CMenuManagerSys.SetKeyCfg(Action.pCfg.m_pEntry, KeyName, true);
										CGameSys.PlaySound(ESound.e_Sound_MenuMove, false, 0, 0, -1, 0, 1f);
										Set = true;
									}
								}
								Done = true;
								break;
							}
						}
					}
				}
			}
		}
		if (!Set)
		{
			CGameSys.PlaySound(ESound.e_Sound_MenuBuzz, false, 0, 0, -1, 0, 1f);
		}
		CGameSys.ProcessAllInput(false);
		CMenuManagerSys.m_HideMouse = false;
		CMenuManagerSys.m_MouseBlockedToConfigureInput = false;
		CMenuManagerSys.m_InRepeat = -1;
		CMenuManagerSys.m_LastInputTime = CToo.m_SystemTime + 0.5;
		CToo.m_Ini.SetValue("Intern", "WaitingInput", false);
		yield break;
	}

	/// <summary>
	/// Axis Num as config text: Num 2 on the negative side gives "AnalogAxeNeg 3".
	/// </summary>
	private static string GetAxisConfig(bool Neg, int Num)
	{
		return ((!Neg) ? "AnalogAxePos " : "AnalogAxeNeg ") + (Num + 1);
	}

	/// <summary>
	/// Button Num as config text: Num 0 gives "Button 1".
	/// </summary>
	private static string GetButtonConfig(int Num)
	{
		return "Button " + (Num + 1);
	}

	/// <summary>
	/// Tells whether Code, or the axis Axis when Code is KeyCode.None, is bound to one of the
	/// direction buttons of Interface. The buttons checked depend on Mode: e_AltUp and the next
	/// button; or from e_Up; or from e_Left; each time up to e_LastDirection. Axes are stored
	/// one-based and signed, so -3 matches Axis 2.
	/// </summary>
	private static bool IsInputUsedByIndependant(CMenuManagerSys.EKeyCfgMode Mode, CTooInterface Interface, KeyCode Code, int Axis = 0)
	{
		EInButton first;
		EInButton last;
		if (Mode == CMenuManagerSys.EKeyCfgMode.e_CombinationWithoutAltUpDown)
		{
			first = EInButton.e_AltUp;
			last = first + 1;
		}
		else
		{
			first = ((Mode != CMenuManagerSys.EKeyCfgMode.e_CombinationWithoutUpDown) ? EInButton.e_Left : EInButton.e_Up);
			last = EInButton.e_LastDirection;
		}
		for (EInButton button = first; button <= last; button++)
		{
			CInputCombination combination = Interface.m_Input[(int)button].m_Combination;
			if (Code != KeyCode.None)
			{
				if (combination.m_Button != null)
				{
					for (int i = 0; i < combination.m_Button.Length; i++)
					{
						if (combination.m_Button[i] == (int)Code)
						{
							return true;
						}
					}
				}
			}
			else if (combination.m_Axis != null)
			{
				int j = 0;
				while (j < combination.m_Axis.Length)
				{
					if (Mathf.Abs(combination.m_Axis[j]) - 1 == Axis)
					{
						return true;
					}
					j++;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Coroutine that binds a joystick button or axis, as KeyCfg does for keys. An axis counts as
	/// moved when it is non-zero and farther than a dead zone from where it rested at the start.
	/// Buttons count only within this joystick's range, and other keys cancel. The plain mode waits
	/// until everything is released before accepting, so input already held at the start is not
	/// bound. Combination mode collects buttons and axes as KeyCfg does.
	/// </summary>
	private static IEnumerator JoyCfg(CMenuItem.SAction Action)
	{
		CMenuManagerSys.BackupInAction(Action.pCfg);
		string DefaultTxt = Action.pCfg.GetString(1);
		Action.pCfg.SetString(DefaultTxt, -1, false);
		CMenuManagerSys.EKeyCfgMode Mode = (CMenuManagerSys.EKeyCfgMode)Action.pCfg.GetInt(0);
		CMenuManagerSys.m_HideMouse = true;
		CMenuManagerSys.m_MouseBlockedToConfigureInput = true;
		double LastCombiChangeTime = CToo.m_SystemTime;
		string Combi = string.Empty;
		CToo.m_Ini.SetValue("Intern", "WaitingInput", true);
		bool Set = false;
		bool Done = false;
		bool WaitingForRelease = false;
		bool DoingCombination = Mode >= CMenuManagerSys.EKeyCfgMode.e_Combination;
		float[] AxisStart = new float[CGameSys.es_NbJoystickAxis];
		string Section = Action.pCfg.m_pEntry.m_Section.m_Name;
		// Joystick number from the last character of the section name, where '1' is the first
		// joystick.
		int JoyNum = (Section.Length > 0) ? (Section[Section.Length - 1] - '1') : 0;
		CTooInterface Interface = CGameSys.m_pAttachedInput[(int)EInput.e_Joystick1 + JoyNum];
		CMenuManagerSys.m_HideMouse = true;
		CMenuManagerSys.m_MouseBlockedToConfigureInput = true;
		for (int i = 0; i < AxisStart.Length; i++)
		{
			AxisStart[i] = CInput.GetJoyAxis(JoyNum, i);
		}
		KeyCode FirstButton = KeyCode.Joystick1Button0 + JoyNum * CGameSys.es_NbJoyButton;
		KeyCode LastButton = KeyCode.Joystick1Button0 + (JoyNum + 1) * CGameSys.es_NbJoyButton - 1;
		CInput.m_IgnoreKey = 0;
		// Example: a dead zone of 0.5 gives min(0.5, 1 − 0.65) = 0.35.
		float MoveDeadZone = Mathf.Min(CMenuManagerSys.m_JoyDeadZone, Mathf.Max(0f, 1f - (CMenuManagerSys.m_JoyDeadZone + 0.15f)));
		bool EverythingUnpressed = false;
		while (!Done)
		{
			yield return null;
			if (DoingCombination)
			{
				string NewCombi = string.Empty;
				for (int i = 0; i < CInput.m_KeyCodeValue.Length; i++)
				{
					KeyCode Code = (KeyCode)CInput.m_KeyCodeValue.GetValue(i);
					if (Code < KeyCode.JoystickButton0 || Code > KeyCode.JoystickButton19)
					{
						if (Mode == CMenuManagerSys.EKeyCfgMode.e_CombinationWithAllDirection || !CMenuManagerSys.IsInputUsedByIndependant(Mode, Interface, Code, 0))
						{
							if (CInput.GetKey(Code))
							{
								if (Code >= FirstButton && Code <= LastButton)
								{
									if (NewCombi.Length > 0)
									{
										NewCombi += " + ";
									}
									NewCombi += CMenuManagerSys.GetButtonConfig(Code - FirstButton);
								}
								else if (Code < KeyCode.JoystickButton0 || Code > KeyCode.Joystick8Button19)
								{
									if (CInput.GetKeyDown(Code))
									{
										CMenuManagerSys.RestoreInAction();
										Done = true;
									}
								}
							}
						}
					}
				}
				for (int j = 0; j < 10; j++)
				{
					float JoyAxis = CInput.GetJoyAxis(JoyNum, j);
					if (JoyAxis != 0f && Mathf.Abs(JoyAxis - AxisStart[j]) > MoveDeadZone)
					{
						if (NewCombi.Length > 0)
						{
							NewCombi += " + ";
						}
						NewCombi += CMenuManagerSys.GetAxisConfig(JoyAxis < 0f, j);
					}
				}
				if (WaitingForRelease)
				{
					if (NewCombi.Length == 0)
					{
						Done = true;
					}
				}
				else if (NewCombi != Combi)
				{
					Combi = NewCombi;
					LastCombiChangeTime = CToo.m_SystemTime;
					Action.pCfg.SetString((Combi.Length > 0) ? Combi : DefaultTxt, -1, false);
				}
				else if (Combi.Length > 0 && CToo.m_SystemTime > LastCombiChangeTime + 1.5)
				{
					CMenuManagerSys.RestoreInAction();
					CMenuManagerSys.SetJoyCfg(Action.pCfg.m_pEntry, Combi, true);
					WaitingForRelease = true;
					CToo.m_Ini.SetValue("Intern", "WaitingInput", false);
					CGameSys.PlaySound(ESound.e_Sound_MenuMove, false, 0, 0, -1, 0, 1f);
				}
				else if (CToo.m_SystemTime > LastCombiChangeTime + 5.0)
				{
					CMenuManagerSys.RestoreInAction();
					Done = true;
				}
			}
			else
			{
				bool anyPressed = false;
				if (CInput.AnyKeyDown())
				{
					if (!EverythingUnpressed)
					{
						anyPressed = true;
					}
					else
					{
						for (int i = 0; i < CInput.m_KeyCodeValue.Length; i++)
						{
							KeyCode Code = (KeyCode)CInput.m_KeyCodeValue.GetValue(i);
							if (Code < KeyCode.JoystickButton0 || Code > KeyCode.JoystickButton19)
							{
								if (Input.GetKeyDown(Code))
								{
									if (Code >= FirstButton && Code <= LastButton)
									{
										CMenuManagerSys.RestoreInAction();
										CMenuManagerSys.SetJoyCfg(Action.pCfg.m_pEntry, CMenuManagerSys.GetButtonConfig(Code - FirstButton), true);
										Set = true;
										Done = true;
										break;
									}
									if (Code < KeyCode.JoystickButton0 || Code > KeyCode.Joystick8Button19)
									{
										CMenuManagerSys.RestoreInAction();
										Done = true;
										break;
									}
								}
							}
						}
					}
				}
				if (!Done)
				{
					for (int j = 0; j < 10; j++)
					{
						float JoyAxis = CInput.GetJoyAxis(JoyNum, j);
						if (JoyAxis != 0f && Mathf.Abs(JoyAxis - AxisStart[j]) > MoveDeadZone)
						{
							if (!EverythingUnpressed)
							{
								anyPressed = true;
							}
							else
							{
								CMenuManagerSys.RestoreInAction();
								CMenuManagerSys.SetJoyCfg(Action.pCfg.m_pEntry, CMenuManagerSys.GetAxisConfig(JoyAxis < 0f, j), true);
								Set = true;
								Done = true;
								break;
							}
						}
					}
				}
				if (!Done)
				{
					if (!anyPressed)
					{
						EverythingUnpressed = true;
					}
				}
			}
		}
		CGameSys.ProcessAllInput(false);
		CMenuManagerSys.m_HideMouse = false;
		CMenuManagerSys.m_MouseBlockedToConfigureInput = false;
		CMenuManagerSys.m_InRepeat = -1;
		CMenuManagerSys.m_LastInputTime = CToo.m_SystemTime + 0.5;
		// After a committed combination, the flag and the sound were already handled when it was
		// committed.
		if (!WaitingForRelease)
		{
			CToo.m_Ini.SetValue("Intern", "WaitingInput", false);
			CGameSys.PlaySound(Set ? ESound.e_Sound_MenuMove : ESound.e_Sound_MenuBuzz, false, 0, 0, -1, 0, 1f);
		}
		CInput.m_IgnoreKey = 60;
		yield break;
	}

	/// <summary>
	/// Saves a config and its text so RestoreInAction can put them back once.
	/// </summary>
	public static void BackupInAction(CCfg Cfg)
	{
		CMenuManagerSys.m_InActionCfgBak = Cfg;
		CMenuManagerSys.m_InActionValueBak = Cfg.GetString(-1);
	}

	public static void RestoreInAction()
	{
		if (CMenuManagerSys.m_InActionCfgBak != null)
		{
			CMenuManagerSys.m_InActionCfgBak.SetString(CMenuManagerSys.m_InActionValueBak, -1, false);
			CMenuManagerSys.m_InActionCfgBak = null;
		}
	}

	/// <summary>
	/// Hook asked while the menus sit idle; returning false closes the menus and starts the game.
	/// The base version always returns true.
	/// </summary>
	public virtual bool CheckInactivity()
	{
		return true;
	}

	public virtual void NewItemCreated(CMenu Menu)
	{
	}

	public virtual void OnEnter(CMenu Menu, CMenuItem pItem)
	{
	}

	/// <summary>
	/// Maps a render tag to a format, with "#ImageGiSize" counted as "#ImageGI". Unknown tags
	/// return false and leave f unchanged.
	/// </summary>
	public virtual bool GetRenderFormat(ref CMenuItem.ERenderFormat f, string Str)
	{
		if (Str.Equals("#Num", StringComparison.OrdinalIgnoreCase))
		{
			f = CMenuItem.ERenderFormat.e_Rf_Default;
		}
		else if (Str.Equals("#%", StringComparison.OrdinalIgnoreCase))
		{
			f = CMenuItem.ERenderFormat.e_Rf_Percent;
		}
		else if (Str.Equals("#Text", StringComparison.OrdinalIgnoreCase))
		{
			f = CMenuItem.ERenderFormat.e_Rf_Text;
		}
		else if (Str.Equals("#Image", StringComparison.OrdinalIgnoreCase))
		{
			f = CMenuItem.ERenderFormat.e_Rf_Image;
		}
		else if (Str.Equals("#ImageGI", StringComparison.OrdinalIgnoreCase) || Str.Equals("#ImageGiSize", StringComparison.OrdinalIgnoreCase))
		{
			f = CMenuItem.ERenderFormat.e_Rf_ImageGI;
		}
		else if (Str.Equals("#Entry", StringComparison.OrdinalIgnoreCase))
		{
			f = CMenuItem.ERenderFormat.e_Rf_Entry;
		}
		else
		{
			if (!Str.Equals("#None", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			f = CMenuItem.ERenderFormat.e_Rf_None;
		}
		return true;
	}

	/// <summary>
	/// Parsing and rendering hooks for game-specific syntax; the base versions handle nothing and
	/// return null or false.
	/// </summary>
	public virtual SVariableStatic ParseVariable(CMenu Menu, string Buf, ref int Offset)
	{
		return null;
	}

	public virtual bool ParseItemCommand(CMenuItem Item, ref string Command, string Buf, ref int Offset, CMenu pMenu, ref int ActionToCopy, ref int NextLine, ref bool ToJustify)
	{
		return false;
	}

	public virtual bool ParseItemAction(CMenuItem Item, CMenuItem.SAction Action, string Command, string Buf, ref int Offset, CMenu pMenu)
	{
		return false;
	}

	public virtual bool RenderAlternateItem(CMenuItem Item, Vector2 Pos, ref CGraphicItem.ERenderFlag Flag, bool Selected, CMenu pMenu)
	{
		return false;
	}

	/// <summary>
	/// Tells whether the screen must be cleared before drawing the menu. It need not be with a 3D
	/// background, or for a menu over a running game while the game view is available. No menu at
	/// all means clear.
	/// </summary>
	public static bool NeedClearing(CMenu pMenu = null)
	{
		if (pMenu == null)
		{
			pMenu = CMenuManagerSys.m_pTopMenu;
			if (pMenu == null)
			{
				return true;
			}
		}
		return !CMenu.m_Background3D && ((pMenu.m_Flag & CMenu.EFlag.es_BgGame) == 0 || !CMenuManagerSys.m_BgGameAvailable);
	}

	/// <summary>
	/// Applies the screen mode of pMenu (the top menu by default) only when it differs from the
	/// cached mode, optionally clearing the screen, and publishes the new virtual borders. Returns
	/// the mode in use.
	/// </summary>
	public static EScreenMode SetViewPort(CMenu pMenu = null, bool Clear = false)
	{
		if (pMenu == null)
		{
			pMenu = CMenuManagerSys.m_pTopMenu;
		}
		EScreenMode screenMode = pMenu.GetScreenMode();
		if (screenMode != CMenuManagerSys.m_ScreenMode)
		{
			CMenuManagerSys.m_ScreenMode = screenMode;
			if (Clear && CMenuManagerSys.NeedClearing(pMenu))
			{
				CGui.Clear(false, 1f);
			}
			CGui.CScreenConfig screenConfig = CGui.ResetMatrix(screenMode);
			CMenuManagerSys.m_ScreenBorderLeft.SetValue((double)screenConfig.m_VirtualScreenBorder.x);
			CMenuManagerSys.m_ScreenBorderRight.SetValue((double)screenConfig.m_VirtualScreenBorder.xMax);
			CMenuManagerSys.m_ScreenBorderTop.SetValue((double)screenConfig.m_VirtualScreenBorder.y);
			CMenuManagerSys.m_ScreenBorderBottom.SetValue((double)screenConfig.m_VirtualScreenBorder.yMax);
		}
		return CMenuManagerSys.m_ScreenMode;
	}

	/// <summary>
	/// Re-justifies every item whose text has no arguments, each with its own font, after the text
	/// changes. A null top or current menu is pointed at slot 0 during the pass; the top menu is
	/// restored afterwards, but a null current menu comes back as slot 0. The previous font is
	/// restored at the end.
	/// </summary>
	public static void Rejustify()
	{
		CTooFontEx font = CGui.m_Font;
		CMenu pTopMenu = CMenuManagerSys.m_pTopMenu;
		CMenu pCurrentMenu = CMenuManagerSys.m_pCurrentMenu;
		if (CMenuManagerSys.m_pTopMenu == null)
		{
			CMenuManagerSys.m_pTopMenu = CMenuManagerSys.m_pMenu[0];
		}
		if (pCurrentMenu == null)
		{
			pCurrentMenu = CMenuManagerSys.m_pMenu[0];
		}
		for (int i = 0; i < CMenuManagerSys.m_NbMenu; i++)
		{
			CMenu menu = CMenuManagerSys.m_pMenu[i];
			for (int j = 0; j < menu.m_NbItem; j++)
			{
				CGraphicItem gi = menu.m_pItem[j].m_gi;
				if (gi.m_pTextArg == null)
				{
					gi.m_pFont.CopyFrom(gi.m_FontParam);
					CGui.SetFont(gi.m_pFont);
					gi.Justify(null, true);
				}
			}
		}
		CMenuManagerSys.m_pTopMenu = pTopMenu;
		CMenuManagerSys.m_pCurrentMenu = pCurrentMenu;
		CGui.SetFont(font);
	}

	/// <summary>
	/// Reloads the top menu.
	/// </summary>
	public virtual void Reload(CMenu.EReload Flag = CMenu.EReload.e_Default)
	{
		CMenuManagerSys.Reload(CMenuManagerSys.m_pTopMenu, Flag);
	}

	/// <summary>
	/// Re-runs pMenu's Init from its source with a bumped global load count; if the reload changed
	/// the top menu, it is put back.
	/// </summary>
	public static void Reload(CMenu pMenu, CMenu.EReload Flag = CMenu.EReload.e_Default)
	{
		if (pMenu != null)
		{
			CMenu.m_GlobalLoadCount++;
			CMenu pTopMenu = CMenuManagerSys.m_pTopMenu;
			pMenu.Init(null, Flag);
			if (CMenuManagerSys.m_pTopMenu != pTopMenu)
			{
				CMenuManagerSys.m_pTopMenu = pTopMenu;
				CMenuManagerSys.SetCurrentMenu(pTopMenu);
			}
		}
	}

	public virtual void Dispose()
	{
		this.Uninit();
	}

	internal static void Log(string Str)
	{
		Debug.Log(Str);
	}

	/// <summary>
	/// Loads all menus. Menu files come from m_Path and, when set, from m_AdditionalPath: for each
	/// folder, the order in its MenuList file plus the .menu files found there. A name in the
	/// additional folder replaces the same name, case-insensitive, in the main folder. Slot 0 is
	/// Global.Def, which must create exactly five runtime variables and provides the arrow,
	/// input-tip and fps items by name. Returns true when at least one menu file was loaded.
	/// </summary>
	public virtual bool Init(string DirName, string TextFile)
	{
		int menuIndex = 0;
		CAssert.Check(CMenuManagerSys.m_pMenu == null, string.Empty);
		CMenuManagerSys.m_pCurrent = this;
		CMenuManagerSys.m_StopWatch.Start(true);
		CMenuManagerSys.InitScreenResolutions();
		CMenuManagerSys.m_pHelp = CGameSys.TrackEntry("Game", "Help", 1f);
		CMenuManagerSys.m_pCarretX = CGameSys.TrackEntry("Intern", "CarretX", 0f);
		CMenuManagerSys.m_pCarretY = CGameSys.TrackEntry("Intern", "CarretY", 0f);
		CMenuManagerSys.m_pItemXr = CGameSys.TrackEntry("Intern", "ItemXr", 0f);
		CMenuManagerSys.m_pItemYd = CGameSys.TrackEntry("Intern", "ItemYd", 0f);
		CMenuManagerSys.m_pSlided = CGameSys.TrackEntry("Intern", "Slided", 0f);
		CMenuManagerSys.m_pWay = CGameSys.TrackEntry("Intern", "Way", 0f);
		CMenuManagerSys.m_ScreenBorderLeft = CGameSys.TrackEntry("Intern", "ScreenBorderLeft", 0f);
		CMenuManagerSys.m_ScreenBorderRight = CGameSys.TrackEntry("Intern", "ScreenBorderRight", 0f);
		CMenuManagerSys.m_ScreenBorderTop = CGameSys.TrackEntry("Intern", "ScreenBorderTop", 0f);
		CMenuManagerSys.m_ScreenBorderBottom = CGameSys.TrackEntry("Intern", "ScreenBorderBottom", 0f);
		CMenuManagerSys.m_InputTip = CGameSys.TrackEntry("Intern", "InputTip", -1f);
		// Settings read before any menu is parsed.
		CMenuManagerSys.m_HardwareCursor = CToo.m_Ini.GetBool("Menu", "HardwareCursor", false);
		CMenuManagerSys.m_JoyDeadZone = Mathf.Clamp(CToo.m_Ini.GetFloat("Menu", "JoyDeadZone", 0.5f), 0f, 0.95f);
		CMenuItem.m_pCfgStack = null;
		CMenuItem.m_pParamStack = null;
		CMenuManagerSys.m_pCursor = CImage.Get("Menu/Cursor", true, false);
		CMenuManagerSys.m_pCursorLeft = CImage.Get("Menu/CursorLeft", true, false);
		CMenuManagerSys.m_pCursorRight = CImage.Get("Menu/CursorRight", true, false);
		CMenuManagerSys.m_pCursorUp = CImage.Get("Menu/CursorUp", true, false);
		CMenuManagerSys.m_pCursorDown = CImage.Get("Menu/CursorDown", true, false);
		CMenuManagerSys.m_Cursor.x = 640f;
		CMenuManagerSys.m_Cursor.y = 720f - CMenuManagerSys.m_CursorZone.height;
		CMenuManagerSys.m_CursorZone.x = -16f;
		CMenuManagerSys.m_CursorZone.xMax = 16f;
		CMenuManagerSys.m_CursorZone.y = -16f;
		CMenuManagerSys.m_CursorZone.yMax = 16f;
		CMenuManagerSys.m_SelectLeft = "▶";
		CMenuManagerSys.m_SelectRight = "◀";
		CMenuManagerSys.m_SelectUp = "▼";
		CMenuManagerSys.m_SelectDown = "▲";
		CToo.m_Ini.SetValue("VideoMode", "NbDevice", 0ul);
		CMenuItem.m_FakeCfg.NewParam();
		CMenuManagerSys.m_Path = DirName + '/';
		string[][] fileLists = new string[2][];
		char[] separators = new char[]
		{
			'\n'
		};
		for (int listIndex = 0; listIndex < fileLists.Length; listIndex++)
		{
			string path = (listIndex == 0) ? CMenuManagerSys.m_Path : CMenuManagerSys.m_AdditionalPath;
			if (path != null)
			{
				// MenuList holds one file name per line; FindFiles receives that list together
				// with the folder's *.menu search.
				fileLists[listIndex] = CToo.GetTokenNoEmpty(CTooFile.ReadAllFile(path + "MenuList", true), separators);
				fileLists[listIndex] = CTooFile.FindFiles(path, "*.menu", true, false, fileLists[listIndex]);
				if (fileLists[listIndex] != null)
				{
					CMenuManagerSys.m_NbMenu += fileLists[listIndex].Length;
				}
				// Example: 10 main files and 3 additional ones, one of which shares a main name,
				// give 12 files and, with Global.Def, 13 slots.
				if (listIndex == 1)
				{
					for (int i = 0; i < fileLists[listIndex].Length; i++)
					{
						string lowerName = fileLists[listIndex][i].ToLowerInvariant();
						string[] mainList = fileLists[0];
						int mainCount = mainList.Length;
						for (int j = 0; j < mainCount; j++)
						{
							string mainName = mainList[j];
							if (mainName != null && mainName.ToLowerInvariant().Equals(lowerName))
							{
								fileLists[0][j] = null;
								CMenuManagerSys.m_NbMenu--;
								break;
							}
						}
					}
				}
			}
		}
		if (CMenuManagerSys.m_NbMenu != 0)
		{
			CMenuManagerSys.m_NbMenu++;
			CMenuManagerSys.m_pMenu = CArray.NewCMenu(CMenuManagerSys.m_NbMenu);
			CMenuManagerSys.m_pMenu[0].StaticInit();
			CAssert.Check(CMenu.m_NbVariableRT == 5, string.Empty);
			CMenuManagerSys.m_pMenu[0].Init("Global.Def", default(CMenu.EReload));
			for (int i = 0; i < CMenuManagerSys.m_pMenu[0].m_NbItem; i++)
			{
				CMenuItem item = CMenuManagerSys.m_pMenu[0].m_pItem[i];
				string name = item.m_gi.m_Name;
				if (name.Equals("DrawFps"))
				{
					CMenuManagerSys.m_pDrawFps = item;
				}
				else if (name.Equals("InputTip"))
				{
					CMenuManagerSys.m_pInputTip = item;
				}
				else if (CToo.StartsWith(name, "Arrow", 0))
				{
					name = name.Substring("Arrow".Length);
					if (name.Equals("Left"))
					{
						CMenuManagerSys.m_pArrowLeft = item;
					}
					else if (name.Equals("Right"))
					{
						CMenuManagerSys.m_pArrowRight = item;
					}
					else if (name.Equals("Up"))
					{
						CMenuManagerSys.m_pArrowUp = item;
					}
					else if (name.Equals("Down"))
					{
						CMenuManagerSys.m_pArrowDown = item;
					}
				}
			}
			menuIndex = 1;
			for (int listIndex = 0; listIndex < fileLists.Length; listIndex++)
			{
				if (fileLists[listIndex] != null)
				{
					foreach (string fileName in fileLists[listIndex])
					{
						if (fileName != null)
						{
							CMenuManagerSys.m_pMenu[menuIndex++].Init(fileName, default(CMenu.EReload));
						}
					}
				}
			}
		}
		// When no menu files exist, nothing is loaded and menuIndex stays at 0, matching m_NbMenu.
		CAssert.Check(menuIndex == CMenuManagerSys.m_NbMenu, string.Empty);
		// m_Apply is reset to the label "Apply" with no action array.
		CMenuManagerSys.m_Apply.m_gi.m_InternalText = "Apply";
		CMenuManagerSys.m_Apply.m_gi.m_pText = null;
		CMenuManagerSys.m_Apply.m_pAction = null;
		CMenuManagerSys.m_NbSavedCfg = 0;
		Debug.LogFormat("\t{0:D} Menus loaded in {1:0.00}s; {2:D} Items; {3:D} Actions; {4:D} VarRT\n", new object[]
		{
			CMenuManagerSys.m_NbMenu,
			CMenuManagerSys.m_StopWatch.GetElapsedMs() * 0.001f,
			CMenu.m_NbTotalItem,
			CMenuItem.m_NbTotalAction,
			CMenu.m_NbVariableRT
		});
		CMenuManagerSys.m_pCurrentMenu = null;
		CMenuManagerSys.m_pTopMenu = null;
		CMenuManagerSys.m_MouseBlockedToConfigureInput = false;
		CToo.m_Ini.SetValue("VideoMode", "DeviceNum", 0ul);
		CMenuManagerSys.m_pCrashMenu = CMenuManagerSys.GetMenu("Crash");
		CMenuItem.m_CurrentParsedMenu = null;
		CMenuItem.m_CurrentParsedItem = null;
		CMenu.m_pVarFont = null;
		CMenu.m_pInitVariable = null;
		CMenu.m_ParsedFile = string.Empty;
		return CMenuManagerSys.m_NbMenu > 1;
	}

	/// <summary>
	/// Tears down what Init built. While the ini still exists, pending key prompts and unapplied
	/// configs are restored. Then the images are released, the font chain is unlinked, and all
	/// tables and config stacks are cleared.
	/// </summary>
	public virtual void Uninit()
	{
		CTooFontEx font = CMenuManagerSys.m_p1stFont;
		if (CToo.m_Ini != null)
		{
			CMenuManagerSys.RestoreInAction();
			CMenuManagerSys.RestoreCfg();
		}
		CMenuManagerSys.m_pCurrentMenu = null;
		CMenuManagerSys.m_pTopMenu = null;
		if (CMenuManagerSys.m_pCursor != null)
		{
			CMenuManagerSys.m_pCursor.Release();
			CMenuManagerSys.m_pCursor = null;
		}
		if (CMenuManagerSys.m_pCursorLeft != null)
		{
			CMenuManagerSys.m_pCursorLeft.Release();
			CMenuManagerSys.m_pCursorLeft = null;
		}
		if (CMenuManagerSys.m_pCursorRight != null)
		{
			CMenuManagerSys.m_pCursorRight.Release();
			CMenuManagerSys.m_pCursorRight = null;
		}
		if (CMenuManagerSys.m_pCursorUp != null)
		{
			CMenuManagerSys.m_pCursorUp.Release();
			CMenuManagerSys.m_pCursorUp = null;
		}
		if (CMenuManagerSys.m_pCursorDown != null)
		{
			CMenuManagerSys.m_pCursorDown.Release();
			CMenuManagerSys.m_pCursorDown = null;
		}
		if (CMenuManagerSys.m_pImageSelected != null)
		{
			CMenuManagerSys.m_pImageSelected.Release();
			CMenuManagerSys.m_pImageSelected = null;
		}
		while (font != null)
		{
			CTooFontEx nextFont = font.m_Next as CTooFontEx;
			font.m_Next = null;
			font = nextFont;
		}
		CMenuManagerSys.m_p1stFont = null;
		CMenuManagerSys.m_NbText = 0;
		CMenuManagerSys.m_NbMenu = 0;
		CMenuManagerSys.m_pMenu = null;
		CMenuManagerSys.m_pRawText = null;
		CMenuManagerSys.m_pDefaultRawText = null;
		if (CMenuItem.m_pCfgStack != null)
		{
			CMenuItem.m_pCfgStack.Clear();
			CMenuItem.m_pCfgStack = null;
		}
		if (CMenuItem.m_pParamStack != null)
		{
			CMenuItem.m_pParamStack.Clear();
			CMenuItem.m_pParamStack = null;
		}
	}

	/// <summary>
	/// Loads a language and sets the culture from its "LanguageCode" text; the item layout is
	/// redone only when an earlier language is being replaced.
	/// </summary>
	public static void ParseLanguageFile(string Name, int Alternate = 0, string DirName = "Text")
	{
		bool firstLoad = CMenuSys.m_LocalText == null;
		CMenuSys.ParseLanguageFile(DirName, Name, Alternate);
		CToo.InitLanguageCulture(CMenuManagerSys.GetTextDirect("LanguageCode", false, false));
		if (!firstLoad)
		{
			CMenuManagerSys.Rejustify();
		}
	}

	/// <summary>
	/// Per-frame menu update, guarded against re-entry: a nested call returns true at once. A crash
	/// inside is logged with the item being parsed and the game context, the rendering flag is
	/// cleared, and the result becomes whether a menu is open. Returns false when the menu system
	/// has closed or asked to stop.
	/// </summary>
	public static bool Process()
	{
		if (CMenuManagerSys.m_InProcess)
		{
			return true;
		}
		bool result = false;
		CMenuManagerSys.m_InProcess = true;
		CLoop.Enter(ELoop.e_MenuProcessing);
		try
		{
			result = CMenuManagerSys.ProcessSub();
			CLoop.Exit(ELoop.e_MenuProcessing);
		}
		catch (Exception crash)
		{
			CLoop.Log("Crashing in Menu Process", crash, CMenuItem.GetCurrentInfo() + CGameSys.m_pCurrent.GetCrashContext());
			result = (CMenuManagerSys.m_pTopMenu != null);
			CMenuManagerSys.m_Rendering = false;
			CLoop.Check(ELoop.e_MenuProcessing, crash);
		}
		CMenuManagerSys.m_InProcess = false;
		return result;
	}

	/// <summary>
	/// Processes one frame of menu input in a fixed order: the one-shot exit, the dev reload, the
	/// mouse position, text editing, Tab and Escape, suspended actions, and opening the main menu
	/// when nothing is shown. Then come TimeBack and Escape, the scroll wheel, the input tip, the
	/// attached inputs, the help refresh and inactivity. Returns false when the menus close or an
	/// action asks to stop.
	/// </summary>
	public static bool ProcessSub()
	{
		int firstInput = 0;
		bool mouseMoved = false;
		if (CMenuManagerSys.m_ExitFromLastOnEnter)
		{
			CMenuManagerSys.m_ExitFromLastOnEnter = false;
			return false;
		}
		if (CGameSys.m_pDevMode.GetBool() && CMenuManagerSys.m_pTopMenu != null)
		{
			CMenu.EReload reload = default(CMenu.EReload);
			if (CMenuManagerSys.m_AutoReload)
			{
				reload = CMenu.EReload.e_Default;
				CMenuManagerSys.m_AutoReload = false;
			}
			if (reload != default(CMenu.EReload))
			{
				CMenuManagerSys.m_pCurrent.Reload(reload);
				return true;
			}
		}
		if (!CMenuManagerSys.m_MouseBlockedToConfigureInput)
		{
			CGui.ResetMatrix((CMenuManagerSys.m_pTopMenu != null) ? CMenuManagerSys.m_pTopMenu.GetScreenMode() : EScreenMode.e_Wide);
			CGui.UpdateMousePos();
			// Any mouse movement, or a request already pending, keeps the focus check alive for
			// this frame.
			if (CGui.m_VirtualMousePos != CMenuManagerSys.m_Cursor || CMenuManagerSys.m_MouseCheckFocus)
			{
				CMenuManagerSys.m_Cursor = CGui.m_VirtualMousePos;
				CMenuManagerSys.m_MouseCheckFocus = true;
				mouseMoved = true;
			}
			else
			{
				CMenuManagerSys.m_MouseCheckFocus = false;
			}
		}
		bool ret = true;
		if (CMenuManagerSys.m_InTextInput)
		{
			// While editing, nothing else is processed.
			ret &= CMenuManagerSys.TextInputing();
			if (CMenuManagerSys.m_InTextInput)
			{
				return true;
			}
		}
		if (CMenuManagerSys.m_TopMenuJustSet > 0)
		{
			CMenuManagerSys.m_TopMenuJustSet--;
		}
		CMenuManagerSys.m_TabPressed = false;
		CMenuManagerSys.m_EscPressed = CMenuManagerSys.m_ForceEscape;
		CMenuManagerSys.m_ForceEscape = false;
		if (CInput.AnyKeyDown() && !CMenuManagerSys.m_MouseBlockedToConfigureInput)
		{
			if (Input.GetKeyDown(KeyCode.Tab))
			{
				CMenuManagerSys.m_TabPressed = true;
			}
			if (CInput.GetKeyDown(EKey.e_Escape))
			{
				CMenuManagerSys.m_EscPressed = true;
			}
		}
		// Suspended actions resume deepest first: the highest active slot runs before the ones
		// below it, and an action that suspends again ends the frame.
		if (CMenuManagerSys.m_Suspended[0].Active())
		{
			int i;
			for (i = 0; i < CMenuManagerSys.m_Suspended.Length - 1; i++)
			{
				if (!CMenuManagerSys.m_Suspended[i + 1].Active())
				{
					break;
				}
			}
			while (i >= 0)
			{
				CMenuManagerSys.CSuspended suspended = CMenuManagerSys.m_Suspended[i];
				CMenuItem pItem = suspended.m_pItem;
				suspended.Clear();
				ret &= CMenuManagerSys.DoAction(pItem, suspended.m_Link, suspended.m_Way, suspended.m_Flag, suspended.m_pApplyOnItem, suspended.m_CurrentIndex);
				if (suspended.Active())
				{
					return ret;
				}
				i--;
			}
			if (!ret)
			{
				return false;
			}
		}
		int lastInactivity = CMenuManagerSys.m_Inactivity;
		// Inactivity restarts from 1 each frame and only grows again at the end of the frame when
		// no input arrived.
		CMenuManagerSys.m_Inactivity = ((CMenuManagerSys.m_Inactivity != 0) ? 1 : 0);
		CToo.m_Ini.SetValue("Intern", "Time", CToo.m_SystemTime);
		if (CMenuManagerSys.m_pTopMenu == null)
		{
			// Falls back to the last loaded menu when the main menu doesn't exist.
			CMenuManagerSys.SetTopMenu(CMenuManagerSys.GetMenu(CMenuManagerSys.m_MainMenu), CMenuManagerSys.ESetTopMenuFlag.e_STM_HandleCfg | CMenuManagerSys.ESetTopMenuFlag.e_STM_DoExit);
			if (CMenuManagerSys.m_pTopMenu == null)
			{
				Debug.LogWarningFormat("Warning: no '{0}' found\n", new object[]
				{
					CMenuManagerSys.m_MainMenu + ".menu"
				});
				if (CMenuManagerSys.m_pMenu != null)
				{
					CAssert.Check(CMenuManagerSys.m_NbMenu >= 1, string.Empty);
					CMenuManagerSys.SetTopMenu(CMenuManagerSys.m_pMenu[CMenuManagerSys.m_NbMenu - 1], CMenuManagerSys.ESetTopMenuFlag.e_STM_Default);
				}
			}
			if (CMenuManagerSys.m_pTopMenu == null)
			{
				return false;
			}
		}
		// A TimeBack of -2 disables Escape.
		if (CMenuManagerSys.m_pTopMenu.m_TimeBack == -2f && CMenuManagerSys.m_EscPressed)
		{
			CMenuManagerSys.m_EscPressed = false;
		}
		// A non-zero TimeBack escapes automatically and publishes the seconds left. Example: with
		// 10 s and the menu entered 3.4 s ago, it shows round(6.6) = 7.
		float timeBack = (float)((int)CMenuManagerSys.m_pTopMenu.GetTimeBack());
		if (timeBack != 0f)
		{
			CToo.m_Ini.SetValue("Intern", "TimeBack", (double)Mathf.Max(0f, Mathf.Round(timeBack - (float)(CToo.m_Time - CMenuManagerSys.m_MenuEnterTime))));
			if (CMenuManagerSys.m_MenuEnterTime + (double)timeBack <= CToo.m_Time)
			{
				CMenuManagerSys.m_EscPressed = true;
			}
		}
		// Input axes are reset when backing out resumes the game or changes the menu, so the key
		// press doesn't carry over.
		if (CMenuManagerSys.m_EscPressed)
		{
			CMenu pTopMenu = CMenuManagerSys.m_pTopMenu;
			bool wasRunningGame = CMenuManagerSys.RunGame();
			CMenuManagerSys.m_EscPressed = false;
			if (!CMenuManagerSys.DefaultBack(true))
			{
				if (CMenuManagerSys.m_pTopMenu == null || CMenuManagerSys.RunGame())
				{
					Input.ResetInputAxes();
				}
				return false;
			}
			if (CMenuManagerSys.m_pTopMenu == null)
			{
				return true;
			}
			if ((!wasRunningGame && CMenuManagerSys.RunGame()) || CMenuManagerSys.m_pTopMenu != pTopMenu)
			{
				Input.ResetInputAxes();
			}
		}
		if (CMenuManagerSys.m_HideMouse)
		{
			return true;
		}
		if (CMenuManagerSys.m_pFocusItem == null)
		{
			return true;
		}
		CAssert.Check(CMenuManagerSys.m_pTopMenu != null, string.Empty);
		// The scroll wheel activates scroll-flagged items, which may close the menus.
		float scroll = CInput.GetBinaryAxis("Mouse ScrollWheel");
		if (scroll < 0f)
		{
			CMenuManagerSys.m_pTopMenu.ActivateFlaggedItem(CMenuItem.EFlag.es_ScrollDown, 1, true, true);
		}
		else if (scroll > 0f)
		{
			CMenuManagerSys.m_pTopMenu.ActivateFlaggedItem(CMenuItem.EFlag.es_ScrollUp, -1, true, true);
		}
		if (CMenuManagerSys.m_pTopMenu == null)
		{
			return false;
		}
		// The left/right tip names two keys from the key section of the last used interface. The
		// index is raised to at least 1, so the mouse (interface 0) reads the section of interface
		// 1.
		bool needTip = (CMenuManagerSys.m_pFocusItem.m_Flag & CMenuItem.EFlag.es_SelectLR) != 0 && CMenuManagerSys.m_LastUsedInterface != EInput.e_Mouse;
		if (needTip != CMenuManagerSys.m_NeedInputTip)
		{
			CMenuManagerSys.m_NeedInputTip = needTip;
			if (needTip)
			{
				string tip = CMenuManagerSys.GetTextDirect("MenuTipLR", true, false);
				string sectionForInterface = CGameSys.GetSectionForInterface((EInput)Mathf.Max(1, (int)CMenuManagerSys.m_LastUsedInterface));
				tip = string.Format(tip, CToo.m_Ini.GetString(sectionForInterface, CGameSys.m_pKeyIniString[12], "<None>"), CToo.m_Ini.GetString(sectionForInterface, CGameSys.m_pKeyIniString[14], "<None>"));
				CMenuManagerSys.m_InputTip.SetValue(tip);
			}
			else
			{
				CMenuManagerSys.m_InputTip.SetValue(-1.0);
			}
		}
		CAssert.Check(CMenuManagerSys.m_pTopMenu != null, string.Empty);
		bool mouseOnly = (CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_OnlyInputFromMouse) != 0;
		int inputIndex;
		// One input is handled per frame: the loop stops at the first input that acted, and inputs
		// with nothing pressed are passed over. Index 0 is the mouse.
		for (inputIndex = firstInput; inputIndex < CGameSys.m_pAttachedInput.Length; inputIndex++)
		{
			CTooInterface input = CGameSys.m_pAttachedInput[inputIndex];
			if (!input.m_Available)
			{
				continue;
			}
			bool isMouse = inputIndex == 0;
			bool otherButtons = false;
			if (!isMouse)
			{
				// A menu opened earlier in this same call leaves m_TopMenuJustSet at 2, so
				// keyboard and joystick input waits a frame.
				if (CMenuManagerSys.m_TopMenuJustSet >= 2)
				{
					break;
				}
				CMenuManagerSys.m_MousePercent = -1f;
			}
			if (mouseOnly && !isMouse)
			{
				otherButtons = true;
			}
			else if (isMouse && (CMenuManagerSys.Activated(input, EInButton.e_1stMenuButton) || CMenuManagerSys.m_MouseActivatedOnNextCheck))
			{
				CMenuManagerSys.m_MouseActivatedOnNextCheck = false;
				// A click away from the last focused area, or where no side is known, asks for a
				// new focus check. A click on one side of a left/right item runs it in that
				// direction.
				if (CMenuManagerSys.m_MouseRelativePos == 0 || (mouseMoved && !CMenuManagerSys.m_LastMouseIn.Contains(CMenuManagerSys.m_Cursor)))
				{
					CMenuManagerSys.m_MouseCheckFocus = true;
				}
				if (CMenuManagerSys.m_MouseRelativePos != 0)
				{
					if (!CMenuManagerSys.DoAction(null, EItemLink.e_IL_UnderCursor, CMenuManagerSys.m_MouseRelativePos, 0, null, 0))
					{
						return false;
					}
					CMenuManagerSys.m_MouseCheckFocus = true;
				}
			}
			else if (!isMouse && CMenuManagerSys.Activated(input, EInButton.e_Up))
			{
				// Up/down and left/right buttons all move the focus; the two menu buttons further
				// down change a left/right item down or up.
				CMenuManagerSys.SelectItem(-1);
			}
			else if (!isMouse && CMenuManagerSys.Activated(input, EInButton.e_Down))
			{
				CMenuManagerSys.SelectItem(1);
			}
			else if (CMenuManagerSys.Activated(input, EInButton.e_MenuBack))
			{
				if (!CMenuManagerSys.DefaultBack(false))
				{
					return false;
				}
			}
			else if (!isMouse && CMenuManagerSys.Activated(input, EInButton.e_Left))
			{
				CMenuManagerSys.SelectItem(-1);
			}
			else if (!isMouse && CMenuManagerSys.Activated(input, EInButton.e_LastDirection))
			{
				CMenuManagerSys.SelectItem(1);
			}
			else if (!isMouse && CMenuManagerSys.Activated(input, EInButton.e_MenuLower))
			{
				if ((CMenuManagerSys.m_pFocusItem.m_Flag & CMenuItem.EFlag.es_SelectLR) != 0 && !CMenuManagerSys.DoAction(CMenuManagerSys.m_pFocusItem, EItemLink.e_IL_Focus, -1, 0, null, 0))
				{
					return false;
				}
			}
			else if (!isMouse && CMenuManagerSys.Activated(input, EInButton.e_LastMenuButton))
			{
				if ((CMenuManagerSys.m_pFocusItem.m_Flag & CMenuItem.EFlag.es_SelectLR) != 0 && !CMenuManagerSys.DoAction(CMenuManagerSys.m_pFocusItem, EItemLink.e_IL_Focus, 1, 0, null, 0))
				{
					return false;
				}
			}
			else
			{
				otherButtons = true;
			}
			if (otherButtons)
			{
				int k;
				// Remaining buttons: the first menu button, then open-menu; mouse-only menus skip
				// the first one. A mouse press with no known side only requests a focus check.
				for (k = mouseOnly ? 1 : 0; k < CMenuManagerSys.m_OtherButtonToProcess.Length; k++)
				{
					if (CMenuManagerSys.Activated(input, CMenuManagerSys.m_OtherButtonToProcess[k]))
					{
						if (isMouse)
						{
							if (CMenuManagerSys.m_MouseRelativePos == 0)
							{
								CMenuManagerSys.m_MouseCheckFocus = true;
							}
							if (CMenuManagerSys.m_MouseRelativePos == 0)
							{
								continue;
							}
						}
						bool ok = isMouse ? CMenuManagerSys.DoAction(null, EItemLink.e_IL_UnderCursor, CMenuManagerSys.m_MouseRelativePos, 0, null, 0) : CMenuManagerSys.DoAction(CMenuManagerSys.m_pFocusItem, EItemLink.e_IL_Focus, 1, 0, null, 0);
						if (!ok)
						{
							return false;
						}
						break;
					}
				}
				// Nothing pressed on this input: the mouse also ends any drag, and the next input
				// is tried.
				if (k == CMenuManagerSys.m_OtherButtonToProcess.Length)
				{
					if (isMouse)
					{
						CMenuManagerSys.m_MouseDrag = 0L;
					}
					continue;
				}
			}
			break;
		}
		// Stopping before the end of the inputs means some input acted.
		if (inputIndex < CGameSys.m_pAttachedInput.Length)
		{
			CMenuManagerSys.m_LastUsedInterface = (EInput)inputIndex;
		}
		if (inputIndex < CGameSys.m_pAttachedInput.Length || mouseMoved)
		{
			CMenuManagerSys.GotSomeInput();
		}
		// A mouse action hides the help text and checks the focus. Other inputs refresh the help
		// box for the focused item, with the current menu set to the focus menu.
		if (inputIndex == 0)
		{
			if (CMenuManagerSys.m_pHelpBox != null)
			{
				CMenuManagerSys.m_pHelpBox.ClearHelpText();
			}
			CMenuManagerSys.m_MouseCheckFocus = true;
		}
		else if (inputIndex < CGameSys.m_pAttachedInput.Length && CMenuManagerSys.m_pFocusItem != null && CMenuManagerSys.m_pFocusItem.m_gi.HasHelp() && CMenuManagerSys.m_pHelpBox != null)
		{
			CMenuManagerSys.m_pCurrentMenu = CMenuManagerSys.m_pFocusMenu;
			CMenuManagerSys.m_pHelpBox.GetHelpText(CMenuManagerSys.m_pFocusItem.m_gi, CMenuManagerSys.m_pFocusItem);
		}
		CMenuManagerSys.m_ExitFromLastOnEnter = false;
		// With no input and no movement, the counter grows by frame time, and CheckInactivity may
		// end the menus, save the ini and start the game unpaused.
		if (inputIndex == CGameSys.m_pAttachedInput.Length && lastInactivity != 0 && !mouseMoved)
		{
			CMenuManagerSys.m_Inactivity = (int)((float)lastInactivity + CGameSys.m_TimeByFrame);
			if (!CMenuManagerSys.m_pCurrent.CheckInactivity())
			{
				CMenuManagerSys.ExitMenu();
				CToo.m_Ini.Save(null);
				CGameSys.m_pCurrent.StartGame(null, null, true);
				CGameSys.m_pCurrent.SetPause(false, 1);
				return false;
			}
		}
		return true;
	}

	public static void GotSomeInput()
	{
		CToo.m_Ini.SetValue("Intern", "LastInputTime", CToo.m_SystemTime);
	}

	/// <summary>
	/// Virtual width of the current menu: the screen's width for es_FitScreen, 960 for menus
	/// without es_WideScreen, and 1280 otherwise or when there is no current menu.
	/// </summary>
	public static float GetVirtualWidth()
	{
		if (CMenuManagerSys.m_pCurrentMenu != null)
		{
			if ((CMenuManagerSys.m_pCurrentMenu.m_Flag & CMenu.EFlag.es_FitScreen) != 0)
			{
				return CGui.m_CurrentScreen.m_ScreenVirtualWidth;
			}
			if ((CMenuManagerSys.m_pCurrentMenu.m_Flag & CMenu.EFlag.es_WideScreen) == 0)
			{
				return 960f;
			}
		}
		return 1280f;
	}

	/// <summary>
	/// Called for each GUI event. A repaint draws the menus, guarded against re-entry and crashes.
	/// Every event then goes to the edit field so it sees key events, and a repaint finally draws
	/// the crash menu and the menu cursor. Returns RenderSub's result; a re-entrant call, or one
	/// with no menu, returns whether a menu exists.
	/// </summary>
	public bool Render()
	{
		bool ret = true;
		if (Event.current.type == EventType.Repaint)
		{
			if (CMenuManagerSys.m_Rendering || CMenuManagerSys.m_pTopMenu == null)
			{
				return CMenuManagerSys.m_pTopMenu != null;
			}
			CMenuManagerSys.m_Rendering = true;
			CLoop.Enter(ELoop.e_MenuRendering);
			try
			{
				ret = this.RenderSub();
				CLoop.Exit(ELoop.e_MenuRendering);
			}
			catch (Exception crash)
			{
				CLoop.Log("Crashing in Menu Render", crash, CMenuItem.GetCurrentInfo() + CGameSys.m_pCurrent.GetCrashContext());
				CLoop.Check(ELoop.e_MenuRendering, crash);
			}
			CMenuManagerSys.m_Rendering = false;
			CMenuManagerSys.m_RenderingTopMenu = false;
		}
		CMenuManagerSys.GuiTextInput();
		if (Event.current.type == EventType.Repaint)
		{
			this.GuiCrash();
			CGui.m_ShrinkLx = 0f;
			CGui.m_ShrinkRx = 1280f;
			bool cursorDrawn = false;
			if (!CMenuManagerSys.m_HideMouse && CMenuManagerSys.m_ShowSysCursor != CMenuManagerSys.ESystemCursor.e_Everywhere && (CMenuManagerSys.m_pTopMenu == null || (CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_SilentMode) == 0))
			{
				if (CMenuManagerSys.m_MouseCheckFocus)
				{
					CMenuManagerSys.m_MouseRelativePos = 0;
					CMenuManagerSys.m_MouseCheckFocus = false;
				}
				CImage cursor = CMenuManagerSys.m_pCursor;
				// On a left/right item, a directional cursor is shown from the second frame of
				// focus onward, chosen by m_MouseRelativePos and the item's vertical flag;
				// m_FrameLR counts those frames.
				if (CMenuManagerSys.m_pFocusItem != null && (CMenuManagerSys.m_pFocusItem.m_Flag & CMenuItem.EFlag.es_SelectLR) != 0 && (CMenuManagerSys.m_MousePercent == -1f || (CMenuManagerSys.m_pFocusItem.m_Flag & CMenuItem.EFlag.es_Percentable) == 0))
				{
					if (CMenuManagerSys.m_FrameLR != 0)
					{
						if ((CMenuManagerSys.m_pFocusItem.m_gi.m_Flag & CGraphicItem.ERenderFlag.e_Rf_Vertical) != 0)
						{
							if (CMenuManagerSys.m_MouseRelativePos == -1)
							{
								cursor = CMenuManagerSys.m_pCursorUp;
							}
							else if (CMenuManagerSys.m_MouseRelativePos == 1)
							{
								cursor = CMenuManagerSys.m_pCursorDown;
							}
						}
						else if (CMenuManagerSys.m_MouseRelativePos == -1)
						{
							cursor = CMenuManagerSys.m_pCursorLeft;
						}
						else if (CMenuManagerSys.m_MouseRelativePos == 1)
						{
							cursor = CMenuManagerSys.m_pCursorRight;
						}
					}
					CMenuManagerSys.m_FrameLR++;
				}
				else
				{
					CMenuManagerSys.m_FrameLR = 0;
				}
				if (!CMenuManagerSys.m_HideMouseThisFrame)
				{
					if (!CMenuManagerSys.m_HardwareCursor)
					{
						Rect rect = CMenuManagerSys.m_CursorZone;
						rect.position += CMenuManagerSys.m_Cursor;
						cursor.Draw(rect, false);
					}
					cursorDrawn = true;
				}
			}
			// With a hardware cursor, the system cursor shows only when the menu cursor would have
			// been drawn.
			if (CMenuManagerSys.m_HardwareCursor)
			{
				CMenuManagerSys.SetSysCursor(cursorDrawn ? CMenuManagerSys.ESystemCursor.e_OutsideGameWindow : CMenuManagerSys.ESystemCursor.e_OutsideGameWindowAndMenuCursorIsHidden, false);
			}
		}
		return ret;
	}

	/// <summary>
	/// Draws and runs the text field while editing. The field sits at m_TextInputPos, sized to the
	/// text. Multi-line items use a text area with their alignment; single-line items wider than
	/// their shrink width are scaled down horizontally. Edits are capped at the maximum length with
	/// a buzz, and are shown in the item (edit menu) or written into the entry. Editing ends on
	/// focus loss, or on Enter after 0.5 s.
	/// </summary>
	public static void GuiTextInput()
	{
		if (!CMenuManagerSys.m_InTextInput)
		{
			return;
		}
		bool scaled = false;
		CTooFontEx pFont = CMenuManagerSys.m_TextInputItem.m_gi.m_pFont;
		pFont.CopyFrom(CMenuManagerSys.m_TextInputItem.m_gi.m_FontParam);
		CGui.SetFont(pFont);
		CGui.m_MaxPixelPerLine = CMenuManagerSys.m_TextInputItem.m_gi.m_MaxTextPixelPerLine;
		Vector2 size;
		CGui.StrSurf(out size, CMenuManagerSys.m_EditText);
		Rect position = new Rect(CMenuManagerSys.m_TextInputPos, size);
		if (CGui.m_MaxPixelPerLine > 0f)
		{
			if (pFont.m_JustifyH != CGui.EAlign.e_Left)
			{
				CGui.m_Label.alignment = ((pFont.m_JustifyH == CGui.EAlign.e_Center) ? TextAnchor.UpperCenter : TextAnchor.UpperRight);
			}
		}
		else if (CMenuManagerSys.m_TextInputItem.m_gi.m_ShrinkToSize != 0f && size.x > CMenuManagerSys.m_TextInputItem.m_gi.m_ShrinkToSize)
		{
			CGui.m_TextMatBak = GUI.matrix;
			Vector2 pivot = CGui.GetAuto(new Vector2(position.x + CGraphicItem.Justify(size.x, pFont.m_JustifyH), position.y));
			GUIUtility.ScaleAroundPivot(new Vector2(CMenuManagerSys.m_TextInputItem.m_gi.m_ShrinkToSize / size.x, 1f), pivot);
			scaled = true;
		}
		position.width += pFont.m_Height * 0.05f;
		position.height += pFont.m_Height * 0.25f;
		GUI.SetNextControlName("MyTextField");
		TextEditor textEditor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
		EventType type = Event.current.type;
		KeyCode keyCode = Event.current.keyCode;
		if (type == EventType.KeyDown && keyCode != KeyCode.None)
		{
			CMenuManagerSys.m_LastKeyDownForTextInput = keyCode;
			if (keyCode == KeyCode.Escape)
			{
				CMenuManagerSys.m_TextInputEscapePressed = true;
			}
		}
		// Control and Command held together count as Escape.
		if (Event.current.modifiers == (EventModifiers.Control | EventModifiers.Command))
		{
			CMenuManagerSys.m_TextInputEscapePressed = true;
		}
		if (textEditor != null && textEditor.hasSelection)
		{
			// Selected text pulses between 66% and 100% brightness.
			float pulse = Mathf.Lerp(0.66f, 1f, (Mathf.Sin((float)(CToo.m_Time % 10000.0) * 8f) + 1f) * 0.5f);
			Color textInputColor = CMenuManagerSys.m_TextInputColor;
			GUI.contentColor = new Color(textInputColor.r * pulse, textInputColor.g * pulse, textInputColor.b * pulse, textInputColor.a);
		}
		else
		{
			GUI.contentColor = CMenuManagerSys.m_TextInputColor;
		}
		GUI.skin.settings.cursorColor = CMenuManagerSys.m_TextInputColor;
		GUI.color = (GUI.backgroundColor = Color.white);
		string newText = (CGui.m_MaxPixelPerLine <= 0f) ? CGui.TextField(position, CMenuManagerSys.m_EditText, CGui.m_Label, 0) : GUI.TextArea(CGui.AutoGet(position), CMenuManagerSys.m_EditText, CGui.m_Label);
		GUI.contentColor = Color.white;
		if (scaled)
		{
			GUI.matrix = CGui.m_TextMatBak;
		}
		// Focus is given on the first call, and on every call while the stop is manual.
		if (CMenuManagerSys.m_TextInputGiveFocus || CMenuManagerSys.m_ManualTextInputStop)
		{
			GUI.FocusControl("MyTextField");
			CMenuManagerSys.m_TextInputGiveFocus = false;
		}
		// Losing focus also queues a mouse click for ProcessSub, so the click that left the field
		// is still processed.
		if ((GUI.GetNameOfFocusedControl() != "MyTextField" && !CMenuManagerSys.m_ManualTextInputStop) || (CToo.m_SystemTime > CMenuManagerSys.m_TextInputStartTime + 0.5 && (CMenuManagerSys.m_LastKeyDownForTextInput == KeyCode.Return || CMenuManagerSys.m_LastKeyDownForTextInput == KeyCode.KeypadEnter)))
		{
			CMenuManagerSys.m_TextInputDone = true;
			Input.ResetInputAxes();
			if (GUI.GetNameOfFocusedControl() != "MyTextField")
			{
				CMenuManagerSys.m_MouseActivatedOnNextCheck = true;
			}
		}
		if (CGui.m_MaxPixelPerLine > 0f)
		{
			CGui.m_Label.alignment = TextAnchor.UpperLeft;
			CGui.m_MaxPixelPerLine = 0f;
		}
		if (newText != CMenuManagerSys.m_EditText)
		{
			CMenuManagerSys.m_TextInputChangeSinceLastFrame = true;
			if (newText.Length > CMenuManagerSys.m_EditText.Length)
			{
				// Example: with a maximum of 8 and 8 characters typed, a paste that makes 11 is
				// cut back to 8 with a buzz.
				if (newText.Length > CMenuManagerSys.m_TextInputMaxChar)
				{
					newText = newText.Substring(0, CMenuManagerSys.m_TextInputMaxChar);
					CGameSys.PlaySound(ESound.e_Sound_MenuBuzz, false, 0, 0, -1, 0, 1f);
				}
				else
				{
					CGameSys.PlaySound(ESound.e_Sound_MenuIn, false, 0, 0, -1, 0, 1f);
				}
			}
			else
			{
				CGameSys.PlaySound(ESound.e_Sound_MenuOut, false, 0, 0, -1, 0, 1f);
			}
			CMenuManagerSys.m_EditText = newText;
			if (CMenuManagerSys.m_TextInputDoMenuBack)
			{
				CMenuManagerSys.m_TextInputItem.m_gi.m_InternalText = CMenuManagerSys.m_EditText;
			}
			else
			{
				CMenuManagerSys.m_TextInputAction.pCfg.m_pEntry.SetValue(CMenuManagerSys.m_EditText);
			}
		}
		// On repaint, a key press that didn't change the text is checked once. Escape, or the key
		// in CInput.m_KeyCode slot 2, requests escape; with a manual stop, the key in slot 25
		// toggles pause.
		if (Event.current.type == EventType.Repaint)
		{
			if (CMenuManagerSys.m_LastKeyDownForTextInput != KeyCode.None || CMenuManagerSys.m_TextInputEscapePressed)
			{
				if (!CMenuManagerSys.m_TextInputDone && (!CMenuManagerSys.m_TextInputChangeSinceLastFrame || CMenuManagerSys.m_TextInputEscapePressed))
				{
					if (CMenuManagerSys.m_TextInputEscapePressed || CMenuManagerSys.m_LastKeyDownForTextInput == CInput.m_KeyCode[2].m_KeyCode)
					{
						CMenuManagerSys.m_EscPressed = true;
					}
					else if (CMenuManagerSys.m_ManualTextInputStop && CMenuManagerSys.m_LastKeyDownForTextInput == CInput.m_KeyCode[25].m_KeyCode)
					{
						CGameSys.m_pCurrent.SetPause(!CGameSys.m_Pause, 1);
					}
				}
				CMenuManagerSys.m_LastKeyDownForTextInput = KeyCode.None;
				CMenuManagerSys.m_TextInputEscapePressed = false;
			}
			CMenuManagerSys.m_TextInputChangeSinceLastFrame = false;
		}
	}

	/// <summary>
	/// Draws the crash menu for 180 s after the latest crash while the report state is off. If the
	/// help box was empty before, any text the crash menu writes into it is cleared again.
	/// </summary>
	private void GuiCrash()
	{
		if ((double)CLoop.m_AnyLastCrashTime < CToo.m_Time - 180.0 || CLoop.m_NeedToSendReport != CLoop.EReport.e_Off)
		{
			return;
		}
		if (CMenuManagerSys.m_pCrashMenu != null)
		{
			bool noHelpText = CMenuManagerSys.m_pHelpBox == null || (CMenuManagerSys.m_pHelpBox.m_gi.m_InternalText == null && CMenuManagerSys.m_pHelpBox.m_gi.m_pText == null);
			CMenuManagerSys.m_pCrashMenu.Render(new Vector2(0f, 0f), false, true, false);
			if (noHelpText && CMenuManagerSys.m_pHelpBox != null)
			{
				CMenuManagerSys.m_pHelpBox.ClearHelpText();
			}
		}
	}

	/// <summary>
	/// Makes the next SetViewPort reapply its mode, unless that mode is also e_Nb.
	/// </summary>
	public static void ClearScreenMode()
	{
		CMenuManagerSys.m_ScreenMode = EScreenMode.e_Nb;
	}

	/// <summary>
	/// Draws the stack starting from the lowest menu that must show. Walking down from the top, it
	/// stops at a full-screen menu, a menu over the game, or the bottom menu, then draws upward
	/// through m_Prev to the top, stopping if a menu's Render returns false. The screen is cleared
	/// first when no scene, 3D background or game view covers it. A focus change found while
	/// drawing plays the move sound unless the menu was just set.
	/// </summary>
	public bool RenderSub()
	{
		CMenu menu = CMenuManagerSys.m_pTopMenu;
		CMenuManagerSys.m_FullScreen = false;
		CMenuManagerSys.m_MousePercent = -1f;
		CGraphicItem.m_HelpTextSetThisFrame = false;
		CMenuManagerSys.m_HideMouseThisFrame = false;
		while (!menu.m_FullScreen && menu.m_Next != null && (menu.m_Flag & CMenu.EFlag.es_BgGame) == 0)
		{
			menu = (menu.m_Next as CMenu);
		}
		CMenuManagerSys.ClearScreenMode();
		if (menu.m_BackgroundScene == null && !CMenu.m_Background3D && (((menu.m_Flag & CMenu.EFlag.es_BgGame) == 0 && menu.m_FullScreen) || !CMenuManagerSys.m_BgGameAvailable))
		{
			CGui.Clear(false, 1f);
		}
		bool ret = true;
		CMenu.m_3dBackgroundIndex = 0;
		while (menu != null)
		{
			CMenuManagerSys.m_RenderingTopMenu = (menu == CMenuManagerSys.m_pTopMenu);
			if (CMenuManagerSys.m_RenderingTopMenu)
			{
				CMenuManagerSys.m_DrawSelected = false;
			}
			if (!(ret = menu.Render(new Vector2(0f, 0f), CMenuManagerSys.m_RenderingTopMenu, true, false)))
			{
				break;
			}
			menu = (menu.m_Prev as CMenu);
		}
		if (CMenuManagerSys.m_ClearMouseCheckFocus)
		{
			CMenuManagerSys.m_ClearMouseCheckFocus = (CMenuManagerSys.m_MouseCheckFocus = false);
		}
		if (CMenuManagerSys.m_FocusedItemMightHaveChanged)
		{
			CMenuManagerSys.m_FocusedItemMightHaveChanged = false;
			// A focus change also resets the drag, the remembered mouse area and the left/right
			// frame count.
			if (CMenuManagerSys.MatchItemLink(EItemLink.e_IL_Focus, true, EItemLink.e_IL_NewFocus))
			{
				CMenuManagerSys.m_MouseDrag = 0L;
				CMenuManagerSys.m_LastMouseIn = CMenuManagerSys.m_LastMouseInOnFocusChange;
				CMenuManagerSys.m_FrameLR = 0;
				if (CMenuManagerSys.m_TopMenuJustSet == 0)
				{
					CGameSys.PlaySound(ESound.e_Sound_MenuMove, false, 0, 0, -1, 0, 1f);
				}
			}
		}
		return ret;
	}

	public static CCodeText GetCodeText(string pCode, bool Default = true)
	{
		return CMenuSys.GetCodeText(pCode, Default);
	}

	public static string GetTextDirect(string pCode, bool Default = true, bool Female = false)
	{
		return CMenuSys.GetText(pCode, Default, Female);
	}

	/// <summary>
	/// Identity mapping, applied wherever ini names or values are written.
	/// </summary>
	public static string GetIniText(string pCode)
	{
		return pCode;
	}

	/// <summary>
	/// Returns the font with this style name, matched case-insensitively. When absent, it is
	/// created with white color and a half-transparent black image color, and pushed onto the front
	/// of the chain.
	/// </summary>
	public static CTooFontEx GetFont(string Name)
	{
		CTooFontEx font = CMenuManagerSys.m_p1stFont;
		while (font != null)
		{
			if (font.m_GuiStyle.name.Equals(Name, StringComparison.OrdinalIgnoreCase))
			{
				return font;
			}
			font = (CTooFontEx)font.m_Next;
		}
		font = new CTooFontEx(Name)
		{
			m_Color = Color.white,
			m_ImageColor = new Color(0f, 0f, 0f, 0.5f),
			m_Next = CMenuManagerSys.m_p1stFont
		};
		CMenuManagerSys.m_p1stFont = font;
		return font;
	}

	/// <summary>
	/// Tells whether the top menu lets the game keep running.
	/// </summary>
	public static bool RunGame()
	{
		return CMenuManagerSys.m_pTopMenu != null && (CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.es_RunGame) != 0;
	}

	public static void ClearMousePercent()
	{
		CMenuManagerSys.m_MousePercent = -1f;
	}

	/// <summary>
	/// Name of the menu that ProcessSub opens when nothing is shown, and from which Escape and
	/// MenuOff exit.
	/// </summary>
	public static string m_MainMenu = "Main";

	/// <summary>
	/// Optional second menu folder; null means only m_Path is loaded.
	/// </summary>
	public static string m_AdditionalPath = null;

	/// <summary>
	/// Set by CheckNewBuild to whether the build was found up to date.
	/// </summary>
	public static bool m_CanUnlock = true;

	public static bool m_WideScreenDefault = true;

	public static CMenuManagerSys.SSelectedDraw m_SelectedLeft = default(CMenuManagerSys.SSelectedDraw);

	public static CMenuManagerSys.SSelectedDraw m_SelectedRight = default(CMenuManagerSys.SSelectedDraw);

	public static CTooFont m_SelectedFontParam = new CTooFont();

	public static CTooFont m_Font3dParam = new CTooFont();

	/// <summary>
	/// Frames the focus has stayed on a left/right item; Render shows directional cursors once it
	/// is non-zero.
	/// </summary>
	public static int m_FrameLR = 0;

	/// <summary>
	/// Item whose es_Apply bit marks changes waiting for Apply. DoAction sets the bit and
	/// SetTopMenu clears it; key and joystick rebinding hold off rebuilding the input system while
	/// it is set.
	/// </summary>
	public static CMenuItem m_Apply = new CMenuItem(null);

	public static bool m_FullScreen = true;

	/// <summary>
	/// Area of the last item under the mouse; a click that moves outside it asks for a new focus
	/// check.
	/// </summary>
	public static Rect m_LastMouseIn = default(Rect);

	public static Rect m_LastMouseInOnFocusChange = default(Rect);

	public static Rect m_ArrowLeftZone = default(Rect);

	public static Rect m_ArrowRightZone = default(Rect);

	public static string[] m_DefaultTrialCheckDir = new string[]
	{
		"Data",
		"Doc",
		"Music"
	};

	public static string[] m_pTrialCheckDir = CMenuManagerSys.m_DefaultTrialCheckDir;

	/// <summary>
	/// Frame number at which the current mouse drag began, or 0 when there is no drag.
	/// </summary>
	public static long m_MouseDrag = 0L;

	/// <summary>
	/// Preallocated snapshot slots, filled by SaveCfg.
	/// </summary>
	public static CMenuManagerSys.SSavedCfg[] m_SavedCfg = CArray.New<CMenuManagerSys.SSavedCfg>(CMenuManagerSys.es_MaxSavedCfg, true);

	/// <summary>
	/// Slots for suspended action lists, one per nesting level.
	/// </summary>
	private static CMenuManagerSys.CSuspended[] m_Suspended = CArray.New<CMenuManagerSys.CSuspended>(16, true);

	/// <summary>
	/// Time mark set when an Alt-bound button is pressed.
	/// </summary>
	private static double m_LastAltTime = 0.0;

	public static readonly CMenuManagerSys.CStringListComparer m_StringListComparer = new CMenuManagerSys.CStringListComparer();

	/// <summary>
	/// Named lists built by CreateList and cached by ListCfg.
	/// </summary>
	public static Dictionary<string, CMenuManagerSys.CStringList> m_StringListDic = new Dictionary<string, CMenuManagerSys.CStringList>();

	/// <summary>
	/// Scratch builder used by SetEntryNum.
	/// </summary>
	private static CStringBuilder m_Sb = new CStringBuilder();

	private static readonly CMenuManagerSys.CMenuParamBak[] m_MenuParamFuncBak = CArray.New<CMenuManagerSys.CMenuParamBak>(15, true);

	private static int m_NbRecursFuncCall = 0;

	public static readonly string[] m_PrintArg = new string[15];

	public static CStopwatch m_StopWatch = new CStopwatch();

	/// <summary>
	/// Buttons that ProcessSub tries after the named ones, in this order.
	/// </summary>
	private static EInButton[] m_OtherButtonToProcess = new EInButton[]
	{
		EInButton.e_1stMenuButton,
		EInButton.e_OpenMenu
	};

	/// <summary>
	/// One saved config value: a non-null pStr marks a string entry, whose text is kept in Text;
	/// otherwise Value holds the number.
	/// </summary>
	public class SSavedCfg
	{
		public SSavedCfg()
		{
		}

		public string pStr;

		public CTooIni.CEntry pEntry;

		public string Text;

		public double Value;
	}

	/// <summary>
	/// Resume point of an action list: item, link, direction, flag filter and next action index. It
	/// is active while it holds an item.
	/// </summary>
	private class CSuspended
	{
		public CSuspended()
		{
		}

		public bool Active()
		{
			return this.m_pItem != null;
		}

		public void Clear()
		{
			this.m_pItem = null;
		}

		public CMenuItem m_pItem;

		public CMenuItem m_pApplyOnItem;

		public EItemLink m_Link;

		public int m_Way;

		public int m_CurrentIndex;

		public CMenuItem.EFlag m_Flag;
	}

	/// <summary>
	/// Orders list entries. Entries whose m_Numerical differs are ordered by that flag through
	/// CToo.Index; others are ordered by m_NameForSorting, ordinal.
	/// </summary>
	public class CStringListComparer : IComparer
	{
		public CStringListComparer()
		{
		}

		public int Compare(object pi, object pj)
		{
			CMenuManagerSys.CStringList.CEntry entryI = pi as CMenuManagerSys.CStringList.CEntry;
			CMenuManagerSys.CStringList.CEntry entryJ = pj as CMenuManagerSys.CStringList.CEntry;
			if (entryI.m_Numerical ^ entryJ.m_Numerical)
			{
				return CToo.Index(entryJ.m_Numerical) - CToo.Index(entryI.m_Numerical);
			}
			return string.Compare(entryI.m_NameForSorting, entryJ.m_NameForSorting, StringComparison.Ordinal);
		}
	}

	/// <summary>
	/// A named list for ListCfg: m_Entry in order, m_EntryDic keyed by name.
	/// </summary>
	public class CStringList
	{
		public CStringList()
		{
		}

		/// <summary>
		/// Single-entry list whose only name is the not-found message.
		/// </summary>
		public CStringList(string NotFound)
		{
			this.m_Entry = new CMenuManagerSys.CStringList.CEntry[]
			{
				new CMenuManagerSys.CStringList.CEntry(NotFound, NotFound, false)
			};
		}

		public CMenuManagerSys.CStringList.CEntry[] m_Entry;

		public Dictionary<string, CMenuManagerSys.CStringList.CEntry> m_EntryDic = new Dictionary<string, CMenuManagerSys.CStringList.CEntry>();

		public class CEntry
		{
			public CEntry(string Name, string NameForSorting, bool Numerical = false)
			{
				this.m_Name = Name;
				this.m_NameForSorting = NameForSorting;
				this.m_Numerical = Numerical;
			}

			/// <summary>
			/// Removes leading dots, every '~' and '"', and every "//". Example: "..a~b//c" gives
			/// "abc".
			/// </summary>
			public static string CleanName(string Name)
			{
				while (CToo.GetChar(Name, 0) == '.')
				{
					Name = Name.Substring(1);
				}
				return CToo.RemoveChars(Name, CMenuManagerSys.CStringList.CEntry.m_ForbiddenChar).Replace("//", string.Empty);
			}

			/// <summary>
			/// An entry is numerical when its name parses to its one-based position, for example
			/// "03" at index 2.
			/// </summary>
			public void SetIndex(int Index)
			{
				this.m_Index = Index;
				this.m_Numerical = (CToo.ParseInt(this.m_Name, 0) == Index + 1);
			}

			public string m_Name;

			public string m_NameForSorting;

			public int m_Index;

			public bool m_Numerical;

			private static char[] m_ForbiddenChar = new char[]
			{
				'~',
				'"'
			};
		}
	}

	/// <summary>
	/// Parameter entries saved per menu for nested function calls; SetTopMenu drops the menu
	/// reference when that menu is reopened.
	/// </summary>
	public class CMenuParamBak
	{
		public CMenuParamBak()
		{
		}

		public void Clear()
		{
			this.m_Menu = null;
		}

		public CMenu m_Menu;

		public CTooIni.CEntry[] m_Param = CArray.New<CTooIni.CEntry>(CMenu.es_NbParam, true);
	}

	public enum ECheckBuild
	{
		e_Auto,
		e_User,
		e_CheckId,
		e_Silent
	}

	/// <summary>
	/// e_Waiting (2) marks a request in flight.
	/// </summary>
	public enum ECheckBuildResult
	{
		e_Invalid = -2,
		e_Error,
		e_UpToDate,
		e_NewBuildAvailable,
		e_Waiting
	}

	internal enum EKeyCfgMode
	{
		e_Normal,
		e_IgnoreModifier,
		e_Escape,
		e_Combination,
		e_CombinationWithoutUpDown,
		e_CombinationWithAllDirection,
		e_CombinationWithoutAltUpDown
	}

	/// <summary>
	/// e_Waiting (4) marks a registration in flight.
	/// </summary>
	public enum ERegisterResult
	{
		e_NoKeyFile = -1,
		e_Ok,
		e_WrongID,
		e_FailedKey,
		e_CantWWW,
		e_Waiting
	}

	/// <summary>
	/// Bit flags; e_STM_HandleCfg is 2, and e_STM_Default combines In, HandleCfg and DoExit.
	/// </summary>
	public enum ESetTopMenuFlag
	{
		e_STM_In = 1,
		e_STM_HandleCfg,
		e_STM_DoExit = 4,
		e_STM_SilentMode = 8,
		e_STM_InGame = 16,
		e_STM_Default = 7
	}

	public enum ESystemCursor
	{
		e_None,
		e_OutsideGameWindow,
		e_OutsideGameWindowAndMenuCursorIsHidden,
		e_Everywhere
	}

	public enum EUpProfile
	{
		e_UpProfile_Same,
		e_UpProfile_New,
		e_UpProfile_Loaded
	}

	public struct SSelectedDraw
	{
		public Vector2 Pos;

		public string String;
	}
}
