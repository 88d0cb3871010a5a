/*
 * Message action that calls FocusForMarriage on the stored Individual. The empty constructor
 * leaves that person null.
 */
using UnityEngine;

public class MessageCallbackFocusForMarriage : MessageCallback
{
    private Individual person;

    public MessageCallbackFocusForMarriage() { }
    public MessageCallbackFocusForMarriage(Individual person)
    {
        this.person = person;
    }

    public override void Call()
    {
        person.FocusForMarriage();
    }
}
