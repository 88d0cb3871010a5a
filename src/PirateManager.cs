/*
 * Runs recurring pirate raids paced by a month counter. Init, or loading through
 * FinalizeSerializationFromSerializer, subscribes OnNextMonth so that monthCounter advances.
 * Update starts an assault once the counter passes nextSpawn and no pirate convoys remain: it
 * spawns a loaded convoy at a random Europe spawn point and sends it toward an ambush point. While
 * piratesActive is set, aggressive pirate convoys without a target pick nearby undocked non-pirate
 * convoys, and arrival and battle-end events send them on to new ambush points or home. Once the
 * counter passes nextDespawn, EndPirateAssault recalls idle convoys and rolls the next delay.
 */
using System.Collections.Generic;
using UnityEngine;

public class PirateManager : SerializableMonoBehaviour
{
    public GameObject convoyPrefab;
    public Transform[] spawnpointsEurope;
    public Transform[] ambushpointsEuropa;
    private int currentHomeIndex;
    /// <summary>
    /// Integer Random.Range excludes its maximum, so each ship draws 5 to 7 kinds of goods and each
    /// stack holds 10 to 34 units.
    /// </summary>
    private static int minGoodsOnBord = 5;
    private static int maxGoodsOnBord = 8;
    private static int minGoodsOnStack = 10;
    private static int maxGoodsOnStack = 35;
    /// <summary>
    /// Gates the spawn scheduling in Init and all of Update; only DisablePirates and EnablePirates
    /// change it.
    /// </summary>
    private bool priatesEnabled = true;
    public bool cogAvailable = true;
    public bool karavelAvailable = true;

    public bool galeonAvailable = true;

    public bool frigateAvailable = true;
    /// <summary>
    /// Radius, in world units on the x/z plane, of the random offset that MoveToNextAmbush adds
    /// around an ambush point.
    /// </summary>
    private int ambushAreaMultiplier = 20;
    private bool piratesActive = false;
    /// <summary>
    /// World distance below which an aggressive pirate convoy locks onto an undocked non-pirate
    /// convoy.
    /// </summary>
    private float aggroRange = 35.0f;
    /// <summary>
    /// Months from assault start to nextDespawn. Because the check in Update is strict, the assault
    /// ends one month after that: starting at month 4 gives nextDespawn 5 and the end at month 6.
    /// </summary>
    private int duration = 1;
    /// <summary>
    /// With the exclusive maximum, nextSpawn is 2 to 4. Update needs monthCounter to exceed it, so
    /// a roll of 3 starts the assault at month 4.
    /// </summary>
    private int minSpawnDelay = 2;
    private int maxSpawnDelay = 5;
    public bool linerAvailable = false;
    public bool fluteAvailable = false;
    public PlayerTrader owner;

    public string[] shipGoods;
    /// <summary>
    /// Both counters are compared only against monthCounter, which EndPirateAssault resets to 0
    /// each cycle.
    /// </summary>
    private int nextDespawn;
    private int nextSpawn;
    private int monthCounter;
    /// <summary>
    /// Update does nothing until Init sets this.
    /// </summary>
    private bool initialized;

    public void Init()
    {
        if (priatesEnabled)
            nextSpawn = Random.Range(minSpawnDelay, maxSpawnDelay);

        GameController.instance.nextMonthHandler += OnNextMonth;

        initialized = true;
    }

    /// <summary>
    /// When reading, reattaches the arrival and battle-end handlers to each pirate convoy already
    /// in the list and subscribes to month ticks, as SpawnNewConvoy and Init do for new objects.
    /// </summary>
    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);

        if (!serializer.IsWriting())
        {
            foreach (var c in GameController.instance.pirateConvoys)
            {
                c.arriveHandler += OnArrival;
                c.battleEndHandler += OnEndBattle;
            }
            GameController.instance.nextMonthHandler += OnNextMonth;
        }
    }

    private void Update()
    {
        if (!initialized)
            return;

        if (!priatesEnabled)
            return;

        // The empty-list check stops a new assault from starting while convoys from the previous
        // one are still fighting or heading home.
        if (monthCounter > nextSpawn && !piratesActive && GameController.instance.pirateConvoys.Count == 0)
        {
            StartPirateAssault();
        }

        if (piratesActive)
        {
            if (GameController.instance.pirateConvoys.Count > 0)
            {
                foreach (var convoy in GameController.instance.pirateConvoys)
                {
                    // Only aggressive convoys without a target search. OnEndBattle clears
                    // Aggressive, so a convoy that just fought sails on before it hunts again.
                    if (convoy.BattleTarget == null && convoy.Aggressive)
                    {
                        foreach (var enemyConvoy in GameController.instance.nonPirateConvoys)
                        {
                            if (enemyConvoy.docked == false)
                            {
                                float distance = Vector3.Distance(enemyConvoy.transform.position, convoy.transform.position);

                                if (distance < aggroRange)
                                {
                                    // Scans every pirate convoy so that one victim is never
                                    // targeted by two pirates. The enemy loop keeps running after
                                    // a match, so the last qualifying convoy in nonPirateConvoys
                                    // ends up as the target.
                                    bool currentlyAttacked = false;

                                    foreach (var c in GameController.instance.pirateConvoys)
                                    {
                                        if (c.BattleTarget == enemyConvoy)
                                        {
                                            currentlyAttacked = true;
                                            break;
                                        }
                                    }

                                    if (!currentlyAttacked)
                                    {
                                        convoy.BattleTarget = enemyConvoy;
                                    }
                                }
                            }
                        }
                    }

                    // A target that has docked ends the battle; the Unity object test also treats
                    // a destroyed target as absent.
                    if (convoy.BattleTarget && convoy.BattleTarget.docked == true)
                    {
                        convoy.EndBattle();
                    }
                }
            }

            if (monthCounter > nextDespawn && piratesActive)
            {
                piratesActive = false;

                EndPirateAssault();
            }
        }
    }

    public void EvaluateCurrentSituation()
    {

    }

    private void StartPirateAssault()
    {       
        // Needs at least one spawn point. The chosen index is kept as currentHomeIndex so that
        // MoveToHome and OnEndBattle send convoys back to this same point.
        int spawnpointIndex = Random.Range(0, spawnpointsEurope.Length);

        SpawnNewConvoy(spawnpointsEurope[spawnpointIndex].position);

        currentHomeIndex = spawnpointIndex;

        // Every convoy in the pirate list is sent toward an ambush point.
        for (int i = 0; i < GameController.instance.pirateConvoys.Count; ++i)
        {
            MoveToNextAmbush(GameController.instance.pirateConvoys[i]);
        }

        SendPirateStartMessage();

        nextDespawn = monthCounter + duration;
        piratesActive = true;
    }

    /// <summary>
    /// Assigns the owner before Init and calls RandomizeConvoy before the loops below set cannons
    /// and cargo for each entry in shipList.
    /// </summary>
    private Convoy SpawnNewConvoy(Vector3 pos)
    {
        GameObject c = Instantiate(convoyPrefab, pos, Quaternion.identity, GameController.instance.sceneContent.transform);
        Convoy convoy = c.GetComponent<Convoy>();

        convoy.owner = owner;

        convoy.Init();

        convoy.RandomizeConvoy();

        convoy.Aggressive = true;

        convoy.arriveHandler += OnArrival;
        convoy.battleEndHandler += OnEndBattle;

        // The pool is declared outside the ship loop and refilled with all shipGoods for each
        // ship, so undrawn names carry over. With 10 shipGoods, the first ship removes at most 7
        // names and the second starts with at least 13, so a name can repeat.
        List<string> goodNamesList = new List<string>();

        for (int i = 0; i < convoy.shipList.Count; ++i)
        {
            int randomGoodAmount = Random.Range(minGoodsOnBord, maxGoodsOnBord);
            // Clamping keeps the number of picks at or below the number of shipGoods entries.
            randomGoodAmount = Mathf.Clamp(randomGoodAmount, 0, shipGoods.Length);

            // Integer Random.Range keeps the current cannons as the minimum and stays below
            // maxCannons; when the two are equal, the count is unchanged.
            convoy.shipList[i].shipData.cannons = Random.Range(convoy.shipList[i].shipData.cannons, convoy.shipList[i].shipData.maxCannons);

            for (int j = 0; j < shipGoods.Length; ++j)
            {
                goodNamesList.Add(shipGoods[j]);
            }

            for (int j = 0; j < randomGoodAmount; ++j)
            {
                int randomIndex = Random.Range(0, goodNamesList.Count);

                int amount = Random.Range(minGoodsOnStack, maxGoodsOnStack);

                foreach (var good in GameController.instance.mBaseGoods)
                {
                    // A matched name is removed and counts as a pick even when the good is skipped
                    // as American before discovery, so such ships carry fewer stacks. A name with
                    // no match in mBaseGoods is not removed and can be drawn again.
                    if (good.Value.mGoodNameID == goodNamesList[randomIndex])
                    {
                        goodNamesList.RemoveAt(randomIndex);

                        if (GameController.instance.americaDiscovered || !GameController.instance.IsAmericanGood(good.Key))
                        {
                            var goodID = good.Key;
                            // Each stack is priced at the good's base price and stamped with the
                            // current date.
                            TradeInformation tradeGood = new TradeInformation(goodID, amount, GameController.instance.mBaseGoods[goodID].mBasePrice, GameController.instance.currentDate, null);
                            convoy.shipList[i].storage.Store(tradeGood);
                        }

                        break;
                    }
                }

            }
        }

        return convoy;
    }

    /// <summary>
    /// Convoys in battle are left alone. After their battle, OnEndBattle sends them to an ambush
    /// point, and on arrival OnArrival destroys them because piratesActive is false by then.
    /// </summary>
    private void EndPirateAssault()
    {
        if(GameController.instance.pirateConvoys.Count > 0)
        {
            foreach(var c in GameController.instance.pirateConvoys)
            {
                if (c.inBattle == false)
                {
                    c.BattleTarget = null;
                    MoveToHome(c);
                    piratesActive = false;
                }
            }
        }

        SendPirateStopMessage();

        // Restarts the count for the next assault, which still also waits for the pirate list to
        // empty.
        monthCounter = 0;
        nextSpawn = Random.Range(minSpawnDelay, maxSpawnDelay);
    }

    public void OnDocking(Convoy _convoy, Town _town)
    {
        if (_convoy == null)
            return;
    }

    /// <summary>
    /// OnEndBattle clears Aggressive, so an arriving convoy is made aggressive again before its
    /// next ambush while the assault runs. After the assault, arrival at any destination removes
    /// and destroys the convoy.
    /// </summary>
    public void OnArrival(Convoy _convoy)
    {
        if (piratesActive)
        {
            if (!_convoy.Aggressive)
                _convoy.Aggressive = true;

            MoveToNextAmbush(_convoy);
        }
        else
        {
            if (GameController.instance.pirateConvoys.Contains(_convoy))
            {
                GameController.instance.pirateConvoys.Remove(_convoy);
            }

            Destroy(_convoy.gameObject);
        }
    }

    /// <summary>
    /// OnEndBattle subscribes this to pirate convoys after the first, alongside OnArrival; both
    /// handlers remove the convoy from the list and destroy it.
    /// </summary>
    public void OnArrivalHome(Convoy _convoy)
    {
        if (GameController.instance.pirateConvoys.Contains(_convoy))
        {
            GameController.instance.pirateConvoys.Remove(_convoy);
        }

        Destroy(_convoy.gameObject);
    }

    public void OnEnemyDetected()
    {

    }

    public void OnStartBattle()
    {

    }

    /// <summary>
    /// The convoy that fought goes to a new ambush point, but list entries from index 1 onward are
    /// sent home no matter which convoy fought. With three pirate convoys, any battle end sends
    /// entries 1 and 2 home and keeps entry 0 raiding.
    /// </summary>
    public void OnEndBattle(Convoy convoy)
    {
        convoy.Aggressive = false;
        MoveToNextAmbush(convoy);

        if (GameController.instance.pirateConvoys.Count > 1)
        {
            for (int i = 1; i < GameController.instance.pirateConvoys.Count; ++i)
            {
                GameController.instance.pirateConvoys[i].arriveHandler += OnArrivalHome;
                GameController.instance.pirateConvoys[i].Destination = spawnpointsEurope[currentHomeIndex].position;
            }
        }
    }

    private void MoveToNextAmbush(Convoy _convoy)
    {
        // Picks a point within ambushAreaMultiplier of a random ambush point on the x/z plane and
        // keeps its height: an ambush point at (100, 0, 50) with a unit-circle sample of (0.5,
        // -0.25) gives (110, 0, 45).
        Vector2 randomInUnitCircle = Random.insideUnitCircle * ambushAreaMultiplier;
        int ambushIndex = Random.Range(0, ambushpointsEuropa.Length);
        _convoy.Destination = new Vector3(ambushpointsEuropa[ambushIndex].position.x + randomInUnitCircle.x, ambushpointsEuropa[ambushIndex].position.y, ambushpointsEuropa[ambushIndex].position.z + randomInUnitCircle.y);
        // Each trip also adds 100 supplies.
        _convoy.AddSupplies(100);
    }

    private void MoveToHome(Convoy _convoy)
    {
        _convoy.Destination = spawnpointsEurope[currentHomeIndex].position;
    }

    private void SendPirateStartMessage()
    {
        MessageData msg = new MessageData();
        msg.titleKey = "id_faction_pirates";
        msg.locationName = string.Empty;
        msg.descriptionKey = "id_message_event_pirates_appear";
        msg.messageType = MessageDataType.pirates;

        MessageSystem.instance.AddMessage(msg);
    }

    private void SendPirateStopMessage()
    {
        MessageData msg = new MessageData();
        msg.titleKey = "id_faction_pirates";
        msg.locationName = string.Empty;
        msg.descriptionKey = "id_message_event_pirates_gone";
        msg.messageType = MessageDataType.pirates;

        MessageSystem.instance.AddMessage(msg);
    }

    public void DisablePirates()
    {
        priatesEnabled = false;
        piratesActive = false;
        nextSpawn = 0;
        nextDespawn = 0;

        // Destroy all existing pirate convoys
        while (GameController.instance.pirateConvoys.Count > 0)
        {
            // Each pass destroys and removes index 0 until the list is empty; Unity defers the
            // actual destruction to the end of the frame. The month subscription stays in place
            // and monthCounter keeps counting.
            Destroy(GameController.instance.pirateConvoys[0].gameObject);
            GameController.instance.pirateConvoys.RemoveAt(0);
        }
    }

    public void EnablePirates()
    {
        priatesEnabled = true;
        // Starts an assault at once and skips the nextSpawn delay and the empty-list check that
        // Update applies.
        StartPirateAssault();
    }

    protected virtual void OnNextMonth()
    {
        // Only the counter moves here; Update polls it every frame.
        monthCounter++;
    }
}
