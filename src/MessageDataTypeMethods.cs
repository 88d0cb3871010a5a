/// <summary>
/// Category of a message. The value indexes the category icon arrays of the message system, so
/// the values are contiguous from 0 in this order.
/// </summary>
public enum MessageDataType
{
    shipBattle,
    playerFamily,
    mayorElection,
    factionCouncil,
    townGrowth,
    historicalEvents,
    disasters,
    pirates,
    quest
}

/// <summary>
/// Localisation keys for the category icon tooltips.
/// </summary>
internal static class MessageDataTypeMethods
{
    public static string GetLocakey(this MessageDataType type)
    {
        switch (type)
        {
            // Every case except pirates uses a glossary key; pirates uses a faction key.
            case MessageDataType.shipBattle:
                return "id_glossary_shipbattle";
            case MessageDataType.playerFamily:
                return "id_glossary_family";
            case MessageDataType.mayorElection:
                return "id_glossary_mayorelection";
            case MessageDataType.factionCouncil:
                return "id_glossary_factionscouncils";
            case MessageDataType.townGrowth:
                return "id_glossary_towngrowth";
            case MessageDataType.historicalEvents:
                return "id_glossary_historicalevents";
            case MessageDataType.disasters:
                return "id_glossary_disaster";
            case MessageDataType.pirates:
                return "id_faction_pirates";
            case MessageDataType.quest:
                return "id_glossary_quest";
            // Types not listed here get an empty key.
            default:
                return string.Empty;
        }
    }
}
