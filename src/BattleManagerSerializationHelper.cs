/*
 * Holds battle-manager state as public fields: one manual battle, one pending player battle,
 * skipped and finished battle lists, and a queue of pending battles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

internal class BattleManagerSerializationHelper : SerializableNoMonoBehaviour
{
    public BattleStateMachine manualBattle;       
    public BattleInfo pendingPlayerBattle;  

    public List<BattleStateMachine> skippedBattles;
    public List<BattleStateMachine> finishedBattles;
    public Queue<BattleInfo> pendingBattles;   
}
