/*
 * A strategy button whose label and hover text always show the same string.
 */
using UnityEngine;
using UnityEngine.UI;

public class StrategyButton : MonoBehaviour
{
	public Image strategyIcon;
	public Text strategyText;
	public Text hoverText;

	public void SetText(string text)
    {
		strategyText.text = text;
		hoverText.text = text;
    }
}
