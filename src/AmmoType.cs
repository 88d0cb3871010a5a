/// <summary>
/// Ammunition a ship fires, set per ship type in ShipData. Cannonballs hit the hull only; chains
/// and shrapnel use half the cannons and split their damage with the sails or the morale.
/// </summary>
public enum AmmoType
{
    Cannonball,
    Chains,
    Shrapnel
}
