/*
 * Keeps the mission button's badge, colour, outline and click sound in step with MissionManager's
 * triggered and read missions, and opens or closes the MissionWindow. Start registers the button
 * with MissionManager, optionally hides the window, and draws the badge. OnMissionAdded and
 * MarkMissionAsRead redraw the badge through UpdateNumUnreadMissions. Opening and closing read the
 * window's own open flag, so the window itself holds that state rather than this button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Button that opens the mission panel and tracks the number of unread triggered missions.
/// </summary>
public class MissionButton : MonoBehaviour
{
    #region Serializable Fields
    /// <summary>
    /// When set, closing the window with no unread missions left asks the UI to disable this
    /// button.
    /// </summary>
    public bool removeWhenAllIsRead;

    [SerializeField]
    private Text numUnreadMissions;
    [SerializeField]
    private Image bgNumUnread;
    [SerializeField]
    private RawImage bgButton;
    [SerializeField]
    private MissionWindow missionWindow;

    [SerializeField]
    private GameObject highlight;

    public Outline o;

    #endregion

    #region private fields

    /// <summary>
    /// Chosen by UpdateNumUnreadMissions and played on every click. A click with nothing unread
    /// plays the inactive sound even though the window may still open.
    /// </summary>
    private string activeSound;
    
    public bool closeWindowOnStart = true;

    private string soundEnabled = "UI_click_button";
    private string soundDisabled = "UI_click_inactive_button";
    #endregion

    #region callBacks
    public void OnPointerEnter()
    {
    }

    public void OnPointerExit()
    {
    }

    public void OnPointerClick()
    {
        
        SoundManager.instance.PlaySound(activeSound);
        OpenMissionWindow(false);
    }

    #endregion

    #region publicFunctions
    public void OpenMissionWindow(bool stayopen)
    {
        // With stayopen the window is shown without toggling, so this path never closes it.
        // Otherwise a closed window opens only if a mission has been triggered, and an open window
        // closes.
        if(stayopen)
        {
            missionWindow.Show(true);
            ScenarioManager.instance.currentScenario.OnMissionWindowTriggered();
        }
        else if (!missionWindow.open)
        {
            if (MissionManager.instance.triggeredMissions.Count > 0)
            {
                //Notify the scenario manager. This will either show or hide the tutorial background.
                ScenarioManager.instance.currentScenario.OnMissionWindowTriggered();
                ToggleMissionWindow();

            }
        }
        else
        {
            ToggleMissionWindow();
            
        }
    }

    public void CloseMissionWindow()
    {
        missionWindow.Show(false);

        // Same check as in ToggleMissionWindow, for closes that do not go through the toggle.
        if(removeWhenAllIsRead)
        {
            int unreadMissions = MissionManager.instance.triggeredMissions.Count - MissionManager.instance.readMissions.Count;

            if (unreadMissions == 0)
            {
                GameController.instance.ui.EnableMissionButton(false); ;
            }
        }
    }

    public void RefreshMissionWindow()
    {
        missionWindow.Refresh();
    }

    public void OnMissionAdded()
    {        
        GetComponent<StyledButton>().enabled = true;
        bgButton.gameObject.SetActive(true);
        UpdateNumUnreadMissions();
        
    }

    public void MarkMissionAsRead(Mission mission)
    {
        MissionManager.instance.MarkMissionAsRead(mission);
        UpdateNumUnreadMissions();
    }

    public void OnMissionUpdated(Mission mission)
    {
        if (missionWindow.open)
        {
            missionWindow.RefreshCurrentlyDisplayedMission();
        }
    }
    #endregion

    #region privateFunctions
    //Updates the numbers in the mission panel and triggers a visual update for the unread tasks and missions if necessary
    private void UpdateNumUnreadMissions()
    {
        // The unread count is triggered minus read; for example, 5 triggered and 2 read gives a
        // badge of 3. At zero the button turns grey, the badge and outline are hidden, and the
        // inactive sound is selected.
        int unreadMissions = MissionManager.instance.triggeredMissions.Count - MissionManager.instance.readMissions.Count;

        if(unreadMissions == 0)
        {
            activeSound = soundDisabled;

            bgButton.GetComponent<RawImage>().color = Color.gray;
            bgNumUnread.gameObject.SetActive(false);
            numUnreadMissions.gameObject.SetActive(false);
            bgButton.GetComponent<Outline>().enabled = false;
        }
        else
        {
            activeSound = soundEnabled;
            bgButton.GetComponent<RawImage>().color = Color.white;
            bgNumUnread.gameObject.SetActive(true);
            numUnreadMissions.gameObject.SetActive(true);
            numUnreadMissions.text = unreadMissions.ToString();

            // The attention outline is turned on only while the window is closed;
            // ToggleMissionWindow turns it off when opening.
            if(missionWindow != null && !missionWindow.open)
            {
                bgButton.GetComponent<Outline>().enabled = true;
            }
        }
        // Usability follows whether any mission has been triggered, not whether any is unread.
        bool shouldShowMissions = MissionManager.instance.triggeredMissions.Count > 0;

        GetComponent<StyledButton>().SetActive(shouldShowMissions);

        //Update the text on the buttons if necessary
        if (missionWindow != null && missionWindow.open)
        {
            missionWindow.UpdateNumTriggeredMissionsTexts();
        }


    }

    //Show or hide the MissionWindow
    private void ToggleMissionWindow()
    {
        // Reads the window's own open flag, so the toggle stays correct even after the window was
        // opened by Show(true) in OpenMissionWindow.
        bool showWindow = !missionWindow.open;
        missionWindow.Show(showWindow);

        if (showWindow)
        {
            bgButton.GetComponent<Outline>().enabled = false;
        }
        else if(removeWhenAllIsRead)
        {
            int unreadMissions = MissionManager.instance.triggeredMissions.Count - MissionManager.instance.readMissions.Count;

            if (unreadMissions == 0)
            {
                GameController.instance.ui.EnableMissionButton(false); ;

            }
        }
    }

    public void SetHighlight(bool active)
    {
        highlight.SetActive(active);
    }
    #endregion

    #region monoBehaviourFunctions
    // Use this for initialization
    void Start()
    {
        // Registers with MissionManager before the first badge update so the manager can reach
        // this button.
        MissionManager.instance.missionButton = this;

        if (closeWindowOnStart)
        {
            missionWindow.Show(false);
        }

        UpdateNumUnreadMissions();
    }

    // Update is called once per frame
    void Update()
    {

    }
    #endregion
}
