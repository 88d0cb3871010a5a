/*
 * Base class for a single tab page. Each page owns its header objects, its content object and a
 * tooltip trigger. The owning WindowController keeps track of which page is current, so ShowPage
 * hides the previous page before it takes that place. Subclasses supply the init, show and update
 * behavior through the abstract hooks. A page can be disabled, with an optional tooltip and icon
 * taken from the controller's tabBlockedTypes, and enabled again.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class TabPageController : MonoBehaviour {
    [Header("Tab Header")]
    [SerializeField] private GameObject headerBackground;
    [SerializeField] private GameObject headerSelected;
    [SerializeField] private Image eventImage;
    [SerializeField] private TooltipTrigger tabTooltipTrigger;
    [SerializeField] private string defaultTooltipKey;

    [Header("Tab Content")]
    [SerializeField] private GameObject tabContent;

    /// <summary>
    /// Describes one reason a tab can be blocked: the tooltip key and the icon shown on the tab
    /// header. It is serializable so that entries can be set in the inspector.
    /// </summary>
    [System.Serializable]
    public class TabBlockedType {
        public string tooltipKey;
        public Sprite iconSprite;
    }

    public bool Disabled {
        get {
            return disabled;
        }
    }

    public WindowController WindowController {
        get {
            return windowController;
        }
        set {
            windowController = value;
        }
    }

    private bool disabled = false;
    /// <summary>
    /// Must be assigned before ShowPage or DisablePage is called with an index, because both of
    /// them read it.
    /// </summary>
    private WindowController windowController;

    protected abstract void OnInit();
    protected abstract void OnShowPage();
    protected abstract void OnUpdatePage();

    public void Init() {
        OnInit();
    }

    public void ShowPage() {
        // A disabled page cannot be shown, and the current page stays as it is.
        if (disabled)
            return;
        // Only one page per window is visible at a time. The previous page is hidden before this
        // page becomes the current one.
        if (WindowController.CurrentTab != null)
            WindowController.CurrentTab.HidePage();

        WindowController.CurrentTab = this;

        headerSelected.SetActive(true);
        headerBackground.SetActive(false);
        tabContent.SetActive(true);

        // The subclass hook runs last, after the header and content are already visible.
        OnShowPage();
    }

    public void HidePage() {
        headerSelected.SetActive(false);
        headerBackground.SetActive(true);
        tabContent.SetActive(false);
    }

    public void UpdatePage() {
        OnUpdatePage();
    }

    public void EnablePage() {
        disabled = false;
        eventImage.enabled = false;
        // An empty default key leaves the tab without a tooltip while the page is enabled.
        if(defaultTooltipKey == string.Empty)
            tabTooltipTrigger.enabled = false;
        else {
            tabTooltipTrigger.SetNewKey(defaultTooltipKey);
            tabTooltipTrigger.enabled = true;
        }
    }

    public void DisablePage(int index = -1) {
        // An index of -1, or one at or past the array length, clears both the tooltip and the
        // icon. For example, index 1 with 3 blocked types uses entry 1. In that case an empty
        // tooltip key or a null sprite leaves the tooltip or the icon as it was.
        if (index != -1  && index < windowController.tabBlockedTypes.Length) {
            TabBlockedType blockedType = windowController.tabBlockedTypes[index];
            if (blockedType.tooltipKey != string.Empty) {
                tabTooltipTrigger.SetNewKey(blockedType.tooltipKey);
                tabTooltipTrigger.enabled = true;
            }
            if (blockedType.iconSprite != null) {
                eventImage.sprite = blockedType.iconSprite;
                eventImage.enabled = true;
            }
        }
        else {
            tabTooltipTrigger.enabled = false;
            eventImage.enabled = false;
        }
        // The page is marked disabled in every case, but it is not hidden. If it is the current
        // page, its content stays on screen.
        disabled = true;
    }
}
