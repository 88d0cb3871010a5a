using System.Collections.Generic;

/// <summary>
/// Saved form of the council manager: the faction councils, the town councils and the AI families
/// of the councils.
/// </summary>
public class CouncilSerializationHelper : SerializableNoMonoBehaviour
{
    public Dictionary<factions, FactionCouncil> factionCouncils = new Dictionary<factions, FactionCouncil>();

    public Dictionary<string, TownCouncil> townCouncils = new Dictionary<string, TownCouncil>();

    public List<FamilyAI> councilFamilies = new List<FamilyAI>();
}
