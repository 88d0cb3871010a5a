/*
 * Base for dialog windows: each subclass must supply its own OK and Cancel click handling.
 */
using UnityEngine;

public abstract class DialogController : WindowController
{
    public abstract void OnOkClick();

    public abstract void OnCancelClick();
}
