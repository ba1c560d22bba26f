/// <summary>
/// Font sizes numbered 0 to 2; e_Nb is 3, the count.
/// </summary>
public enum EFont : int
{
	e_Small = 0,
	e_Normal,
	e_Big,
	e_Nb,
};
