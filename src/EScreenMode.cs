public enum EScreenMode
{
	e_Full,
	e_Wide,
	e_FitHeight,
	e_ForceWide,
	e_Nb,
	/// <summary>
	/// Declared after e_Nb so the alias adds no mode; e_Nb stays the count of modes.
	/// </summary>
	e_Default = e_Wide,
};
