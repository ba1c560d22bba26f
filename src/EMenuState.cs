/// <summary>
/// Menu states from -2: e_Closed is 0, e_Running is 1.
/// </summary>
public enum EMenuState
{
	e_Off = -2,
	e_Unititalized,
	e_Closed,
	e_Running,
	e_NeedDelayedInit,
	e_InitializationFailed
}
