/// <summary>
/// Which list the drop-down shows. None is 0, so a list or row that was never set up is in no
/// mode; the UI buttons pass 1 to 4.
/// </summary>
public enum DropDownListMode
{
    None = 0,
    Convoys = 1,
    FamilyMembers = 2,
    Towns = 3,
    Hanse = 4
}
