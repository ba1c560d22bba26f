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
};
