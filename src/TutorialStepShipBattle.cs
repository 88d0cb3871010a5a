/*
 * Stages a scripted pirate attack on the player's first convoy. When that convoy undocks,
 * StartAttack triggers the start mission and spawns an aggressive two-cog pirate convoy at
 * spawnPoint aimed at the player. Docking again sends the pirates to ambushPoint, and a later
 * undock retargets them. Battle events trigger the fight mission and choose the closing text, and
 * the FinalBattle event either sends surviving pirates home or finishes at once. A next-day
 * handler is registered in InitAfterLoad and removed in FinishAfterLoad.
 */
using System;

using UnityEngine;

public class TutorialStepShipBattle : TutorialStep
{
    /// <summary>
    /// Scene references: pirates appear at and return to spawnPoint, and head to ambushPoint while
    /// the player is docked.
    /// </summary>
    public GameObject spawnPoint;
    public GameObject ambushPoint;
    private Convoy _pirate;
    private Convoy _player;

    private int dayCounter;

    /// <summary>
    /// Prefab cloned for the pirate convoy, and the trader set as its owner.
    /// </summary>
    public GameObject convoyPrefab;
    public PlayerTrader owner;

    private Mission _missionStartShipBattle;
    private Mission _missionStartFightShipBattle;
    private Mission _missionEndShipBattle;
    private Boolean startAttack;
    private Boolean endAttack;

    private Boolean missionStartBattleFinish;
    private Boolean missionFightBattleFinish;
    private Boolean undock;
    private Boolean won;
    /// <summary>
    /// Makes the fight mission trigger on the first FightBattle event only.
    /// </summary>
    private Boolean confirmKnife;
    /// <summary>
    /// Set when pirates survive the final battle; OnEndBattle and OnArrival then send them back and
    /// remove them.
    /// </summary>
    private Boolean pirateGoHome;

    public int dayToWait = 1;

    public TutorialStepShipBattle()
        : base()
    {

    }

    public override void OnStepStarted()
    {
        base.OnStepStarted();

        InitAfterLoad();
    }

    public override void OnMissionEvent(MissionEvent missionEvent)
    {
        base.OnMissionEvent(missionEvent);

        if (GameController.instance == null || GameController.instance.playerFleet == null
            || GameController.instance.playerFleet.Count == 0)
        {
            return;
        }

        // Once FinalBattle sets endAttack, every later event is ignored.
        if (!endAttack)
        {
            if (missionEvent.type == MissionEvent.EventType.ShipDockOnTown)
            {
                MissionEventShipDockOnTown tmpEvent = (MissionEventShipDockOnTown)missionEvent;
                // The player convoy is always taken as the first fleet entry.
                this._player = GameController.instance.playerFleet[0];
                if (tmpEvent.convoy == this._player)
                {
                    // The first undock starts the attack; an undock while the pirates still exist
                    // only retargets them.
                    if (tmpEvent.undock)
                    {
                        this.undock = true;
                        if (startAttack && !endAttack && this._pirate != null)
                        {
                            this.RestartAttack();
                        }
                        else
                        {
                            this.StartAttack();
                        }
                    }
                    // Docking during the attack recreates the pirates if they are gone and points
                    // them at ambushPoint.
                    if (!tmpEvent.undock && startAttack)
                    {
                        if (_pirate == null)
                        {
                            CreatePirate();
                        }
                        //player is back on town, so fake pirates should go there
                        this._pirate.Destination = this.ambushPoint.transform.position;
                    }
                }
            }

            if (missionEvent.type == MissionEvent.EventType.FightBattle && !this.confirmKnife)
            {
                this.confirmKnife = true;
                this._missionStartFightShipBattle = new MissionShipBattle();
                MissionManager.instance.TriggerMission(this._missionStartFightShipBattle, true);
            }

            // Only chooses the closing text; the mission is triggered at FinalBattle. A result
            // other than won, lost or flee leaves _missionEndShipBattle unchanged.
            if (missionEvent.type == MissionEvent.EventType.EndBattle)
            {
                MissionEventEndBattle tmpEvent = (MissionEventEndBattle)missionEvent;
                if (tmpEvent.result == MissionEventEndBattle.TutorialBattleResult.won)
                {
                    this._missionEndShipBattle = new MissionEndShipBattle("id_tut_tutorial20_won");
                }
                if (tmpEvent.result == MissionEventEndBattle.TutorialBattleResult.lost)
                {
                    this._missionEndShipBattle = new MissionEndShipBattle("id_tut_tutorial20_lost");
                }
                if (tmpEvent.result == MissionEventEndBattle.TutorialBattleResult.flee)
                {
                    this._missionEndShipBattle = new MissionEndShipBattle("id_tut_tutorial20_fled");
                }
            }

            if (missionEvent.type == MissionEvent.EventType.FinalBattle)
            {
                // Sums the hull of every pirate ship. For hulls 30 and 0 the total is 30, so the
                // pirates turn passive and pirateGoHome is set; a total of 0 runs FinishAfterLoad
                // at once. The closing mission is triggered in both cases.
                int playerTotalHealth = 0;
                foreach (Ship shipPirate in this._pirate.shipList)
                {
                    playerTotalHealth += shipPirate.shipData.hull;
                }
                if (playerTotalHealth > 0)
                {
                    this.pirateGoHome = true;
                    MissionManager.instance.TriggerMission(this._missionEndShipBattle, true);
                    this._pirate.Aggressive = false;
                }
                else
                {
                    this.FinishAfterLoad();
                    MissionManager.instance.TriggerMission(this._missionEndShipBattle, true);
                }
                endAttack = true;
            }
        }
    }

    public override void OnMissionAccomplished(Mission mission)
    {
        base.OnMissionAccomplished(mission);
        if (mission == _missionStartShipBattle)
        {
        }

        if (mission == _missionStartFightShipBattle)
        {
            missionFightBattleFinish = true;
        }
        // The step ends only when the closing mission completes, so the closing mission must have
        // been triggered at FinalBattle.
        if (mission == _missionEndShipBattle)
        {
            ScenarioManager.instance.currentScenario.EndCurrentStep(true);
        }
    }

    public override void InitAfterLoad()
    {
        base.InitAfterLoad();

        GameController.instance.nextDayHandler += new GameController.NextDayDel(OnNextDay);
    }

    public override void FinishAfterLoad()
    {
        base.FinishAfterLoad();
        GameController.instance.nextDayHandler -= new GameController.NextDayDel(OnNextDay);
    }

    private void StartAttack()
    {
        this._missionStartShipBattle = new MissionStartShipBattle();
        MissionManager.instance.TriggerMission(this._missionStartShipBattle, true);

        CreatePirate();

        // BattleTarget and Aggressive make the pirates pursue the player; the callbacks attached
        // here are cleared again in OnArrival.
        _pirate.BattleTarget = this._player;
        _pirate.Aggressive = true;
        _pirate.SetHighlight(true);

        this._pirate.arriveHandler = new Convoy.ArriveDel(this.OnArrival);
        this._pirate.battleEndHandler = new Convoy.BattleDel(this.OnEndBattle);
        startAttack = true;
    }

    private void RestartAttack()
    {
        this._pirate.BattleTarget = _player;
    }

    private void CreatePirate()
    {
        // Spawns the convoy under sceneContent at spawnPoint with two cogs. Each cog's speed is
        // multiplied by 2.5 and its attack halved, so speed 4 becomes 10 and attack 6 becomes 3.
        // Each cog then gets two cargo stacks at base price, and RecalculateSpeed runs last so the
        // convoy uses the changed speeds.
        GameObject convoyGO = GameObject.Instantiate(this.convoyPrefab, this.spawnPoint.transform.position,
            Quaternion.identity, GameController.instance.sceneContent.transform);
        convoyGO.name = "TutorialPirates";
        this._pirate = convoyGO.GetComponent<Convoy>();
        this._pirate.owner = this.owner;
        this._pirate.Init();
        this._pirate.CreateShip(ShipType.cog);
        this._pirate.shipList[0].shipData.speed = this._pirate.shipList[0].shipData.speed * 2.5f;
        this._pirate.shipList[0].shipData.attack = this._pirate.shipList[0].shipData.attack / 2f;
        TradeInformation tradeInformationm = new TradeInformation((goodId)8u, 22, GameController.instance.mBaseGoods[(goodId)8u].mBasePrice,
            GameController.instance.currentDate, null);
        this._pirate.shipList[0].storage.Store(tradeInformationm);
        tradeInformationm = new TradeInformation((goodId)5u, 12, GameController.instance.mBaseGoods[(goodId)5u].mBasePrice,
            GameController.instance.currentDate, null);
        this._pirate.shipList[0].storage.Store(tradeInformationm);
        this._pirate.CreateShip(ShipType.cog);
        this._pirate.shipList[1].shipData.speed = this._pirate.shipList[1].shipData.speed * 2.5f;
        this._pirate.shipList[1].shipData.attack = this._pirate.shipList[1].shipData.attack / 2f;
        tradeInformationm = new TradeInformation((goodId)68u, 18, GameController.instance.mBaseGoods[(goodId)68u].mBasePrice,
            GameController.instance.currentDate, null);
        this._pirate.shipList[1].storage.Store(tradeInformationm);
        tradeInformationm = new TradeInformation((goodId)54u, 6, GameController.instance.mBaseGoods[(goodId)54u].mBasePrice,
            GameController.instance.currentDate, null);
        this._pirate.shipList[1].storage.Store(tradeInformationm);
        this._pirate.RecalculateSpeed();
    }

    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        // When reading, a loaded pirate convoy gets the same arrival and battle-end callbacks that
        // StartAttack attaches.
        if (!serializer.IsWriting() && this._pirate != null)
        {
            this._pirate.arriveHandler = new Convoy.ArriveDel(this.OnArrival);
            this._pirate.battleEndHandler = new Convoy.BattleDel(this.OnEndBattle);
        }
    }

    private void OnArrival(Convoy _convoy)
    {
        // Acts only once the pirates were sent home: it detaches both callbacks, destroys the
        // convoy after 1 second and removes the next-day handler through FinishAfterLoad.
        if (this.pirateGoHome)
        {
            this._pirate.arriveHandler = null;
            this._pirate.battleEndHandler = null;
            UnityEngine.Object.Destroy(this._pirate.gameObject, 1f);
            this.FinishAfterLoad();
        }
    }

    private void OnEndBattle(Convoy _convoy)
    {
        // After a battle the pirates survived, sends them back to spawnPoint, where OnArrival
        // removes them.
        if (this.pirateGoHome)
        {
            this._pirate.Destination = this.spawnPoint.transform.position;
        }
    }

    /// <summary>
    /// Constant overrides: the second message option stays blocked, battles run in tutorial mode,
    /// the minimum camera zoom is 0 and the border colour value comes from the green channel.
    /// </summary>
    public override bool BlockMessageOption2()
    {
        return true;
    }

    public override bool TutorialBattle()
    {
        return true;
    }

    public override float GetMinZoomLevelCamera(Vector3 pos)
    {
        return 0f;
    }

    public override float GetBorderMapColorValue(Color c)
    {
        return c.g;
    }
}
