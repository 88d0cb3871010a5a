/*
 * Base for serializable actions that a message option or a focus button runs through Call.
 */
using UnityEngine;

public abstract class MessageCallback : SerializableNoMonoBehaviour
{
    public abstract void Call();
}
