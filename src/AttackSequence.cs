/*
 * Plays back one resolved attack on the battle board as a chain of timed visual steps, logging the
 * results and showing them on the ship models. Update runs the steps in a fixed order and returns
 * false as soon as one is still pending, so it has to be called again until it returns true. Each
 * step records its own progress by nulling the field it consumed, setting a flag or clearing a
 * list, so repeat calls skip finished work. Hit results gathered in damagesForDefender go to the
 * board UI in one batch at the defender's position.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackSequence
{
    /// <summary>
    /// Inputs for one sequence. A null action skips its steps, and each action is set back to null
    /// once its step has finished, which is how later calls know it is done.
    /// </summary>
    public AttackAction attackAction;
    /// <summary>
    /// Projectile in flight, set by VisualizeAttack when it fires and cleared by VisualizeAmmo
    /// after impact; while it flies the chain cannot get past VisualizeAmmo.
    /// </summary>
    public Ammo ammo;
    public ImmovableAction immovableAction;
    public SurrenderAction surrenderAction;
    public EnterAction enterAction;
    public DestroyAction destroyAction;

    /// <summary>
    /// Supplies the ship models keyed by BattleShip, the board positions, the projectile prefabs,
    /// the UI and the fight log used by the steps.
    /// </summary>
    public BoardController controller;

    /// <summary>
    /// ShakeCameraAfterHit chooses among these: Own values for ships of player 0, Enemy values for
    /// any other player, each split into flagship and ordinary ship.
    /// </summary>
    public float shakeStrengthForEnemyShipHit;
    public float shakeDurationForEnemyShipHit;
    public float shakeStrengthForEnemyFlagShipHit;
    public float shakeDurationForEnemyFlagShipHit;

    public float shakeStrengthForOwnShipHit;
    public float shakeDurationForOwnShipHit;
    public float shakeStrengthForOwnFlagShipHit;
    public float shakeDurationForOwnFlagShipHit;


    /// <summary>
    /// The attack, immovable, surrender, enter and destroy steps append here, and VisualizeDamage
    /// sends the entries and clears them in one batch.
    /// </summary>
    private List<SingleDamage> damagesForDefender = new List<SingleDamage>();
    /// <summary>
    /// Captured in VisualizeAttack before attackAction is cleared, so the later damage popup still
    /// knows where to appear.
    /// </summary>
    private Vector3 damagePos;

    /// <summary>
    /// Every WaitTime check fails until unscaled time reaches this; zero means no wait has started
    /// yet.
    /// </summary>
    private float waitTimeEnd;
    /// <summary>
    /// Keep each log entry from being added again, since the non-showing passes run on every call
    /// that reaches them.
    /// </summary>
    private bool addedDestroyToLog;
    private bool addedImmovableToLog;
    private bool addedEnterToLog;
    private bool addedSurrenderedToLog;

    /// <summary>
    /// Stops later calls from restarting the highlight pause.
    /// </summary>
    private bool highlighted;

    /// <summary>
    /// Order: a one-second pause, highlight plus another second, attack and projectile, wait for
    /// the shake, log statuses, show damage with a two-second pause, then change the ships and
    /// clear the highlight. Because every WaitTime reads the same waitTimeEnd, a pause set by any
    /// step also blocks the first check. Example: a first call at t=5 sets the end to 6,
    /// highlighting at t=6 moves it to 7, so the shot fires at t=7 at the earliest.
    /// </summary>
    public bool Update()
    {
        //Process all currently enqueued actions
        if (waitTimeEnd == 0)
        {
            // Unscaled time plus 1 is at least 1, so zero stays a safe not-started marker, and the
            // pauses keep running when Time.timeScale is zero.
            waitTimeEnd = Time.unscaledTime + 1;
        }

        if (!WaitTime())
        {
            return false;
        }

        if (!HighlightAttackerAndDefender())
        {
            return false;
        }

        if (!WaitTime())
        {
            return false;
        }


        if (!VisualizeAttack())
        {
            return false;
        }

        // Holds the chain while a fired projectile is still flying; its impact starts a camera
        // shake that the next step waits out.
        if (!VisualizeAmmo())
        {
            return false;
        }

        if (!VisualizeShake())
        {
            return false;
        }

        // The false passes only log and queue popup entries, so these appear together with the hit
        // damage in VisualizeDamage.
        if (!VisualizeImmovable(false))
        {
            return false;
        }

        if (!VisualizeSurrender(false))
        {
            return false;
        }

        if (!VisualizeEnter(false))
        {
            return false;
        }

        if (!VisualizeDestroy(false))
        {
            return false;
        }

        if (!VisualizeDamage())
        {
            return false;
        }

        // Waits out the two-second pause VisualizeDamage starts when it had entries, so the popup
        // comes before the ships change.
        if (!WaitTime())
        {
            return false;
        }

        // The true passes change the ship models themselves and null their actions.
        if (!VisualizeImmovable(true))
        {
            return false;
        }

        if (!VisualizeSurrender(true))
        {
            return false;
        }

        if (!VisualizeEnter(true))
        {
            return false;
        }

        if (!VisualizeDestroy(true))
        {
            return false;
        }

        if (!UnHighlightAttackerAndDefender())
        {
            return false;
        }

        ShipMenu.instance.UpdateWindow();

        return true;
    }

    /// <summary>
    /// When attacker and defender are the same ship only the defender is selected. Without an
    /// attack action nothing is selected and no extra pause is added.
    /// </summary>
    private bool HighlightAttackerAndDefender()
    {
        if (highlighted)
        {
            return true;
        }
        if (attackAction == null)
        {
            return true;
        }
        highlighted = true;
        if (attackAction.attacker != attackAction.defender)
        {
            GameController.instance.currentlySelectedAttackerShip = controller.shipModels[attackAction.attacker];
        }
        GameController.instance.currentlySelectedDefenderShip = controller.shipModels[attackAction.defender];
        
        waitTimeEnd = Time.unscaledTime + 1;
        return true;
    }

    /// <summary>
    /// Clears both selections unconditionally, even when nothing was selected.
    /// </summary>
    private bool UnHighlightAttackerAndDefender()
    {
        GameController.instance.currentlySelectedAttackerShip = null;
        GameController.instance.currentlySelectedDefenderShip = null;
        return true;
    }

    /// <summary>
    /// Only reads waitTimeEnd; the pauses are started by Update, highlighting and VisualizeDamage.
    /// </summary>
    private bool WaitTime()
    {
        return Time.unscaledTime >= waitTimeEnd;
    }

    /// <summary>
    /// Blocks while the current camera's CameraShaker reports any shake in progress, whatever
    /// started it.
    /// </summary>
    private bool VisualizeShake()
    {
        if (CameraManager.CurrentCamera.GetComponent<CameraShaker>().IsShaking)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The false pass adds a Destroyed entry and a fight log line once; the true pass moves the
    /// model under the board position for ship.pos, sinks it there and plays sounds.
    /// </summary>
    private bool VisualizeDestroy(bool showOnShip)
    {
        if (destroyAction == null)
        {
            return true;
        }
        BattleShip ship = destroyAction.ship;
        if (showOnShip)
        {
            BoardShip boardShip = controller.shipModels[ship].GetComponent<BoardShip>();
            ShipPosition shipPosition = controller.positions[ship.pos];
            boardShip.transform.parent = shipPosition.transform;

            shipPosition.Sink(false, boardShip);
            this.destroyAction = null;

            // The model needs at least two AudioSource components: the first plays the slide, the
            // second the sinking.
            SoundManager.instance.PlaySound("battle_slide", boardShip.GetComponents<AudioSource>()[0]);
            SoundManager.instance.PlaySound("battle_ship_sinking", boardShip.GetComponents<AudioSource>()[1]);
        }
        else
        {
            if (addedDestroyToLog)
            {
                return true;
            }
            addedDestroyToLog = true;
            SingleDamage singleDamage = new SingleDamage();
            singleDamage.type = SingleDamage.DamageType.Destroyed;
            singleDamage.ship = ship;
            damagesForDefender.Add(singleDamage);
            controller.StateMachine.fightLog.AddShipDestroyed(ship);

        }
        return true;
    }

    /// <summary>
    /// When the ship is already destroyed nothing is logged or shown and the action stays set;
    /// otherwise the true pass shows its white flag.
    /// </summary>
    private bool VisualizeEnter(bool showOnShip)
    {
        if (enterAction == null)
        {
            return true;
        }
        BattleShip ship = enterAction.enteredShip;
        if (!ship.IsDestroyed)
        {
            if (showOnShip)
            {
                BoardShip boardShip = controller.shipModels[ship].GetComponent<BoardShip>();
                boardShip.whiteFlag.SetActive(true);
                this.enterAction = null;
            }
            else
            {
                if (addedEnterToLog)
                {
                    return true;
                }
                addedEnterToLog = true;
                SingleDamage singleDamage = new SingleDamage();
                singleDamage.type = SingleDamage.DamageType.Entered;
                singleDamage.ship = ship;
                damagesForDefender.Add(singleDamage);
                controller.StateMachine.fightLog.AddShipEntered(ship);
            }
        }
        return true;
    }

    /// <summary>
    /// Logged as CanNotShoot; the true pass shows nothing and only clears the action. Skipped while
    /// the ship is destroyed or entered.
    /// </summary>
    private bool VisualizeSurrender(bool showOnShip)
    {
        if (surrenderAction == null)
        {
            return true;
        }
        BattleShip ship = surrenderAction.surrenderingShip;
        if (!ship.IsDestroyed && !ship.IsEntered)
        {
            if (!showOnShip)
            {
                if (addedSurrenderedToLog)
                {
                    return true;
                }
                addedSurrenderedToLog = true;
                SingleDamage singleDamage = new SingleDamage();
                singleDamage.type = SingleDamage.DamageType.CanNotShoot;
                singleDamage.ship = ship;
                damagesForDefender.Add(singleDamage);
                controller.StateMachine.fightLog.AddShipCanNotShoot(ship);
            }
            else
            {
                this.surrenderAction = null;
            }
        }
        return true;
    }

    /// <summary>
    /// Logged as CanNotMove; the true pass plays a sound on the model. Skipped while the ship is
    /// destroyed or entered.
    /// </summary>
    private bool VisualizeImmovable(bool showOnShip)
    {
        if (immovableAction == null)
        {
            return true;
        }
        BattleShip ship = immovableAction.ship;
        if (!ship.IsDestroyed && !ship.IsEntered)
        {
            if (!showOnShip)
            {
                if (addedImmovableToLog)
                {
                    return true;
                }
                addedImmovableToLog = true;
                SingleDamage singleDamage = new SingleDamage();
                singleDamage.type = SingleDamage.DamageType.CanNotMove;
                damagesForDefender.Add(singleDamage);
                singleDamage.ship = ship;

                controller.StateMachine.fightLog.AddShipImmovable(ship);
            }
            else
            {
                SoundManager.instance.PlaySound("battle_ship_immovable", controller.shipModels[immovableAction.ship].GetComponent<AudioSource>());
                this.immovableAction = null;

            }
        }
        return true;
    }

    /// <summary>
    /// An empty list starts no popup and no pause; clearing the list stops later calls from
    /// resending it or restarting the two-second pause.
    /// </summary>
    private bool VisualizeDamage()
    {
        if (damagesForDefender.Count > 0)
        {
            controller.ui.QueueDamageList(damagePos, damagesForDefender);
            waitTimeEnd = Time.unscaledTime + 2f;
            damagesForDefender.Clear();
        }
        return true;
    }


    /// <summary>
    /// Stop before Play restarts each impact system from the beginning, even if it is still playing
    /// from an earlier hit.
    /// </summary>
    private bool VisualizeAmmo()
    {
        if (ammo == null)
        {
            return true;
        }
        if (ammo.IsFlying)
        {
            return false;
        }
        else
        {
            // Impact emitters are indexed by the target ship's player, so each side has its own
            // effect.
            ParticleSystem[] particleSystems = ammo.TargetShip.GetComponent<BoardShip>().particleEmitterImpact[ammo.TargetShip.associatedBattleShip.player].GetComponentsInChildren<ParticleSystem>();
            SoundManager.instance.PlaySound("battle_impact", ammo.TargetShip.GetComponent<AudioSource>());
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                particleSystem.Stop();
                particleSystem.Play();
            }
            ShakeCameraAfterHit(ammo.TargetShip.associatedBattleShip);
            MonoBehaviour.Destroy(ammo.gameObject);
            ammo = null;
        }
        return true;
    }

    private bool VisualizeAttack()
    {
        if (attackAction != null)
        {
            damagePos = controller.shipModels[attackAction.defender].transform.position;
            controller.StateMachine.fightLog.AddAttackAction(attackAction);

            // A self-attack fires no projectile: impact effects and shake play at once, and a
            // ShipSunk entry with damage 0 is queued.
            if (attackAction.defender == attackAction.attacker)
            {
                ParticleSystem[] particleSystems = controller.shipModels[attackAction.defender].GetComponent<BoardShip>().particleEmitterImpact[attackAction.defender.player].GetComponentsInChildren<ParticleSystem>();
                SoundManager.instance.PlaySound("battle_impact", controller.shipModels[attackAction.defender].GetComponent<AudioSource>());
                foreach (ParticleSystem particleSystem in particleSystems)
                {
                    particleSystem.Stop();
                    particleSystem.Play();
                }
                ShakeCameraAfterHit(attackAction.defender);
                SingleDamage singleDamage = new SingleDamage();
                singleDamage.damage = 0;
                singleDamage.type = SingleDamage.DamageType.ShipSunk;
                singleDamage.ship = attackAction.defender;
                damagesForDefender.Add(singleDamage);
            }
            else
            {
                // Each damage shown is base times multiplier cast to int, dropping any fraction: 7
                // × 1.5 = 10.5 shows 10. A base of 0 or less adds no entry.
                if (attackAction.damageHull > 0)
                {
                    SingleDamage singleDamage = new SingleDamage();
                    singleDamage.damage = (int)(attackAction.damageHull * attackAction.damageMultiplier);
                    singleDamage.type = SingleDamage.DamageType.Hull;
                    singleDamage.ship = attackAction.defender;
                    damagesForDefender.Add(singleDamage);
                }

                if (attackAction.damageSails > 0)
                {
                    SingleDamage singleDamage = new SingleDamage();
                    singleDamage.damage = (int)(attackAction.damageSails * attackAction.damageMultiplier);
                    singleDamage.type = SingleDamage.DamageType.Sails;
                    singleDamage.ship = attackAction.defender;
                    damagesForDefender.Add(singleDamage);
                }

                if (attackAction.damageMoral > 0)
                {
                    SingleDamage singleDamage = new SingleDamage();
                    singleDamage.damage = (int)(attackAction.damageMoral * attackAction.damageMultiplier);
                    singleDamage.type = SingleDamage.DamageType.Moral;
                    singleDamage.ship = attackAction.defender;
                    damagesForDefender.Add(singleDamage);
                }

                // Only Cannonball and Chains ammo spawn a projectile, as a child of the attacker
                // model; any other ammo leaves it null.
                GameObject cannonBallGO = null;
                if(attackAction.attacker.Ammo == AmmoType.Cannonball)
                {
                    cannonBallGO = MonoBehaviour.Instantiate(controller.cannonBallPrefab, controller.shipModels[attackAction.attacker].transform);

                }
                else if (attackAction.attacker.Ammo == AmmoType.Chains)
                {
                    cannonBallGO = MonoBehaviour.Instantiate(controller.chainsPrefab, controller.shipModels[attackAction.attacker].transform);

                }


                // Muzzle effects and the cannon sound play for every ammo type.
                ParticleSystem[] particleSystems = controller.shipModels[attackAction.attacker].GetComponent<BoardShip>().particleEmitterAttack[attackAction.attacker.player].GetComponentsInChildren<ParticleSystem>();
                SoundManager.instance.PlaySound("battle_shoot_cannon", controller.shipModels[attackAction.attacker].GetComponent<AudioSource>());
                foreach (ParticleSystem particleSystem in particleSystems)
                {
                    particleSystem.Stop();
                    particleSystem.Play();
                }
                if (cannonBallGO != null)
                {
                    Vector3 startPos = controller.shipModels[attackAction.attacker].transform.position;
                    // Both ends sit 0.06 units above the model origins.
                    startPos.y += .06f;
                    Vector3 endPos = controller.shipModels[attackAction.defender].transform.position;
                    endPos.y += .06f;
                    // Storing the Ammo makes VisualizeAmmo wait for it and play the impact on
                    // landing; without a projectile the impact is shown here at once.
                    cannonBallGO.GetComponent<Ammo>().Shoot(startPos, endPos, controller.shipModels[attackAction.defender].GetComponent<BoardShip>());
                    ammo = cannonBallGO.GetComponent<Ammo>();
                }
                else
                {
                    ParticleSystem[] particleSystems2 = controller.shipModels[attackAction.defender].GetComponent<BoardShip>().particleEmitterImpact[attackAction.defender.player].GetComponentsInChildren<ParticleSystem>();
                    SoundManager.instance.PlaySound("battle_impact", controller.shipModels[attackAction.defender].GetComponent<AudioSource>());
                    foreach (ParticleSystem particleSystem in particleSystems2)
                    {
                        particleSystem.Stop();
                        particleSystem.Play();
                    }
                    ShakeCameraAfterHit(attackAction.defender);
                }


            }
            this.attackAction = null;
        }
        return true;
    }

    /// <summary>
    /// Picks strength and duration by whether the hit ship belongs to player 0 and whether its
    /// RealShip is a flagship; VisualizeShake then waits for this shake to finish.
    /// </summary>
    private void ShakeCameraAfterHit(BattleShip hitShip)
    {
        float strength, duration;
        if(hitShip.player == 0)
        {
            if (hitShip.RealShip.IsFlagShip())
            {
                strength = shakeStrengthForOwnFlagShipHit;
                duration = shakeDurationForOwnFlagShipHit;
            }
            else
            {
                strength = shakeStrengthForOwnShipHit;
                duration = shakeDurationForOwnShipHit;
            }
        }
        else
        {
            if (hitShip.RealShip.IsFlagShip())
            {
                strength = shakeStrengthForEnemyFlagShipHit;
                duration = shakeDurationForEnemyFlagShipHit;
            }
            else
            {
                strength = shakeStrengthForEnemyShipHit;
                duration = shakeDurationForEnemyShipHit;
            }
        }
        CameraManager.CurrentCamera.GetComponent<CameraShaker>().ShakeCamera(strength, duration);
    }

}
