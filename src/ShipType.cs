/// <summary>
/// Ship model. The value indexes the per-type sprite and model arrays, so the order must match
/// them. transporter has no model of its own and stays last.
/// </summary>
public enum ShipType
{
    cog,
    carrack,
    flute,
    galleon,
    liner,
    frigate,
    transporter
}
