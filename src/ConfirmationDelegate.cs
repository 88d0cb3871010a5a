/// <summary>
/// Receives the answer of a ConfirmationWindow. The window hides itself before it calls this.
/// </summary>
public interface ConfirmationDelegate
{
    void OnConfirmWindowButtonPressed(ConfirmationWindow.ButtonType button);
}
