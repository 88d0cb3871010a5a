/*
 * Message action that calls ManualBattle on the BattleManager singleton.
 */
using UnityEngine;

public class MessageCallbackManualBattle:MessageCallback
{
    public override void Call()
    {
        BattleManager.instance.ManualBattle();
    }
}
