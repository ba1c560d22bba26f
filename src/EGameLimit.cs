/// <summary>
/// Fixed game limits; es_MaxEntity works out to 4 * 25 = 100.
/// </summary>
public enum EGameLimit
{
	es_MaxKeyb		= 2,
	es_MaxJoy		= 4,
	es_MaxCam		= 4,
	es_MaxEntity	= 4 * 25,

	es_MaxPlume		= 3,
	es_TimePlume	= 6000,

	es_MaxKeys		= 256,
};
