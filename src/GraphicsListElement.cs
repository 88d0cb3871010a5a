/*
 * Represents one resolution entry in the options menu. Init stores the resolution and its menu and
 * writes the label. A click plays a sound, reports the entry to the menu, then shows it selected
 * and locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicsListElement : MonoBehaviour {

	public Resolution res;
	public Text text;

	OptionsMenuController menuController;

	/// <summary>
	/// Must be called before OnClick, because menuController stays null until then.
	/// </summary>
	public void Init(OptionsMenuController menuController, Resolution _res) {
		this.menuController = menuController;
		res = _res;
		// For example, 1920 by 1080 at 60 gives the label "1920 x 1080 @ 60 Hz".
		text.text = res.width.ToString() + " x " + res.height.ToString () + " @ " + res.refreshRate.ToString () + " Hz";
	}

	public void OnClick() {
		
		SoundManager.instance.PlaySound ("UI_change_tab");
		menuController.SetScreenResolution (this);
		Select ();



	}

	public void Select() {
		GetComponent<StyledButton> ().StateTransition (StyledButton.Style.Selected);
		// Locking holds the Selected style until Deselect clears it.
		GetComponent<StyledButton> ().IsLocked = true;
	}

	public void Deselect() {
		GetComponent<StyledButton> ().StateTransition (StyledButton.Style.Normal);
		GetComponent<StyledButton> ().IsLocked = false;
	}

}
