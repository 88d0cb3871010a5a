/*
 * A reusable yes/no dialog. Show sets the caption and text, stores the delegate and activates the
 * window. Either button hides the window and then tells the delegate, if there is one, which
 * button was pressed. Calling Show again replaces the stored delegate.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationWindow : MonoBehaviour
{
	public enum ButtonType
	{
		Yes,
		No
	};

	[SerializeField]
	private Text caption;
	[SerializeField]
	private Text text;

	private ConfirmationDelegate confirmationDelegate;

	public void Show(string caption, string text, ConfirmationDelegate del)
	{
		this.caption.text = caption;
		this.text.text = text;
		this.confirmationDelegate = del;

		gameObject.SetActive(true);
	}

	public void OnButtonYesPressed()
	{
		// The window is hidden before the callback, so a delegate that calls Show again leaves the
		// new dialog visible.
		gameObject.SetActive(false);
		if (confirmationDelegate != null)
		{
			confirmationDelegate.OnConfirmWindowButtonPressed(ButtonType.Yes);
		}
	}

	public void OnButtonNoPressed()
	{
		gameObject.SetActive(false);
		if (confirmationDelegate != null)
		{
			confirmationDelegate.OnConfirmWindowButtonPressed(ButtonType.No);
		}
	}
}
