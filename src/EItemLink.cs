/// <summary>
/// Item link slots; e_IL_None is -1, so e_IL_Max counts valid slots.
/// </summary>
public enum EItemLink
{
    e_IL_None = -1,
    e_IL_Focus,
    e_IL_Current,
    e_IL_UnderCursor,
    e_IL_DefaultBack,
    e_IL_NewFocus,
    e_IL_Max
};
