/// <summary>
/// Kinds of bound: none, a location or an entity.
/// </summary>
public enum EBoundedType
{
	e_None,
	e_Location,
	e_Entity,
};
