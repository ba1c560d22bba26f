using OPS.Obfuscator.Attribute;

public enum EMusic
{
	/// <summary>
	/// Both negatives lie outside the track range; tracks run 0 to 4 and e_NbMusicSys is 5.
	/// </summary>
	e_Auto = -2,
	e_None = -1,

	e_Music_Game,
	e_Music_Win,
	e_Music_Lost,
	e_Music_Menu,
	e_Music_MenuInGame,
	e_NbMusicSys,
	/// <summary>
	/// No track of its own among the 5 that CGameSys loads: an in-game sub-menu keeps the in-game menu track.
	/// </summary>
	e_Music_MenuHiscore = e_Music_MenuInGame,
};
