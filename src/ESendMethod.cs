/// <summary>
/// Send methods carry explicit values 0 to 4, not in declaration order.
/// </summary>
public enum ESendMethod
{
	e_NonSequential = 4,
	e_Sequential = 1,
	e_Guaranteed = 2,
	e_GuaranteedNonSequential = 0,
	e_LastGuaranteed = 3,
};
