/*
 * A one-button info popup: Init writes the text and opens the window, and the OK click runs the
 * OnOK callback, if one is set, before the window closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoController : WindowController
{
    [SerializeField]
    private Text popupText = null;

    public delegate void PopupResult();

    public PopupResult OnOK;

    public void Init(string text)
    {
        popupText.text = text;
        ShowWindow(false);
    }

    // event listener
    public void OnOKClick()
    {
        // OnOK may be null, and then the click only closes the window.
        if (OnOK != null)
        {
            OnOK();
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
