using UnityEngine;
using OPS.Obfuscator.Attribute;

public enum ESound
{
	/// <summary>
	/// -1 keeps real sounds at 0 to 3; e_Sound_TotalSys is 4.
	/// </summary>
	e_None = -1,
	e_Sound_MenuIn,
	e_Sound_MenuMove,
	e_Sound_MenuOut,
	e_Sound_MenuBuzz,

	e_Sound_TotalSys,
	/// <summary>
	/// The game's own sounds start here; PlaySound takes them from the fx section.
	/// </summary>
	e_MenuSound1 = e_Sound_TotalSys
};
