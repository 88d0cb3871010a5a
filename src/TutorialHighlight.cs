/*
 * Switches a highlight object: OnEnable sets it to activeAtStart, and StartHighlight and
 * StopHighlight turn it on and off.
 */
using UnityEngine;

public class TutorialHighlight : MonoBehaviour {
    public GameObject highlight;
    public bool activeAtStart;
    private void OnEnable() {
        highlight.SetActive(activeAtStart);
    }
    public void StartHighlight() {
        highlight.SetActive(true);
    }
    public void StopHighlight() {
        highlight.SetActive(false);
    }
}
