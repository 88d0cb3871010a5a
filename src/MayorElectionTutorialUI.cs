/*
 * While enabled, the mission window's button is swapped for the tutorial's own button, and the old
 * one is restored on disable.
 */
using UnityEngine;

public class MayorElectionTutorialUI : MonoBehaviour
{
    public MissionWindow missionWindow;
    public MissionButton missionButton;
    MissionButton oldButton;

    private void OnEnable()
    {
        oldButton = missionWindow.button;
        missionWindow.button = missionButton;
    }

    private void OnDisable()
    {
        missionWindow.button = oldButton;
    }
}
