/*
 * StyledButtonGroup.cs
 * 
 * This script should be attached to any UIController if you'd like to create a group
 * of buttons that each lock when selected, visualizing button pressing. If you're going
 * to use this you MUST make sure that EVERY button is connected to this script.
 * 
 * These buttons should be set to lockable, this script does not handle 'unlocking'. If
 * you want a button that does not have lockable checked and is attached to this script
 * please be forewarned that you will have to handle 'unlocking' manually.
 */

using UnityEngine;
using UnityEngine.EventSystems;

public class StyledButtonGroup : MonoBehaviour
{
    public StyledButton[] buttons;

    /// <summary>
    /// Stays -1 until some button in the group is locked.
    /// </summary>
    private int lockedButton = -1;
    // Ease of access for clicking buttons
    private EventSystem foundSystem;

    private void Awake()
    {
        // Each button's lockableID is its array index, so ClickButton and VisualizeButtonLock take
        // indexes into this array. Null entries throw here.
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].lockableID = i;
            buttons[i].buttonGroup = this;
        }
        // Kept only to construct synthetic pointer events.
        foundSystem = FindObjectOfType<EventSystem>();
    }

    /// <summary>
    /// Unlocks every other button in the group and remembers the given button as the locked one.
    /// </summary>
    public void LockButton(int id)
    {
        // The given id is skipped, so the newly locked button keeps its Selected style.
        foreach (StyledButton buttonToLock in buttons)
        {
            if (buttonToLock.lockableID != id)
            {
                buttonToLock.Unlock();
            }
        }
        lockedButton = id;
        GetLockedButton();
    }

    /// <summary>
    /// Deactivates all styled buttons in group.
    /// </summary>
    public void DeactivateGroup()
    {
        foreach (StyledButton buttonToDeactivate in buttons)
        {
            buttonToDeactivate.SetActive(false);
        }
    }

    /// <summary>
    /// Activates all styled buttons in group.
    /// </summary>
    public void ActivateGroup()
    {
        foreach (StyledButton buttonToActivate in buttons)
        {
            buttonToActivate.SetActive(true);
        }
    }

    /// <summary>
    /// This is useful for triggering functions associated with a button without the player clicking on it
    /// </summary>
    public void ClickButton(int id)
    {
        PointerEventData eventData = new PointerEventData(foundSystem);
        eventData.button = PointerEventData.InputButton.Left;
        buttons[id].OnPointerClick(eventData);
    }

    /// <summary>
    /// This function just has the button visualize its style, including lock style. Useful for just
    /// changing the visualization of a button without having a function attached.
    /// </summary>
    public void VisualizeButtonLock(int id)
    {
        // Only the visuals change; isLocked, lockedButton and the other buttons are not updated.
        PointerEventData eventData = new PointerEventData(foundSystem);
        eventData.button = PointerEventData.InputButton.Left;
        buttons[id].StateTransition(StyledButton.Style.Selected);
    }

    public int GetLockedButton()
    {
        return lockedButton;
    }
}
