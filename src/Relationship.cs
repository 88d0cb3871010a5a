/// <summary>
/// How one individual is related to another, as computed by Individual.GetRelationshipOf.
/// None means no known relation.
/// </summary>
public enum Relationship
{
    None = 0,
    Self,
    Spouse,
    Father,
    Mother,
    Son,
    Daughter,
    Brother,
    Sister,
    Uncle,
    Aunt,
    Nephew,
    Niece,
    Grandson,
    Granddaughter,
    Grandfather,
    Grandmother,
    GreatGrandson,
    GreatGranddaughter,
    GreatGrandmother,
    GreatGrandfather,
    CousinFemale,
    CousinMale,
    DaughterInLaw,
    SonInLaw,
    Related
}
