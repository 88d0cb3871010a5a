/*
 * Keeps a status-screen button in step with HintManager's triggered hints, and opens or closes the
 * HintWindow. Start registers this button and the window with the HintManager singleton, draws the
 * unread badge, then hides the window. Clicks go through ShowHintWindow, which owns the
 * hintWindowOpen flag that OnHintsChanged reads. The badge stays hidden while the window is open
 * and is redrawn when it closes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button to keep track of triggered hints on the status screen. Opens into the HintWindow.
/// </summary>
public class HintButton : MonoBehaviour
{
    #region SerializableFields
    [SerializeField]
    private Text numUnreadHints;
    [SerializeField]
    private Image bgNumUnread;
    [SerializeField]
    private Image bgButton;
    [SerializeField]
    private Text textButton;
    [SerializeField]
    private HintWindow hintWindow;
    #endregion

    #region PrivateFields
    /// <summary>
    /// Written only by ShowHintWindow. It starts false to match the Show(false) call in Start.
    /// </summary>
    private bool hintWindowOpen = false;
    #endregion

    #region UnityFunctions
    void Start ()
    {
        HintManager.instance.hintButton = this;
        HintManager.instance.hintWindow = hintWindow;
        OnHintsChanged();
        hintWindow.Show(false);
	}
    #endregion

    #region PublicFunctions
    public void OnPointerClick()
    {
        // A closed window opens only when at least one hint has been triggered; an open window
        // always closes.
        if (!hintWindowOpen)
        {
            if (HintManager.instance.TriggeredHints.Count > 0)
            {
                ToggleHintWindow();
            }
        }
        else
        {
            ToggleHintWindow();
        }
    }

    public void OnHintsChanged()
    {
        int triggeredHints = HintManager.instance.GetNumUnreadHints();

        if(triggeredHints == 0)
        {
            bgNumUnread.gameObject.SetActive(false);
            numUnreadHints.gameObject.SetActive(false);
        }
        else
        {
            // With 3 unread and the window closed, the badge shows 3. While the window is open the
            // badge stays hidden, but its text is still refreshed.
            bgNumUnread.gameObject.SetActive(!hintWindowOpen);
            numUnreadHints.gameObject.SetActive(!hintWindowOpen);
            numUnreadHints.text = triggeredHints.ToString();
        }

        //Update the text on the buttons if necessary
        if (hintWindowOpen)
        {
            hintWindow.UpdateNumTriggeredHintsText();
        }

        // Driven by the total triggered count, not the unread count, so the button stays usable
        // after all hints are read.
        GetComponent<StyledButton>().SetActive(HintManager.instance.TriggeredHints.Count > 0);

    }

    //Show or hide the HintWindow
    private void ToggleHintWindow()
    {
        ShowHintWindow(!hintWindowOpen, HintWindow.HintWindowPosition.middle);
    }

    public void ShowHintWindow(bool show, HintWindow.HintWindowPosition pos)
    {
        // Set first so that hintWindow.Show and OnHintsChanged below read the new state. The
        // scenario is notified on both opening and closing.
        hintWindowOpen = show;

        //Notify the scenario manager. This will either show or hide the tutorial background.
        ScenarioManager.instance.currentScenario.OnHintWindowTriggered();
        
        hintWindow.Show(hintWindowOpen, pos);
        if (hintWindowOpen)
        {
            bgNumUnread.gameObject.SetActive(false);
            numUnreadHints.gameObject.SetActive(false);
        }
        else
        {
            OnHintsChanged();
        }
    }

    /// <summary>
    /// Closes without moving the window, since noChange matches no case in the parent switch in
    /// HintWindow.Show.
    /// </summary>
    public void CloseHintWindow()
    {
        ShowHintWindow(false, HintWindow.HintWindowPosition.noChange);
    }

    #endregion

}
