/*
 * Describes one ship's attack on another. CalculateDamage fills the hull, sail and morale damage
 * fields from the attacker's stats, its flagship captain's traits, its ammo and a dice throw.
 * ApplyAction then subtracts those stored fields, scaled by damageMultiplier, from the defender.
 * An attacker equal to its defender stands for a ship that sinks itself. CompleteDamage just sums
 * the three kinds of damage.
 */
using UnityEngine;

public class AttackAction : SerializableNoMonoBehaviour
{
    private const int boardingThreshhold = 0;

    public BattleStrategy usedStrategy;

    public BattleShip attacker;
    public BattleShip defender;

    public int damageHull;
    public int damageSails;
    public int damageMoral;

    public float cannonMultiplier = 2.0f;
    public float shieldMultiplier = 0.5f;
    public float damageMultiplier = 1.0f;
    public bool drawArrow = true;
    public bool showDamage = true;
    public bool useCannonBalls = true;

    public bool isCannonMultiplierUsed = false;
    public bool isShieldMultiplierUsed = false;
    public int diceThrow;

    public AttackAction()
    { }

    public AttackAction(BattleShip attacker, BattleShip defender, bool drawArrow, int damageHull = 0, int damageSails = 0, int damageMoral = 0)
    {
        this.attacker = attacker;
        this.defender = defender;
        this.damageHull = damageHull;
        this.damageSails = damageSails;
        this.damageMoral = damageMoral;
        this.drawArrow = drawArrow;
    }

    /// <summary>
    /// Calculates the damage this action will apply to this.defender.
    /// </summary>
    public void CalculateDamage(int diceThrow)
    {
        // A ship attacking itself loses its whole remaining hull, and the dice and traits below
        // are skipped.
        if (attacker == defender)
        {
            damageHull = defender.Hull;
            return;
        }

        this.diceThrow = diceThrow;

        float damage = attacker.Damage;

        // Only one trait multiplier applies: Bold is checked first and wins if the captain has
        // both traits.
        if (attacker.RealShip.realConvoy.FlagShip.Captain.HasTrait(Trait.Bold))
        {
            damage *= GameController.instance.familyConfig.boldMultiplier;
        }
        else if (attacker.ship.realConvoy.FlagShip.Captain.HasTrait(Trait.Hesitant))
        {
            damage *= GameController.instance.familyConfig.hesitantMultiplier;
        }

        // Damage is truncated to int before halving. Damage 9 and dice 3 give hull 12 with
        // cannonballs, and hull 4+3=7 plus sails 7 with chains. A field that a case leaves unset
        // keeps its earlier value, and so does damageHull when useCannonBalls is false.
        switch (attacker.Ammo)
        {
            case AmmoType.Cannonball:
                if (useCannonBalls)
                {
                    damageHull = (int)damage + diceThrow;
                }
                break;
            case AmmoType.Chains:
                if (useCannonBalls)
                {
                    damageHull = ((int)damage / 2) + diceThrow;
                }

                damageSails = ((int)damage / 2) + diceThrow;
                break;
            case AmmoType.Shrapnel:
                if (useCannonBalls)
                {
                    damageHull = ((int)damage / 2) + diceThrow;
                }

                damageMoral = ((int)damage / 2) + diceThrow;
                break;
        }

        // This runs last, so EnterFreighters removes hull damage while sail or morale damage from
        // chains or shrapnel still applies.
        if (this.usedStrategy == BattleStrategy.EnterFreighters)
            damageHull = 0;
    }

    /// <summary>
    /// Applies this action to this.defender.
    /// </summary>
    public void ApplyAction()
    {
        // Each stat is truncated on its own, so hull damage 7 with damageMultiplier 0.5 removes 3.
        defender.Hull -= (int)(this.damageHull * this.damageMultiplier);
        defender.Sails -= (int)(this.damageSails * this.damageMultiplier);
        defender.Moral -= (int)(this.damageMoral * this.damageMultiplier);

        if (defender.Moral < 0)
            defender.Moral = 0;
        if (defender.Sails < 0)
            defender.Sails = 0;
        if (defender.Hull < 0)
            defender.Hull = 0;

        // A self-attack always ends at hull 0, whatever the multiplier subtracted.
        if(attacker == defender)
        {
            defender.Hull = 0;
        }
    }
}

public struct CompleteDamage
{
    public int damageHull;
    public int damageSails;
    public int damageMoral;

    public CompleteDamage(int hull, int sails, int moral)
    {
        damageHull = hull; damageSails = sails; damageMoral = moral;
    }

    public int AllDamage
    {
        get { return damageHull + damageSails + damageMoral; }
    }

    public void AddDamage(int hull, int sails, int moral)
    {
        damageHull += hull;
        damageSails += sails;
        damageMoral += moral;
    }
}
