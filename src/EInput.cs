/*
 * Input devices; e_Max is one past e_Joystick6, their count.
 */
using UnityEngine;
using OPS.Obfuscator.Attribute;

public enum EInput
{
	e_Mouse,
	e_Keyboard1,
	e_Keyboard2,

	e_Joystick1,
	e_Joystick2,
	e_Joystick3,
	e_Joystick4,
	e_Joystick5,
	e_Joystick6,
	e_Max
}
