using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial help text that can be bound to a parent window and then closes together with it.
/// </summary>
public class TutorialHelpText : MonoBehaviour {
    public LocalizedText title;
    public LocalizedText content;

    public Color colorRead;
    public Color colorNormal;

    private GameObject parent;

    /// <summary>
    /// Set UI keys and display it
    /// </summary>
    /// <param name="key">Key which will be added the suffix "_title" for the headline</param>
    public void SetKey(string key) {
        gameObject.SetActive(true);
        title.SetNewKey(key + "_title");
        content.SetNewKey(key);
		// Clears any earlier binding, so closing a previous parent window no longer hides this
		// text.
		parent = null;
    }

    /// <summary>
    /// Closes if its parent window is closed
    /// </summary>
    public void SetKey(string key, GameObject parent) {
        gameObject.SetActive(true);
        title.SetNewKey(key + "_title");
        content.SetNewKey(key);
        this.parent = parent;
    }

    public void SetTextColorNormal() {
        content.SetColor(UIStyleConfig.instance.defaultTextColor);
    }

    public void SetTextColorRead() {
        content.SetColor(UIStyleConfig.instance.disabledTextColor);
    }

    public void CloseHelpText() {
        parent = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Closes only when the closed window is the bound parent.
    /// </summary>
    public void NotifyWindowClosed(GameObject window) {
        if (window == parent)
            CloseHelpText();
    }
}
