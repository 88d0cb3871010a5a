/*
 * The single detail panel that pages through the messages of one MessageBox. It shows the
 * headline, location, description and whichever option buttons the current message has. SetData
 * opens it on the newest message. ChangeIndex moves between messages and redraws the view through
 * SetCurrentData, which also marks each shown message as read. For decision boxes it pauses the
 * game, moves the panel in front of the blocking overlay and hides paging, and each option handler
 * undoes that before it runs its callback and deletes the message. When the last message goes, the
 * panel hides itself and tells MessageSystem.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageDetailBox : MonoBehaviour
{
    public LocalizedText headline;
    public Text objectName;
    public LocalizedText description;
    public GameObject focus;
    [HideInInspector]
    public MessageBox currentBox;

    private int currentIndex;
    public MessageData currentData = null;
    public Text countText;
    public StyledButton deleteButton;
    public StyledButton indexButtonLeft;
    public StyledButton indexButtonRight;
    public GameObject button1;
    public GameObject button2;
    public GameObject button3;

    public void SetData(MessageBox box)
    {
        gameObject.SetActive(true);
        currentBox = box;
        // Starts at the last index, which is the most recently added message. ChangeIndex(0) then
        // sets the arrow buttons for that index and draws it.
        currentIndex = box.currentData.Count - 1;
        ChangeIndex(0);

        SetCurrentData();
    }

    private void SetCurrentData()
    {
        //start data
        currentData = currentBox.currentData[currentIndex];
        headline.SetNewKey(currentData.titleKey, currentData.replacedValues);
        objectName.text = ", " + currentData.locationName;
        description.SetNewKey(currentData.descriptionKey, currentData.replacedValues);

        // The focus button depends only on location, even for messages that use focusCallback
        // instead.
        focus.SetActive(currentData.location != null);

        // One-based position: index 1 of 3 messages reads 2/3.
        countText.text = (currentIndex + 1) + "/" + currentBox.currentData.Count;
        // Showing a message counts as reading it, and the box badge is updated at once.
        currentData.read = true;
        currentBox.RefreshCounter();

        //end data    

        //options
        bool needDeleteButton = true;
        if (currentData.option1 == null)
        {
            button1.gameObject.SetActive(false);
        }
        else
        {
            button1.gameObject.SetActive(true);
            needDeleteButton = false;
        }
        if (currentData.option2 == null)
        {
            button2.gameObject.SetActive(false);
        }
        else
        {
            // The scenario can hide the second option while it still counts as present for the
            // delete-button check.
            if (ScenarioManager.instance.currentScenario.BlockMessageOption2())
            {
                button2.gameObject.SetActive(false);
            }
            else
            {
                button2.gameObject.SetActive(true);
            }
            needDeleteButton = false;
        }
        if (currentData.option3 == null)
        {
            button3.gameObject.SetActive(false);
        }
        else
        {
            button3.gameObject.SetActive(true);
            needDeleteButton = false;
        }
        deleteButton.gameObject.SetActive(needDeleteButton);
        indexButtonLeft.gameObject.SetActive(true);
        indexButtonRight.gameObject.SetActive(true);
        countText.gameObject.SetActive(true);

        //check decision
        if (currentBox.Decision)
        {
            // pausedGame stops the speed from being pushed twice when the same decision is drawn
            // again.
            if (!currentData.pausedGame)
            {
                currentData.pausedGame = true;
                StatusBar.instance.PauseAndPushSpeed();
                // open as blocking window
                ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).SetBeforeBlockingOverlay(gameObject);
            }
            // A decision has to be answered, so paging and the count are hidden.
            indexButtonLeft.gameObject.SetActive(false);
            indexButtonRight.gameObject.SetActive(false);
            countText.gameObject.SetActive(false);
        }
    }

    public void Option1()
    {
        // Before the callback runs, the pause pushed in SetCurrentData is popped and the panel
        // leaves the blocking overlay.
        if (currentBox.Decision)
        {
            currentBox.currentData[currentIndex].pausedGame = false;
            StatusBar.instance.PopSpeed();
            // close as blocking window
            ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).RemoveFromBlockingOverlay(gameObject);
        }
        // The message is deleted after the callback runs, and that either shows another message or
        // closes the panel.
        currentData.option1.Call();
        DeleteCurrentMessage();
    }
    /// <summary>
    /// Same steps as Option1, but runs option2.
    /// </summary>
    public void Option2()
    {
        if (currentBox.Decision)
        {
            currentBox.currentData[currentIndex].pausedGame = false;
            StatusBar.instance.PopSpeed();
            // close as blocking window
            ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).RemoveFromBlockingOverlay(gameObject);
        }
        currentData.option2.Call();
        DeleteCurrentMessage();
    }
    /// <summary>
    /// Same steps as Option1, but runs option3.
    /// </summary>
    public void Option3()
    {
        if (currentBox.Decision)
        {
            currentBox.currentData[currentIndex].pausedGame = false;
            StatusBar.instance.PopSpeed();
            // close as blocking window
            ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).RemoveFromBlockingOverlay(gameObject);
        }
        currentData.option3.Call();
        DeleteCurrentMessage();
    }

    /// <summary>
    /// change is an offset, not an index: -1 or +1 from the arrows, or 0 to redraw the current
    /// message. There is no bounds check, so callers must keep currentIndex inside the list.
    /// </summary>
    public void ChangeIndex(int change)
    {
        //sound
        SoundManager.instance.PlaySound("UI_click_button");

        //if paused reset
        if (currentBox.currentData[currentIndex].pausedGame)
        {
            StatusBar.instance.PopSpeed();
            currentBox.currentData[currentIndex].pausedGame = false;
        }

        //index
        currentIndex += change;

        //button states
        if (currentBox.currentData.Count == currentIndex + 1)
        {
            indexButtonRight.SetActive(false);
        }
        else
        {
            indexButtonRight.SetActive(true);
        }

        if (currentIndex == 0)
        {
            indexButtonLeft.SetActive(false);
        }
        else
        {
            indexButtonLeft.SetActive(true);
        }

        SetCurrentData();
    }

    public void DeleteCurrentMessage()
    {
        // If this was the box's last message, RemoveData has the system discard the box, so the
        // list read below is empty and the panel hides.
        currentBox.RemoveData(currentData);
        //need to delete?
        //if not jump
        if (currentBox.currentData.Count > 0)
        {
            // Deleting the last entry moves the view back one: deleting index 2 of 3 leaves 2
            // messages and shows index 1.
            if (currentIndex >= currentBox.currentData.Count)
            {
                currentIndex = currentBox.currentData.Count - 1;
            }
            ChangeIndex(0);
        }
        else
        {
            // nothing left close detail box
            HideDetailMessageBox();
        }
    }

    /// <summary>
    /// MessageSystem treats a null currentBox as a closed panel, so later expiry passes run at
    /// once. Any deferred pass runs in OnDetailBoxClosed.
    /// </summary>
    public void HideDetailMessageBox()
    {
        currentBox = null;
        gameObject.SetActive(false);
        MessageSystem.instance.OnDetailBoxClosed();
    }

    public void TryToCloseDetailBox()
    {
        // Decision panels ignore this close request and close only through an option.
        if (currentBox != null && !currentBox.Decision)
        {
            HideDetailMessageBox();
        }
    }

    public void FocusOnLocation()
    {
        SoundManager.instance.PlaySound("UI_click_button");
        // A focus callback takes precedence over the location. Without one, location must be set.
        if (currentData.useFocusCallback)
        {
            currentData.focusCallback.Call();
        }
        else
        {
            CameraController.instance.FollowObject(currentData.location.GetLocationTransform());
        }
    }
}
