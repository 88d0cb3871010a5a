/// <summary>
/// Character traits in pairs: each even value is a positive trait and the next odd value its
/// negative partner. The value is part of the localisation keys ("id_trait_" + (int)trait), and
/// None must stay last.
/// </summary>
public enum Trait
{
    Inventive = 0,
    Simple = 1,
    Efficient = 2,
    Sluggish = 3,
    Neat = 4,
    Messy = 5,
    Bold = 6,
    Hesitant = 7,
    Attentive = 8,
    Absentminded = 9,
    Persistent = 10,
    Compliant = 11,
    Affectionate = 12,
    Coldhearted = 13,
    Buoyant = 14,
    Ailing = 15,
    Charitable = 16,
    Stingy = 17,
    Righteous = 18,
    Mendacious = 19,
    None = 20
}
