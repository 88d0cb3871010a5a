/*
 * Holds one side of a battle: its convoy, its strategy, its ship lists by state, and the captain
 * points it can spend, split into cannons and shields. The constructor rolls the flagship
 * captain's traits to adjust those points and creates empty state lists. battleShips is the
 * caller's own list, not a copy.
 */
using System.Collections.Generic;

public class Combatant : SerializableNoMonoBehaviour
{
    public Convoy convoy;
    public BattleStrategy strategy;
    public List<BattleShip> allShips;
    public List<BattleShip> battleShips;
    public List<BattleShip> destroyedShips;
    public List<BattleShip> fledShips;
    public List<BattleShip> immovableShips;
    public List<BattleShip> enteredShips;
    public bool isAttacker;

    public int remainingCaptainPoints;
    public int remainingCannons;
    public int remainingShields;
    public bool getsAdditionalShield = false;
    public bool getsAdditionalCannon = false;
    public bool isFleeing = false;
    public int fleeRound = 0;

    public Combatant() { }

    public Combatant(Convoy convoy, List<BattleShip> ships, bool attacker)
    {
        this.convoy = convoy;
        remainingCaptainPoints = convoy.FlagShip.Captain.captainsPoints;

        // The integer Random.Range returns 0 to 99, so a configured percentage of 20 gives a 20 in
        // 100 chance. Absentminded is checked only when Attentive is missing or its roll fails.
        if (convoy.FlagShip.Captain.HasTrait(Trait.Attentive) && UnityEngine.Random.Range(0, 100) < GameController.instance.familyConfig.attentivePercentage)
        {
            // The hint appears only when the captain belongs to the player's family.
            if (convoy.FlagShip.Captain.family == GameController.instance.playerFamily)
            {
                HintManager.instance.TriggerHint(HintManager.HintTrigger.HintCannonBuffPlus, HintWindow.HintWindowPosition.noChange);
            }

            remainingCaptainPoints++;
        }
        else if (convoy.FlagShip.Captain.HasTrait(Trait.Absentminded) && UnityEngine.Random.Range(0, 100) < GameController.instance.familyConfig.absentmindedPercentage)
        {
            if (convoy.FlagShip.Captain.family == GameController.instance.playerFamily)
            {
                HintManager.instance.TriggerHint(HintManager.HintTrigger.HintCannonBuffMinus, HintWindow.HintWindowPosition.noChange);
            }

            remainingCaptainPoints--;
        }

        // Odd points favour shields: 5 points give 2 cannons and 3 shields.
        remainingCannons = remainingCaptainPoints / 2;
        remainingShields = remainingCaptainPoints / 2 + remainingCaptainPoints % 2;

        isAttacker = attacker;
        battleShips = ships;

        // allShips starts empty here, unlike battleShips.
        allShips = new List<BattleShip>();
        destroyedShips = new List<BattleShip>();
        fledShips = new List<BattleShip>();
        immovableShips = new List<BattleShip>();
        enteredShips = new List<BattleShip>();

        strategy = BattleStrategy.None;
    }


    public bool IsPlayer
    {
        get
        {
            // A Combatant built with the parameterless constructor has no convoy and counts as
            // non-player.
            if (convoy == null)
                return false;

            return convoy.owner == GameController.instance.ControlledPlayer;
        }
    }
}
