/*
 * Wraps a Ship for battle. Hull, sails, morale and soldiers are read and written directly in the
 * ship's shipData, so battle damage changes the underlying ship. Assigning the ship property
 * records the current hull, sails and morale as initial values. Grid position and side are kept in
 * plain fields. CanShoot, CanMove, IsEntered and the other flags are computed from the live stats
 * on every read.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleShip : SerializableNoMonoBehaviour
{
    private const int boardingThreshhold = 0;

    private int initialHull;
    private int initialSails;
    private int initialMoral;

    public Slider healthbar;
    public int pos;
    public int futurePos;
    public bool isInFirstRow;
    public bool isProtecting;
    public int player;
    private bool fled;

    public BattleShip(Ship ship)
    {
        this.ship = ship;
    }

    public BattleShip()
    {
        ship = null;
    }

    public BattleShipType Type
    {
        get { return ship.shipData.battleShipType; }
    }

    public AmmoType Ammo
    {
        get { return ship.shipData.ammoType; }
    }

    public Ship RealShip
    {
        get { return ship; }
    }

    public int Hull
    {
        get { return ship.shipData.hull; }
        set
        {
            ship.shipData.hull = value;
            // The slider follows the hull on every write; a null slider is skipped.
            if (healthbar != null)
            {
                healthbar.value = value;
            }
        }
    }

    public int MaxHull
    {
        get { return ship.shipData.maxHull; }
    }

    public int Sails
    {
        get { return ship.shipData.sails; }
        set
        {
            ship.shipData.sails = value;
        }
    }

    public int MaxSails
    {
        get { return ship.shipData.maxSails; }
    }

    public int Moral
    {
        get { return ship.shipData.moral; }
        set
        {
            ship.shipData.moral = value;

            // Every morale change also overwrites the ship's
            // initialMoralWhenSuppliesStartedToRunOut, so that value always matches the latest
            // battle morale.
            ship.initialMoralWhenSuppliesStartedToRunOut = value;
        }
    }

    public int MaxMoral
    {
        get { return ship.shipData.maxMoral; }
    }

    public int Soldiers
    {
        get { return ship.shipData.soldiers; }
        set { ship.shipData.soldiers = value; }
    }

    public float Speed
    {
        get { return ship.shipData.speed; }
    }

    public int Damage
    {
        // Cannons times attack, truncated: 12 cannons at attack 1.5 give 18.
        get { return (int)(ship.shipData.cannons * ship.shipData.attack); }
    }

    public bool CanShoot
    {
        // Needs at least 10 percent morale, for example 5 of a maximum of 50. A destroyed ship can
        // never shoot.
        get { return Moral >= MaxMoral*0.1f && !IsDestroyed; }
    }

    [SerializeField]
    private Ship _ship;

    public bool IsEntered
    {
        // True for a transporter whose sails and morale are both at 0 or below while its hull is
        // still positive and it has not fled.
        get { return Type == BattleShipType.transporter && Sails <= 0 && Moral <= 0 && !IsDestroyed && !IsFled; }
    }

    /// <summary>
    /// Returns true if this ship is destroyed.
    /// </summary>
    public bool IsDestroyed
    {
        get { return Hull <= 0; }
    }

    /// <summary>
    /// Returns true if this ship can move.
    /// </summary>
    public bool CanMove
    {
        get { return Sails >= MaxSails * 0.1f && !IsDestroyed; }
    }

    public bool IsFine
    {
        get { return !IsDestroyed && CanShoot && CanMove; }
    }

    public bool IsFled
    {
        get { return fled; }
        set { fled = value; }
    }


    public Ship ship
    {
        get { return _ship; }
        set
        {
            _ship = value;
            // A null ship skips the snapshot, as in the parameterless constructor, so the initial
            // values stay 0.
            if (_ship != null)
            {
                SetInitialValues();
            }
        }
    }

    public void SetInitialValues()
    {
        initialHull = ship.shipData.hull;
        initialSails = ship.shipData.sails;
        initialMoral = ship.shipData.moral;
    }

    public int InitialHull
    {
        get
        { return initialHull; }
    }

    public int InitialSails
    {
        get
        { return initialSails; }
    }

    public int InitialMoral
    {
        get
        { return initialMoral; }
    }
}
