/*
 * Shows a localized help entry. The title uses the given key with "_title" appended, and the
 * content uses the key itself. The content text can be switched between the shared style config's
 * default and disabled text colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpTextController : MonoBehaviour {
    [Header("UI References")]
    [SerializeField] private LocalizedText title;
    [SerializeField] private LocalizedText content;

    [SerializeField] private Color colorRead;
    [SerializeField] private Color colorNormal;

    public void SetKey(string key) {
        title.SetNewKey(key + "_title");
        content.SetNewKey(key);
    }

    public void SetTextColorNormal() {
        content.SetColor(UIStyleConfig.instance.defaultTextColor);
    }

    public void SetTextColorRead() {
        content.SetColor(UIStyleConfig.instance.disabledTextColor);
    }
}
