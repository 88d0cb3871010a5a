/// <summary>
/// The six real factions are 0 to 5 in this order: they index the flag, crest and color arrays.
/// _num follows them; every value after it is no real faction, and GameController.realFactionList
/// removes each of them from Enum.GetValues, so no other value may be added. The names are part of
/// the localization keys (id_faction_name).
/// </summary>
public enum factions
{
    hanse = 0,
    england = 1,
    france = 2,
    netherland = 3,
    danmark = 4,
    spain = 5,
    _num = 6,
    pirates,
    none,
    player,
    demandAI,
    supplyAI
}
