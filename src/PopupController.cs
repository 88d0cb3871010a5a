/*
 * Confirm/cancel dialog: Init writes the text and opens the window, and each button runs its
 * callback, if set, and then closes the window. UIPersistentSceneController sets both callbacks
 * right after Init and sends Escape to OnCancelClick.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupController : WindowController
{
    [SerializeField]
    private Text popupText = null;

    public delegate void PopupResult();

    public PopupResult OnConfirm;
    public PopupResult OnCancel;

    public void Init(string text)
    {
        popupText.text = text;
        ShowWindow(false);
    }

    // event listener
    public void OnConfirmClick()
    {
        // Either callback may be null, and then the button only closes the window.
        if (OnConfirm != null)
        {
            OnConfirm();
        }
        CloseWindow();
    }

    public void OnCancelClick()
    {
        if (OnCancel != null)
        {
            OnCancel();
        }
        CloseWindow();
    }

    // implementation of abstract unity window methods

    protected override void OnInit()
    {
    }

    protected override void OnWindowOpened()
    {
    }

    protected override void OnUpdate()
    {
    }

    protected override void OnWindowClosed()
    {
    }
}
