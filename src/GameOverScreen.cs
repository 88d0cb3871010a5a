/*
 * Game-over window that does nothing on init, open or update and, when closed, returns to the main
 * menu, ending the session.
 */
using UnityEngine.UI;

public class GameOverScreen : WindowController
{
    public Text gameOverText;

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
        //Move to main menu, end the session
        IOManager.instance.BackToMainMenu();
    }
}
