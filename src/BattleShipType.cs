/// <summary>
/// Battle class of a ship type, read from the ship data. Transporters carry the goods and are what
/// EnterFreighters boards.
/// </summary>
public enum BattleShipType
{
    transporter,
    warship,
    protector
}
