/*
 * Shows the credits while this window is open: opening makes the text object active and fills it
 * from a text asset named by IOManager's settings, and closing empties the text again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreditsController : WindowController {
    [SerializeField] private Text creditsText;

    private List<string> endCreditList = new List<string>();

    private bool isEndCredits = false;

    private int state = 0;

    protected override void OnInit() {

    }

    protected override void OnWindowOpened() {
        creditsText.gameObject.SetActive(true);
        creditsText.text = FileManager.GetTextAssetContent(IOManager.instance.creditsDataName);
    }

    protected override void OnUpdate() {

    }

    protected override void OnWindowClosed() {
        creditsText.text = "";
    }
}
