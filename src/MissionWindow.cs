/*
 * Shows the missions that have been triggered, one at a time. The mission shown is picked by an
 * index into MissionManager's triggered list. Opening the window jumps to the newest mission, and
 * the left and right buttons step through older and newer ones. Each mission that is displayed is
 * reported to the optional MissionButton as read. Opening or closing the window sends a mission
 * event, and closing it also notifies the current scenario.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MissionWindow : MonoBehaviour {
    public MissionButton button;
    private bool _open = false;

    /// <summary>
    /// Position in MissionManager.instance.triggeredMissions of the mission being shown. It stays
    /// -1 until Refresh finds at least one mission.
    /// </summary>
    int currentMissionIndex = -1;

    [SerializeField] private StyledButton buttonLeft;
    [SerializeField] private StyledButton buttonRight;
    [SerializeField] private Text numTriggeredMissions;
    [SerializeField] private Image missionAccomplished;
    [SerializeField] private Image missionFailed;
    [SerializeField] private Text missionOrScenario;
    [SerializeField] private Text caption;
    [SerializeField] private Text description;
    public GameObject hightlight;

    public bool open {
        get { return _open; }
    }

    /// <summary>
    /// Setting _open before any other step means a mission event handler that reads open already
    /// sees the new state. Refresh runs only after the open event has been sent.
    /// </summary>
    public void Show(bool show) {
        _open = show;

        this.gameObject.SetActive(show);

        if (!show) {
            MissionManager.instance.OnMissionEvent(new MissionEventCloseMissionWindow(true));
            ScenarioManager.instance.currentScenario.OnMissionWindowClosed();
        }
        if (show) {
            MissionManager.instance.OnMissionEvent(new MissionEventOpenMissionWindow(true));
            Refresh();
        }
    }

    /// <summary>
    /// Show the last triggered mission
    /// </summary>
    public void Refresh() {
        List<Mission> missions = MissionManager.instance.triggeredMissions;
        // The last element is the newest mission. For example, 3 triggered missions give index 2.
        // An empty list gives -1, and then the texts on screen are left unchanged.
        currentMissionIndex = missions.Count - 1;
        if (currentMissionIndex >= 0)
            DisplayMission(missions[currentMissionIndex]);
    }

    /// <summary>
    /// Go one mission forwad from the one that is currently displayed
    /// </summary>
    public void NextMission() {
        List<Mission> missions = MissionManager.instance.triggeredMissions;
        // Stops at the last index, so for 3 missions the index never goes above 2.
        if (currentMissionIndex < missions.Count - 1) {
            currentMissionIndex++;
            DisplayMission(missions[currentMissionIndex]);
        }
    }

    /// <summary>
    /// Go one mission backward from the one that is currently displayed
    /// </summary>
    public void PreviousMission() {
        List<Mission> missions = MissionManager.instance.triggeredMissions;
        // Stops at index 0, so stepping back from the first mission does nothing.
        if (currentMissionIndex > 0) {
            currentMissionIndex--;
            DisplayMission(missions[currentMissionIndex]);
        }
    }

    /// <summary>
    /// Shows the numeral representation of the current position in the list of triggered missions
    /// </summary>
    public void UpdateNumTriggeredMissionsTexts() {
        LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
        // The values fill placeholders 0 and 1 of the "id_value_of_total" text. The position is
        // shown 1-based, so index 1 of 4 missions yields the values 2 and 4.
        helper.AddKeyForValue(currentMissionIndex + 1f, 0);
        helper.AddKeyForValue(MissionManager.instance.triggeredMissions.Count, 1);
        numTriggeredMissions.text = helper.Replace("id_value_of_total");
        // The left button is active only when an older mission exists, and the right button only
        // when a newer one exists.
        buttonLeft.SetActive(currentMissionIndex > 0);
        buttonRight.SetActive(currentMissionIndex < MissionManager.instance.triggeredMissions.Count - 1);
    }

    /// <summary>
    /// Refreshes the currently displayed mission
    /// (to be called when it has been updated)
    /// </summary>
    public void RefreshCurrentlyDisplayedMission() {
        // Expects currentMissionIndex to point at a valid mission, which means Refresh or a step
        // must already have found one.
        List<Mission> missions = MissionManager.instance.triggeredMissions;
        DisplayMission(missions[currentMissionIndex]);
    }

    /// <summary>
    /// Displays a specific mission
    /// </summary>
    /// <param name="mission">The Mission to display</param>
    private void DisplayMission(Mission mission) {
        missionOrScenario.text = ScenarioManager.instance.currentScenario.GetTitle();
        caption.text = mission.caption;
        description.text = mission.GetDescription();
        UpdateNumTriggeredMissionsTexts();

        // The button reference is optional. When it is set, every mission that gets displayed is
        // marked as read through it.
        if (button != null) {
            button.MarkMissionAsRead(mission);
        }

        // Both status images are cleared first, so a marker left over from the previous mission
        // never stays visible.
        missionFailed.gameObject.SetActive(false);
        missionAccomplished.gameObject.SetActive(false);
        if (mission.failed) {
            missionFailed.gameObject.SetActive(true);
        }
		// An accomplished mission gets its description greyed out in the disabled text color. Any
		// other mission, including a failed one, gets the default text color.
		if (mission.accomplished) {
			missionAccomplished.gameObject.SetActive(true);
			description.color = UIStyleConfig.instance.disabledTextColor;
		} else description.color = UIStyleConfig.instance.defaultTextColor;
     }
}
