/*
 * Switches between tabs built from three parallel arrays of GameObjects: selected markers,
 * backgrounds and contents. These arrays are indexed by the same tab number. Init resets every tab
 * and then shows the current one. ShowTab hides the old tab, raises OnTabSelected, and shows the
 * new one. Disabled tab numbers are kept in a list: ShowTab ignores them, and their backgrounds
 * are tinted with the style config's inactive color.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TabController : MonoBehaviour {
    public delegate void TabSelectedHandler(int index);
    public delegate void TabUpdateHandler(int index);

    [Header("Tabs")]
    [SerializeField] private GameObject[] tabsSelected;
    [SerializeField] private GameObject[] tabsBackground;
    [SerializeField] private GameObject[] tabsContent;

    public TabSelectedHandler OnTabSelected;
    public TabUpdateHandler OnTabUpdate;

    private WindowController windowController;

    public int CurrentTab {
        get {
            return currentTab;
        }
    }
    private int currentTab = 0;
    /// <summary>
    /// Holds boxed int tab indices. Contains and Remove compare by value, so a given index is
    /// treated as a single entry.
    /// </summary>
    private ArrayList disabledTabs = new ArrayList();

    void Awake() {
        windowController = GetComponent<WindowController>();
    }

    public void Init() {
        // If any of the three arrays is empty, nothing is changed.
        if (tabsSelected.Length <= 0 || tabsBackground.Length <= 0 || tabsContent.Length <= 0)
            return;

        foreach (GameObject tab in tabsSelected) {
            tab.SetActive(false);
        }
        foreach (GameObject tab in tabsBackground) {
            tab.SetActive(true);
        }
        foreach (GameObject tab in tabsContent) {
            tab.SetActive(false);
        }

        // currentTab starts at 0, so the first call shows tab 0 unless ShowTab has run before.
        tabsSelected[currentTab].SetActive(true);
        tabsContent[currentTab].SetActive(true);
    }

    public void ShowTab(int index) {
        // A disabled index is ignored completely. The current tab stays visible and no event is
        // raised.
        if (disabledTabs.Contains(index))
            return;
        tabsSelected[currentTab].SetActive(false);
        tabsContent[currentTab].SetActive(false);

        currentTab = index;
        // Raised after the old tab has been hidden but before the new one is activated. Handlers
        // therefore already see CurrentTab set to the new index.
        if (OnTabSelected != null) {
            OnTabSelected(index);
        }

        tabsSelected[currentTab].SetActive(true);
        tabsContent[currentTab].SetActive(true);
    }

    

    /// <summary>
    /// Disabling the tab that is currently shown only recolors its background. The tab stays
    /// visible until another tab is shown.
    /// </summary>
    public void DisableTab(int index) {
        if (disabledTabs.Contains(index))
            return;

        disabledTabs.Add(index);
        
        // The tint is applied only when the background object has an Image component.
        Image tabBackground = tabsBackground[index].GetComponent<Image>();
        if (tabBackground != null)
            tabBackground.color = UIStyleConfig.instance.inactiveColor;
    }

    public void EnableTab(int index) {
        if (!disabledTabs.Contains(index))
            return;

        disabledTabs.Remove(index);

        // Restores the style config's default color, which is the same color the tab buttons use
        // when they are active.
        Image tabBackground = tabsBackground[index].GetComponent<Image>();
        if (tabBackground != null)
            tabBackground.color = UIStyleConfig.instance.defaultColor;
    }

    /// <summary>
    /// Lets listeners refresh the tab being shown without switching tabs.
    /// </summary>
    public void UpdateCurrentTab() {
        if (OnTabUpdate != null) {
            OnTabUpdate(currentTab);
        }
    }
}
