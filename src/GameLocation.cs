/// <summary>
/// The screen the game is on; it picks the UI state, the music and the drop-down behaviour.
/// Fields is a music-only location.
/// </summary>
public enum GameLocation
{
    MainMenu,
    Worldmap,
    FamilyTree,
    Council,
    ShipBattle,
    Fields
}
