/// <summary>
/// Kind of a Selectable. The value indexes Selectable.currentlySelected (three slots), and slot 1
/// must be the convoy.
/// </summary>
public enum SelectionType
{
    Town = 0,
    Convoy = 1,
    Ship = 2
}
