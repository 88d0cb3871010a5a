/// <summary>
/// One effect of an attack on one ship. BattleUI turns each into a QueuedDamage for display.
/// </summary>
public class SingleDamage
{
    public enum DamageType
    {
        Hull,
        Sails,
        Moral,
        Destroyed,
        CanNotMove,
        CanNotShoot,
        Entered,
        ShipSunk
    }

    public DamageType type;
    public BattleShip ship;
    public int damage;
}
