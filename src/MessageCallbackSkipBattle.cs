/*
 * Message action that calls SkipBattle on the BattleManager singleton.
 */
using UnityEngine;

public class MessageCallbackSkipBattle : MessageCallback
{
    public override void Call()
    {
        BattleManager.instance.SkipBattle();
    }
}
