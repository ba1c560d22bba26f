using System;
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// The action part of the menu manager: SwitchAction runs one parsed action of an item for DoAction.
/// </summary>
public partial class CMenuManagerSys
{
	public const string es_ConfirmMenu = "ConfirmBox";

	// The item and action index a ConfirmBox resumes at when its menu is left with /Intern/Confirmed set.
	private static CMenuItem m_pConfirmItem;

	private static int m_ConfirmIndex;

	// A key or joystick binding being waited for, so its action is suspended until /Intern/WaitingInput drops.
	private static CMenuItem.SAction m_pWaitingAction;

	private static long m_WaitingFrame;

	/// <summary>
	/// Runs action ActionIndex of pItem. Returns true to suspend (DoAction resumes at ActionIndex + 1 in a
	/// later frame); ActionIndex = -1 stops the remaining actions. Ret false closes the menu, Sound is the
	/// sound DoAction plays (1 move, 0 none, -1 buzz).
	/// </summary>
	public virtual bool SwitchAction(CMenuItem pItem, ref int ActionIndex, int Way, ref bool Ret, ref int Sound, CMenuItem pApplyOnItem)
	{
		CMenuItem.SAction a = pItem.m_pAction[ActionIndex];
		CCfg c = a.pCfg;
		int n = c != null ? c.m_NbParam : 0;
		CMenuItem pTarget = pApplyOnItem ?? pItem;
		switch (a.Action)
		{
		// Menus and game
		case CMenuItem.EAction.e_OpenMenu:
		{
			CMenu pMenu = GetMenu(c.GetString(0));
			if (pMenu == null)
			{
				Debug.LogWarningFormat("Warning: menu '{0}' doesn't exist{1}\n", c.GetString(0), pItem.GetInfo());
				Sound = -1;
				break;
			}
			// Params 1..5 become the menu's $1..$5, evaluated while the calling menu is still current.
			pMenu.SetParamSet();
			for (int i = 1; i <= CMenu.es_NbParam; i++)
			{
				if (i < n) pMenu.m_ParamSet.SetValue(i - 1, c.GetParam(i)); else pMenu.m_ParamSet.SetValue(i - 1, 0.0);
			}
			Sound = 0;
			if (pMenu == m_pTopMenu) pMenu.OnEnter(false); else Ret &= SetTopMenu(pMenu);
			break;
		}
		case CMenuItem.EAction.e_StartGame:
			ExitMenu();
			m_ExitedFromAction = true;
			CGameSys.m_pCurrent.StartGame(n > 0 ? c.GetString(0) : null, n > 1 ? c.GetString(1) : null, true);
			CGameSys.m_pCurrent.SetPause(false);
			Ret = false;
			ActionIndex = -1;
			break;
		case CMenuItem.EAction.e_RestartGame:
			ExitMenu();
			m_ExitedFromAction = true;
			CGameSys.m_pCurrent.SetPause(false);
			CGameSys.m_pCurrent.Restart();
			Ret = false;
			ActionIndex = -1;
			break;
		case CMenuItem.EAction.e_Restart:
			Ret &= CGameSys.m_pCurrent.Restart();
			break;
		case CMenuItem.EAction.e_StopGame:
		case CMenuItem.EAction.e_GiveUp:
			// The game stops and the menus start again from the main menu.
			CGameSys.m_pCurrent.Stop(a.Action == CMenuItem.EAction.e_GiveUp ? "GiveUp" : (n > 0 ? c.GetString(0) : null));
			ExitMenu();
			Sound = 0;
			Ret &= SetTopMenu(GetMenu(m_MainMenu));
			ActionIndex = -1;
			break;
		case CMenuItem.EAction.e_Exit:
			Debug.Log("=== Exit from menu action ===\n");
			RestoreCfg();
			CGameSys.m_pCurrent.Exit(n > 0 ? (EStatus)c.GetInt(0) : EStatus.STATUS_OK);
			Ret = false;
			ActionIndex = -1;
			break;
		case CMenuItem.EAction.e_ConfirmBox:
		{
			// The next action runs (with the rest) only once the ConfirmBox menu is left with /Intern/Confirmed set.
			CMenu pBox = GetMenu(es_ConfirmMenu);
			if (pBox == null)
			{
				Debug.LogWarningFormat("Warning: needed Menu '{0}' doesn't exist{1}\n", es_ConfirmMenu, pItem.GetInfo());
				Sound = -1;
				ActionIndex = -1;
				break;
			}
			m_pConfirmItem = pItem;
			m_ConfirmIndex = ActionIndex + 1;
			CToo.m_Ini.SetValue("Intern", "Confirmed", false);
			pBox.SetParamSet();
			pBox.m_ParamSet.SetValue(0, c.GetString(0));
			Sound = 0;
			SetTopMenu(pBox, ESetTopMenuFlag.e_STM_In | ESetTopMenuFlag.e_STM_DoExit);
			ActionIndex = -1;
			break;
		}
		case CMenuItem.EAction.e_MenuBack:
		{
			// A back asked while a menu is drawn is done next frame, as an Escape.
			if (m_Rendering)
			{
				m_ForceEscape = true;
				break;
			}
			// Going back cancels the settings not applied (RestoreCfg), except from the ConfirmBox.
			bool FromBox = m_pTopMenu != null && m_pTopMenu.m_Name.Equals(es_ConfirmMenu, StringComparison.OrdinalIgnoreCase);
			Sound = 0;
			Ret &= MenuBack(!FromBox, !FromBox);
			if (FromBox && m_pConfirmItem != null)
			{
				CMenuItem pConfirmed = m_pConfirmItem;
				m_pConfirmItem = null;
				if (CToo.m_Ini.GetBool("Intern", "Confirmed", false) && m_ConfirmIndex < pConfirmed.m_NbAction)
				{
					Ret &= DoAction(pConfirmed, EItemLink.e_IL_None, Way, 0, null, m_ConfirmIndex);
				}
			}
			break;
		}
		case CMenuItem.EAction.e_MenuExit:
			Sound = 0;
			ExitMenu();
			m_ExitedFromAction = true;
			CGameSys.m_pCurrent.SetPause(false);
			Ret = false;
			ActionIndex = -1;
			break;
		case CMenuItem.EAction.e_MenuSave:
			m_pSavedMenu = m_pTopMenu;
			break;
		case CMenuItem.EAction.e_MenuRestore:
			Sound = 0;
			MenuRestore();
			break;
		case CMenuItem.EAction.e_Function:
		{
			// Param 0 caches the called item, param 1 names it, params 2..6 become $1..$5 of the current menu
			// during the call. The caller's values are put back after, unless the call opened that menu.
			CInterpreter.CTreeLeafObj pLeaf = c.GetParam(0).m_Tree as CInterpreter.CTreeLeafObj;
			CMenuItem pFunction = (pLeaf.m_Object ?? (pLeaf.m_Object = FindItem(c.GetString(1)))) as CMenuItem;
			CMenu pMenu = m_pCurrentMenu;
			if (pFunction == null || pMenu == null || m_NbRecursFuncCall >= es_MaxRecursiveFunctionCall)
			{
				Debug.LogWarningFormat("Warning: can't call function '{0}'{1}\n", c.GetString(1), pItem.GetInfo());
				Sound = -1;
				break;
			}
			CMenuParamBak pBak = m_MenuParamFuncBak[m_NbRecursFuncCall++];
			pBak.m_Menu = pMenu;
			for (int i = 0; i < CMenu.es_NbParam; i++)
			{
				pBak.m_Param[i].SetBasics(pMenu.m_ParamSet.m_Param[i]);
				if (i + 2 < n) pMenu.m_ParamSet.SetValue(i, c.GetParam(i + 2));
			}
			SetCurrentMenu(pMenu);
			Ret &= DoAction(pFunction, EItemLink.e_IL_None, Way, CMenuItem.EFlag.es_CurrentMenuSet, pApplyOnItem);
			m_NbRecursFuncCall--;
			if (pBak.m_Menu != null)
			{
				pMenu.SetParamSet();
				for (int i = 0; i < CMenu.es_NbParam; i++) pMenu.m_ParamSet.m_Param[i].SetBasics(pBak.m_Param[i]);
			}
			pBak.Clear();
			break;
		}
		case CMenuItem.EAction.e_OnActionIf:
		{
			// The last param is the number of actions in the block, skipped when the test fails (es_SelectLR = "not").
			int Last = n - 1;
			bool Ok = (c.m_Flag & CCfg.EFlag.e_Expression) != 0 ? c.GetValue(0) != 0.0
				: c.IsString(0) ? c.GetString(-1).Equals(c.GetString(0), StringComparison.OrdinalIgnoreCase)
				: c.GetValue(-1) >= c.GetValue(0) && c.GetValue(-1) <= c.GetValue(Last - 1);
			if (Ok == ((a.Flag & CMenuItem.EFlag.es_SelectLR) != 0)) ActionIndex += c.GetInt(Last);
			break;
		}
		case CMenuItem.EAction.e_StopAction:
			ActionIndex = -1;
			break;
		case CMenuItem.EAction.e_SelectingAnother:
		case CMenuItem.EAction.e_SelectedFrom:
			// A label acts for the item it stands for (param 0).
			Sound = 0;
			Ret &= DoAction((c.GetParam(0).m_Tree as CInterpreter.CTreeLeafObj).m_Object as CMenuItem, EItemLink.e_IL_None, Way);
			break;

		// Settings
		case CMenuItem.EAction.e_SetCfg:
		case CMenuItem.EAction.e_SetLangCfg:
			if (c.IsString(0)) c.SetString(c.GetString(0)); else c.SetValue(c.GetValue(0));
			break;
		case CMenuItem.EAction.e_CatCfg:
			c.SetString(c.GetString(-1) + c.GetString(0));
			break;
		case CMenuItem.EAction.e_ToggleCfg:
		{
			double A = c.GetValue(0), B = c.GetValue(1);
			if (A == B)
			{
				A = 0.0;
				B = 1.0;
			}
			c.SetValue(c.GetValue(-1) == A ? B : A);
			break;
		}
		case CMenuItem.EAction.e_SlideCfg:
			SlideCfg(pItem, ref ActionIndex, Way, ref Ret, ref Sound);
			break;
		case CMenuItem.EAction.e_ListCfg:
			ListCfg(pItem, ref ActionIndex, Way, ref Ret, ref Sound);
			break;
		case CMenuItem.EAction.e_BoundCfg:
			c.SetValue(Math.Max(c.GetValue(0), Math.Min(c.GetValue(1), c.GetValue(-1))));
			break;
		case CMenuItem.EAction.e_NumberCfg:
		{
			// Steps through the listed numbers; a slider that doesn't cycle stops (and buzzes) at the ends.
			int i = n - 1;
			while (i > 0 && Math.Abs(c.GetValue(i) - c.GetValue(-1)) > 0.00001) i--;
			i += Way;
			if ((pItem.m_Flag & (CMenuItem.EFlag.es_Cycle | CMenuItem.EFlag.es_SelectLR)) != CMenuItem.EFlag.es_SelectLR)
			{
				i = CMath.Modulo(i, n);
			}
			else if (i < 0 || i >= n)
			{
				Sound = -1;
				i = Mathf.Clamp(i, 0, n - 1);
			}
			c.SetValue(c.GetValue(i));
			break;
		}
		case CMenuItem.EAction.e_StringCfg:
		{
			// Param 0 is the number of texts "<ItemName>01".."<ItemName>NN", param 1 keeps the choice.
			int Nb = Mathf.Max(1, c.GetInt(0)), i = Nb - 1;
			while (i > 0 && !c.GetString(-1).Equals(GetTextDirect(pItem.m_gi.m_Name + (i + 1).ToString("D2"), true), StringComparison.OrdinalIgnoreCase)) i--;
			i = CMath.Modulo(i + Way, Nb);
			c.SetValue(i, 1);
			c.SetString(GetTextDirect(pItem.m_gi.m_Name + (i + 1).ToString("D2"), true));
			break;
		}
		case CMenuItem.EAction.e_MulAddMulCfg:
		case CMenuItem.EAction.e_DivideCfg:
		{
			// "!Integer" is stored as es_AbsDelta, "!Floor" as es_Floor.
			double V = a.Action == CMenuItem.EAction.e_DivideCfg ? c.GetValue(-1) / c.GetValue(0) : (c.GetValue(-1) * c.GetValue(0) + c.GetValue(1)) * c.GetValue(2);
			c.SetValue((a.Flag & CMenuItem.EFlag.es_Floor) != 0 ? Math.Floor(V) : (a.Flag & CMenuItem.EFlag.es_AbsDelta) != 0 ? Math.Truncate(V) : V);
			break;
		}
		case CMenuItem.EAction.e_Apply:
			// Pending settings become the new Cancel point; input is rebuilt as SetKeyCfg left it for Apply.
			SaveCfg(m_pTopMenu, true);
			m_Apply.m_Flag &= ~CMenuItem.EFlag.es_Apply;
			CGameSys.m_pCurrent.InitInterface();
			CGameSys.ProcessAllInput(false);
			CToo.m_Ini.Save(null);
			break;
		case CMenuItem.EAction.e_SaveCfg:
			SaveCfg(m_pTopMenu, true);
			break;
		case CMenuItem.EAction.e_RestoreCfg:
			RestoreCfg();
			m_Apply.m_Flag &= ~CMenuItem.EFlag.es_Apply;
			break;
		case CMenuItem.EAction.e_SaveIni:
			CToo.m_Ini.Save(null);
			break;
		case CMenuItem.EAction.e_RestoreIni:
			UpdateIni(new CTooIni(CToo.m_Ini.m_FileName, true, false), CToo.m_Ini, false);
			break;
		case CMenuItem.EAction.e_SaveIniSection:
		case CMenuItem.EAction.e_LoadIniSection:
		case CMenuItem.EAction.e_SaveAllIniSectionFromRoot:
		case CMenuItem.EAction.e_LoadAllIniSectionFromRoot:
		{
			// Section [IniName [ForceName]]; the ini name defaults to the section's.
			bool Load = a.Action == CMenuItem.EAction.e_LoadIniSection || a.Action == CMenuItem.EAction.e_LoadAllIniSectionFromRoot;
			bool All = a.Action == CMenuItem.EAction.e_SaveAllIniSectionFromRoot || a.Action == CMenuItem.EAction.e_LoadAllIniSectionFromRoot;
			if (!BackupIniSection(c.GetString(0), n > 1 ? c.GetString(1) : c.GetString(0), Load, n > 2 ? c.GetString(2) : null, All))
			{
				Sound = -1;
			}
			break;
		}
		case CMenuItem.EAction.e_GetIniInfo:
		{
			// IniFileMask Ini DstSection NbSlot: for each slot NN ('*' of the mask, in the profile folder),
			// DstSection gets UsedNN and a copy of section Ini's entries named <Entry>NN.
			string Dst = c.GetString(2);
			for (int i = 0; i < c.GetInt(3); i++)
			{
				string Num = i.ToString("D2"), File = CGameSys.AddPathToProfile(c.GetString(0).Replace("*", Num));
				CTooIni.CSection pSection = CTooFile.Exist(File) ? new CTooIni(File, false, false).FindSection(c.GetString(1)) : null;
				CToo.m_Ini.SetValue(Dst, "Used" + Num, pSection != null);
				for (CTooIni.CEntry e = pSection != null ? pSection.m_Entry : null; e != null; e = e.m_Next as CTooIni.CEntry)
				{
					CToo.m_Ini.SetValue(Dst, GetIniText(e.m_Name + Num), e.GetString(string.Empty, false));
				}
			}
			break;
		}
		case CMenuItem.EAction.e_DoNotSaveSection:
			CToo.m_Ini.SetSectionDoNotSave(GetIniText(c.GetString(0)));
			break;
		case CMenuItem.EAction.e_ClearCfg:
			ClearCfg(c.GetString(0), c.GetString(1), c.GetString(2), c.GetBool(3), c.GetInt(4));
			break;
		case CMenuItem.EAction.e_RestartSound:
			CGameSys.InitSound();
			break;
		case CMenuItem.EAction.e_UpdateFxVolume:
			CGameSys.m_pCurrent.UpdateFxVolume();
			break;
		case CMenuItem.EAction.e_UpdateMusicVolume:
			CGameSys.UpdateMusicVolume();
			break;
		case CMenuItem.EAction.e_UpdateVideo:
			CGameSys.m_pCurrent.UpdateVideo();
			break;
		case CMenuItem.EAction.e_UpdateDisplay:
			CGameSys.m_pCurrent.UpdateDisplay(false);
			break;
		case CMenuItem.EAction.e_UpdateRenderState:
			CGameSys.m_pCurrent.ScreenReset();
			break;
		case CMenuItem.EAction.e_UpdateControllers:
			CGameSys.InitJoystickList();
			CGameSys.m_pCurrent.InitInterface();
			break;
		case CMenuItem.EAction.e_UpdateMouse:
			UpdateMouse(a);
			break;
		case CMenuItem.EAction.e_UpdateCursor:
			m_HardwareCursor = c.GetBool(0);
			SetSysCursor(m_ShowSysCursor, true);
			break;
		case CMenuItem.EAction.e_FindBestMode:
			FindBestVideoMode(a);
			break;
		case CMenuItem.EAction.e_EmitVideoMode:
			EmitVideoMode(c.GetString(0));
			break;
		case CMenuItem.EAction.e_EmitVideoDevice:
			EmitVideoDevice(a);
			break;
		case CMenuItem.EAction.e_SlideVideoHertz:
		case CMenuItem.EAction.e_SlideVideoSize:
		{
			// The cfg is a video mode index: Hertz steps to the next mode of the same size, Size to the next size.
			Resolution[] R = m_CleanedResolution;
			int m = Mathf.Clamp(c.GetInt(-1), 0, R.Length - 1), i = m;
			bool Size = a.Action == CMenuItem.EAction.e_SlideVideoSize;
			do
			{
				i = CMath.Modulo(i + Way, R.Length);
			}
			while (i != m && (R[i].width == R[m].width && R[i].height == R[m].height) == Size);
			c.SetValue(i);
			break;
		}
		case CMenuItem.EAction.e_SetDefaultShortcuts:
		{
			// The key, joystick and mouse sections are taken back from the default ini.
			CTooIni pDefault = CGameSys.GetDefaultIni();
			for (CTooIni.CSection s = pDefault.Get1stSection(); s != null; s = s.m_Next as CTooIni.CSection)
			{
				if (!CToo.StartsWithCase(s.m_Name, "Keys") && !CToo.StartsWithCase(s.m_Name, "Joy") && !s.m_Name.Equals("Mouse", StringComparison.OrdinalIgnoreCase)) continue;
				for (CTooIni.CEntry e = s.m_Entry; e != null; e = e.m_Next as CTooIni.CEntry) CToo.m_Ini.SetValue(s.m_Name, e.m_Name, e.GetString(string.Empty, false));
			}
			CGameSys.m_pCurrent.InitInterface();
			break;
		}

		// Text entry, key and joystick binding
		case CMenuItem.EAction.e_TextCfg:
		case CMenuItem.EAction.e_EditCfg:
		case CMenuItem.EAction.e_FileNameCfg:
			// ProcessSub resumes the next actions once the input is over (/Intern/EditResult tells how).
			return TextInput(pItem, a);
		case CMenuItem.EAction.e_KeyCfg:
		case CMenuItem.EAction.e_AnyKeyCfg:
			return WaitForInput(pItem, a, KeyCfg(a), ref ActionIndex, Way, pApplyOnItem);
		case CMenuItem.EAction.e_JoyCfg:
			return WaitForInput(pItem, a, JoyCfg(a), ref ActionIndex, Way, pApplyOnItem);
		case CMenuItem.EAction.e_SetKeyCfg:
			SetKeyCfg(c.m_pEntry, c.GetString(0), true);
			break;
		case CMenuItem.EAction.e_SetJoyCfg:
			SetJoyCfg(c.m_pEntry, c.GetString(0), true);
			break;
		case CMenuItem.EAction.e_GetShortcutInfo:
			// Button (index or ini name) and interface number: the cfg gets the bound key's name.
			c.SetString(CToo.m_Ini.GetString(CGameSys.GetSectionForInterface((EInput)c.GetInt(1)), c.IsString(0) ? c.GetString(0) : CGameSys.m_pKeyIniString[c.GetInt(0)], "<None>"));
			break;
		case CMenuItem.EAction.e_InstantRepeat:
			// The held input repeats at once (or after param 0 seconds) instead of the first 0.4 s delay.
			m_LastInputTime = CToo.m_SystemTime - 0.4 + (n > 0 ? c.GetValue(0) : 0.0);
			break;

		// Profiles
		case CMenuItem.EAction.e_UpdateProfile:
			UpdateProfile(false);
			break;
		case CMenuItem.EAction.e_CycleProfile:
			c.SetString(CycleFile(CGameSys.m_DataFolder + "Profiles/*.ini", c.GetString(-1), Way, GetTextDirect("DefaultProfile", true)));
			break;
		case CMenuItem.EAction.e_DeleteProfile:
		{
			string Profile = c.GetString(0);
			CTooFile.Delete(CGameSys.m_DataFolder + "Profiles/" + Profile + ".ini");
			if (Profile.Equals(CTooFile.GetName(CGameSys.m_Profile), StringComparison.OrdinalIgnoreCase))
			{
				CToo.m_Ini.SetValue("Game", "Profile", "Default");
				UpdateProfile(true);
			}
			break;
		}
		case CMenuItem.EAction.e_NamedUsedCfg:
			c.SetValue(CTooFile.Exist(CGameSys.m_DataFolder + "Profiles/" + c.GetString(0) + ".ini"));
			break;
		case CMenuItem.EAction.e_UpdateLastHiscore:
		{
			CToo.m_Ini.SetValue("Hiscore", "Last", CTooFile.GetName(CGameSys.m_Profile));
			CMenu pMenu = GetMenu(c.GetString(0));
			if (pMenu != null) pMenu.OnEnter(true);
			break;
		}

		// Texts and looks
		case CMenuItem.EAction.e_GetStringLang:
			c.SetString(CMenuSys.GetText(c.GetString(0), true, n > 2 ? c.GetInt(2) : CInterpreter.m_AlternateText));
			break;
		case CMenuItem.EAction.e_SetLangCfgRT:
			c.SetString(GetTextDirect(c.GetString(0), true));
			break;
		case CMenuItem.EAction.e_SetStringFormat:
		{
			object[] Arg = new object[Mathf.Max(0, n - 1)];
			for (int i = 1; i < n; i++) Arg[i - 1] = c.IsString(i) ? c.GetString(i) : (object)c.GetValue(i);
			c.SetString(string.Format(c.GetString(0), Arg));
			break;
		}
		case CMenuItem.EAction.e_Print:
			for (int i = 0; i < m_PrintArg.Length; i++) m_PrintArg[i] = i + 1 < n ? c.GetString(i + 1) : string.Empty;
			c.SetString(string.Format(c.GetString(0), m_PrintArg));
			break;
		case CMenuItem.EAction.e_SetColor:
			pTarget.m_gi.m_FontParam.m_Color = c.GetParam(0).m_Tree.GetColor();
			if (n > 1) pTarget.m_gi.m_FontParam.m_BackgroundColor = c.GetParam(1).m_Tree.GetColor();
			pTarget.m_gi.m_FontParam.m_ImageColor = n > 2 ? c.GetParam(2).m_Tree.GetColor() : pTarget.m_gi.m_FontParam.m_Color;
			break;
		case CMenuItem.EAction.e_SetColorBg:
			pTarget.m_gi.m_FontParam.m_BackgroundColor = c.GetParam(0).m_Tree.GetColor();
			break;
		case CMenuItem.EAction.e_SetColorImg:
			pTarget.m_gi.m_FontParam.m_ImageColor = c.GetParam(0).m_Tree.GetColor();
			break;
		case CMenuItem.EAction.e_SetImage:
			pTarget.m_gi.m_pShader = (c.GetParam(0).m_Tree as CInterpreter.CTreeLeafObj).m_Object as CImage;
			break;
		case CMenuItem.EAction.e_ResetHelpText:
			ClearTooltip();
			break;
		case CMenuItem.EAction.e_ResetSubMenus:
			ResetSubMenu(pItem.m_Owner ?? m_pTopMenu);
			break;
		case CMenuItem.EAction.e_Render:
		{
			// A layout pass of the top menu, so the next actions see updated positions.
			bool Rendering = m_Rendering;
			m_Rendering = true;
			m_pTopMenu.Render(new Vector2(0f, 0f), true, false, false);
			m_Rendering = Rendering;
			break;
		}
		case CMenuItem.EAction.e_SetAltLanguage:
			ParseLanguageFile(c.GetString(0), c.GetInt(1));
			break;
		case CMenuItem.EAction.e_HideMouseThisFrame:
			m_HideMouseThisFrame = true;
			break;
		case CMenuItem.EAction.e_SelectNext:
			SelectItem(1);
			break;
		case CMenuItem.EAction.e_Select:
		case CMenuItem.EAction.e_SelectNextVisible:
		{
			CMenuItem pSelect = n > 0 ? m_pTopMenu.GetItem(c.GetString(0)) : null;
			if (pSelect != null && pSelect.m_Owner == m_pTopMenu && pSelect.UpdateVisibility() && (pSelect.m_Flag & CMenuItem.EFlag.es_Selectable) != 0)
			{
				m_pTopMenu.m_pItemLink[(int)EItemLink.e_IL_Current] = pSelect;
				MatchItemLink(EItemLink.e_IL_Focus, true);
			}
			else if (a.Action == CMenuItem.EAction.e_SelectNextVisible) SelectItem(1);
			else Sound = -1;
			break;
		}

		// System
		case CMenuItem.EAction.e_ResetTime:
			CGameSys.ResetTime();
			break;
		case CMenuItem.EAction.e_Pause:
			CGameSys.m_pCurrent.SetPause(!CGameSys.m_Pause);
			break;
		case CMenuItem.EAction.e_SysOpen:
			// "sysopenlang" (es_Lang) puts the language name in the {0} of the address.
			Application.OpenURL((a.Flag & CMenuItem.EFlag.es_Lang) != 0 ? string.Format(c.GetString(0), CGameSys.GetLangage()) : c.GetString(0));
			break;
		case CMenuItem.EAction.e_OpenDataPrivacyUrl:
			CDataPrivacy.OpenDataPrivacyUrl();
			break;
		case CMenuItem.EAction.e_UpdateAnalytics:
			CDataPrivacy.SetAnalytics(c.GetBool(0));
			break;
		case CMenuItem.EAction.e_CopyToClipboard:
			GUIUtility.systemCopyBuffer = c.GetString(0);
			break;
		case CMenuItem.EAction.e_PlaySound:
			Sound = 0;
			CGameSys.PlaySound((ESound)c.GetInt(0), true, 0, 0, n > 1 ? c.GetInt(1) : -1);
			break;
		case CMenuItem.EAction.e_BuzzSound:
			Sound = -1;
			break;
		case CMenuItem.EAction.e_Log:
			Debug.Log(c.GetString(0));
			break;
		case CMenuItem.EAction.e_Break:
			if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
			break;
		case CMenuItem.EAction.e_Crash:
			// A wanted crash, to try the crash report path (Process catches it).
			throw new Exception("Crash asked by menu action" + pItem.GetInfo());
		case CMenuItem.EAction.e_Encrypt:
			c.SetString(Convert.ToBase64String(Encoding.UTF8.GetBytes(c.GetString(-1))));
			break;
		case CMenuItem.EAction.e_Decrypt:
			try
			{
				c.SetString(Encoding.UTF8.GetString(Convert.FromBase64String(c.GetString(-1))));
			}
			catch (FormatException)
			{
				Sound = -1;
			}
			break;

		// Licence and online checks
		case CMenuItem.EAction.e_CheckNewBuild:
			// Url Mode FunctionOnDone [PlayerName]; the cfg gets the ECheckBuildResult.
			CToo.StartCoroutine(CheckNewBuild(c.GetString(0), (ECheckBuild)c.GetInt(1), n > 3 ? c.GetString(3) : null, c, c.GetString(2)));
			break;
		case CMenuItem.EAction.e_Register:
			CToo.StartCoroutine(Register(c.GetString(0), c, c.GetString(1)));
			break;
		case CMenuItem.EAction.e_CheckTrial:
			c.SetValue((int)CheckTrial(false));
			break;
		case CMenuItem.EAction.e_SetCdKey:
		{
			// The typed code (param 0) goes in the key file with the name and email the key check read; the key check decides.
			CTooTextFile pKey = CTooFile.CreateText("Key.txt", true);
			pKey.WriteString(CGameSys.m_UserName + "\r\n" + CGameSys.m_UserEmail + "\r\n" + c.GetString(0) + "\r\n");
			pKey.Close();
			c.SetValue((int)CheckTrial(true));
			break;
		}

		// Network
		case CMenuItem.EAction.e_GetNbNetworkProvider:
			// Section EntryPrefix: <EntryPrefix>NN gets "name ip" of each provider.
			c.SetValue(CNetworkSys.GetNbServiceProvider());
			for (int i = 0; i < CNetworkSys.m_NbDpServiceProvider; i++)
			{
				CToo.m_Ini.SetValue(c.GetString(0), GetIniText(c.GetString(1) + i.ToString("D2")), CNetworkSys.m_NetworkProvider[i].m_Name + " " + CNetworkSys.m_NetworkProvider[i].m_Ip);
			}
			break;
		case CMenuItem.EAction.e_HostSession:
			// Name Private NoTrial MaxPing Port [MaxPlayer]; the cfg gets 1 / -1 when the host is up or failed.
			c.SetValue(0.0);
			if (n > 4 && c.GetInt(4) > 0) CNetworkSys.m_Port = c.GetInt(4);
			if (n > 5) CNetworkRoot.m_NwMaxPlayer = c.GetInt(5);
			CNetworkSys.HostSession(c.GetString(0), c.GetBool(1), c.GetBool(2), c.GetInt(3), OnHostSessionResult, a);
			break;
		case CMenuItem.EAction.e_JoinSession:
			c.SetValue(0.0);
			CNetworkSys.ConnectToSession(c.GetInt(0), (Ok, Peer, User) => OnServerContacted(Ok, User), a);
			break;
		case CMenuItem.EAction.e_CloseSession:
			CNetworkSys.CloseSession();
			break;
		case CMenuItem.EAction.e_GetSessionStatus:
			c.SetValue((int)CNetworkSys.GetSessionStatus());
			break;
		case CMenuItem.EAction.e_GetNbHostedGame:
		{
			// Address ServiceProvider ServerNum [HostEntry]; the cfg counts the hosts found.
			CInterpreter.CTreeLeafIni pHostLeaf = n > 3 ? c.GetParam(3).m_Tree as CInterpreter.CTreeLeafIni : null;
			CNetworkSys.GetNbHostedGame(c.GetString(0), c.GetInt(1), c.GetInt(2), true, c, pHostLeaf != null ? pHostLeaf.m_Cfg.m_pEntry : null);
			break;
		}
		case CMenuItem.EAction.e_SetNetworkPort:
			CNetworkSys.m_Port = c.GetInt(0);
			break;
		case CMenuItem.EAction.e_SetNetworkLag:
			CNetworkSys.SetLag(c.GetInt(0));
			break;
		case CMenuItem.EAction.e_GetPings:
			CNetworkSys.GetPings(a);
			break;
		case CMenuItem.EAction.e_GetHostInfo:
			CNetworkSys.GetHostInfo(a);
			break;
		case CMenuItem.EAction.e_GetServerList:
			CNetworkSys.GetServerList(c, c.GetBool(0), OnServerListReceived);
			break;
		case CMenuItem.EAction.e_PingServerList:
			CNetworkSys.PingServerList(c, c.GetInt(0), c.GetBool(1));
			break;
		case CMenuItem.EAction.e_GetServerInfo:
			CNetworkSys.GetServerInfo(c.GetInt(0), c.GetString(1), c.GetBool(2));
			break;
		case CMenuItem.EAction.e_ConnectionTest:
			CNetworkSys.ConnectionTest(c, c.GetParam(0).m_Tree as CInterpreter.CTreeLeafIni, c.GetString(1), c.GetInt(2), c.GetString(3));
			break;
		case CMenuItem.EAction.e_BanClient:
			CNetworkSys.BanClient();
			break;
		case CMenuItem.EAction.e_GiveReputation:
			CNetworkSys.GiveReputation(c, c.GetInt(0));
			break;
		case CMenuItem.EAction.e_SetMaxChatLine:
			CNetworkSys.m_MaxChatLine = c.GetInt(0);
			break;
		case CMenuItem.EAction.e_AddChatMessage:
			CNetworkSys.AddChatLine();
			break;
		default:
			Debug.LogWarningFormat("Warning: Action {0} isn't handled{1}\n", a.Action, pItem.GetInfo());
			break;
		}
		return false;
	}

	/// <summary>
	/// Starts a binding coroutine once, then has this same action run again next frame while
	/// /Intern/WaitingInput is set, so the actions after it see the new binding. DoAction only resumes
	/// after a suspended action, so the resume point is written here and the other actions stop.
	/// </summary>
	private static bool WaitForInput(CMenuItem pItem, CMenuItem.SAction Action, IEnumerator Job, ref int ActionIndex, int Way, CMenuItem pApplyOnItem)
	{
		// A wait not resumed in the previous frame was dropped (its menu left), so this is a new binding.
		if (m_pWaitingAction != Action || m_WaitingFrame < CGameSys.m_NbFrame - 1)
		{
			m_pWaitingAction = Action;
			CToo.m_Ini.SetValue("Intern", "WaitingInput", true);
			CToo.StartCoroutine(Job);
		}
		else if (!CToo.m_Ini.GetBool("Intern", "WaitingInput", false))
		{
			m_pWaitingAction = null;
			return false;
		}
		m_WaitingFrame = CGameSys.m_NbFrame;
		CSuspended pSuspended = m_Suspended[m_NbRecursFuncCall];
		pSuspended.m_pItem = pItem;
		pSuspended.m_pApplyOnItem = pApplyOnItem;
		pSuspended.m_Link = EItemLink.e_IL_None;
		pSuspended.m_Way = Way;
		pSuspended.m_Flag = 0;
		pSuspended.m_CurrentIndex = ActionIndex;
		ActionIndex = -1;
		return false;
	}
}
