/// <summary>
/// A lower value means a better relationship; FactionCouncil compares them with &lt; and &gt;.
/// </summary>
public enum FactionRelationship
{
    Diplomatic = 0,
    Neutral = 1,
    War = 2
}
