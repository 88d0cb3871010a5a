/*
 * Message action that calls GameOver on the GameController singleton.
 */
using UnityEngine;

public class MessageCallbackGameOver : MessageCallback
{
    public override void Call()
    {
        GameController.instance.GameOver();
    }
}
