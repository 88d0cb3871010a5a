/*
 * Window that shows one text: ShowWithText sets the label and opens the window, and closing is
 * left to the WindowController base.
 */
using UnityEngine;
using UnityEngine.UI;

public class PleaseWaitScreen : WindowController
{
    [SerializeField]
    private Text text;

    public void ShowWithText(string text)
    {
        this.text.text = text;
        ShowWindow(false);
    }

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
