/// <summary>
/// Game buttons numbered on from EInButton.e_GameSys_1stFreeButton; e_TeNbInputButtons is one past
/// the last, not a count, and aliases add no values.
/// </summary>
public enum EInButtonTE
{
	e_Gesture1 = (int)EInButton.e_GameSys_1stFreeButton,
	e_Gesture2,
	e_Gesture3,
	e_Gesture4,
	e_1stStrike,
	e_StrikeNormal = e_1stStrike,
	e_StrikeShort,
	e_StrikeTopspin,
	e_StrikeSlice,
	e_StrikeDropShot,
	e_StrikeDefensiveLob,
	e_StrikeAcceleration,
	e_StrikeShortAcceleration,
	e_StrikeAggressiveLob,
	e_ServeSlice,
	e_2ndContext = e_ServeSlice,
	e_ServeTopsin,
	e_ServeNormal,
	e_ServeSafe,
	e_ServeStrong,

	e_TeNbInputButtons
};
