using UnityEngine;
using OPS.Obfuscator.Attribute;

public enum EInButton
{
	e_Up,
	e_Down,
	e_Left,
	e_Right,
	e_1stMenuButton,
	e_MenuAction = e_1stMenuButton,
	e_MenuBack,
	e_MenuLower,
	e_MenuRaise,
	e_LastMenuButton = e_MenuRaise,

	e_OpenMenu,
	e_GameSys_1stFreeButton,

	/// <summary>
	/// Set by hand to 9, the value of e_GameSys_1stFreeButton; a button added above needs this
	/// raised.
	/// </summary>
	es_NbInputButtons = 9,
	es_MaxMouseButtons = 7,

	e_LastDirection = e_Right,

	/// <summary>
	/// Buttons the GameSys input code names. The mouse's four picture buttons are buttons 4 to 7
	/// (CGameSys.InitInput: "Button number 4 should match the first jpg button"); the others lie
	/// in the game's range, past the base buttons.
	/// </summary>
	e_MovePlayer = e_1stMenuButton,
	e_CameraRight = e_LastMenuButton,
	e_AutoAcceleration = e_GameSys_1stFreeButton,
	e_DropSetGame,
	e_SoftCourt,
	e_AltUp,
	e_AltDown,
};
