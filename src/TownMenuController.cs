/*
 * Runs the town window: holds the selected town and its market, fills the header, and coordinates
 * the market, council, population, production, quest and shipyard tabs. SetTown must be called
 * before the window opens, and opening without a town logs an error and closes the window. Opening
 * and each update refresh the header, re-enable every tab, then disable tabs blocked by a fire or
 * unknown prices. Closing hides all tabs, clears the town and may unpause the game. The header's
 * level view can be browsed between levels 0 and 3, and it follows the market's real level only
 * while it is not browsed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TownMenuController : WindowController
{
    /// <summary>
    /// Spots that SetHighlight can toggle; each one maps to a single highlight object.
    /// </summary>
    public enum TownMenuHighlightSpots
    {
        GoodList,
        Categories,
        SellCount,
        TabHarbour,
        TabCouncil,
        TabTasks,
        TabProduction,
        TabPeople,
        ManualElection,
        TabMarket
    }

    Town currentTown;
    public Town CurrentTown { get { return currentTown; } }

    Market currentMarket;
    public Market CurrentMarket { get { return currentMarket; } }

    public MarketMenuPage MarketMenu { get { return marketMenu; } }

    /// <summary>
    /// Both level counters start at the market level, so the header first follows the real level.
    /// </summary>
    public void SetTown(Town town)
    {
        currentTown = town;
        currentMarket = town.market;
        townLevelID = (int)currentMarket.level;
        townLevelIDAtWindowOpened = townLevelID;
        SetTownLevelID(0);
    }

    /// <summary>
    /// diff steps the viewed level and clamps it to 0..3, and each bound hides its arrow: at 3, a
    /// diff of +1 stays at 3 and hides nextLevel. Both arrows are turned on first, so moving away
    /// from a bound shows them again.
    /// </summary>
    public void SetTownLevelID(int diff)
    {
        lastLevel.gameObject.SetActive(true);
        nextLevel.gameObject.SetActive(true);

        townLevelID += diff;
        if (townLevelID <= 0)
        {
            townLevelID = 0;
            lastLevel.SetActive(false);
            lastLevel.gameObject.SetActive(false);
        }
        else
        {
            lastLevel.SetActive(true);
        }

        if (townLevelID >= 3)
        {
            townLevelID = 3;
            nextLevel.SetActive(false);
            nextLevel.gameObject.SetActive(false);
        }
        else
        {
            nextLevel.SetActive(true);
        }

        UpdateTownLevelVisuals();
    }

    /// <summary>
    /// RefreshMarketItemData sets this flag, so several requests between InternalUpdate calls cause
    /// a single market refresh.
    /// </summary>
    bool marketItemDataUpdatePending;

    public void RefreshMarketItemData()
    {
        marketItemDataUpdatePending = true;
    }

    public void ShowTownGuildInfo()
    {
        // The help key is built from the mayor's faction enum name appended to id_tut_faction_.
        string text = "id_tut_faction_" + currentTown.mayor.faction.ToString();
        ShowHelpText(text);
    }

    // Header

    [Header("Town Info")]

    [SerializeField]
    LocalizedText townNameText;

    [SerializeField]
    LocalizedText factionText;

    [SerializeField]
    Image townGuildImage;

    [SerializeField]
    TooltipTrigger townGuildTooltip;

    [SerializeField]
    Text townLevelText;
    [SerializeField]
    Text populationCountText;
    [SerializeField]
    int townLevelID;
    /// <summary>
    /// The market level at the last header check. UpdateHeader compares the viewed level with it to
    /// tell browsing apart from following.
    /// </summary>
    int townLevelIDAtWindowOpened;
    [SerializeField]
    StyledButton lastLevel;
    [SerializeField]
    StyledButton nextLevel;

    [SerializeField]
    Image growingImage;
    [SerializeField]
    Image shrinkingImage;
    [SerializeField]
    Image stagnantImage;

    [SerializeField]
    Animator animator;

    private void UpdateTownLevelVisuals()
    {
        growingImage.enabled = currentTown.growth == TownGrowth.Growing;
        shrinkingImage.enabled = currentTown.growth == TownGrowth.Shrinking;
        stagnantImage.enabled = currentTown.growth == TownGrowth.Stable;

        // The localization key and the maximum population both come from the viewed level, which
        // may differ from the town's actual level.
        townLevelText.text = LocalizationManager.instance.GetLocalizedValue("id_townLevel" + townLevelID);

        populationCountText.text = "(" + currentMarket.population + "/" + GameController.instance.townLevel[townLevelID].maximumPopulation + ")";

        // The text is greyed out when the viewed level is not the market's current level.
        if ((int)currentTown.market.level == townLevelID)
        {
            townLevelText.color = UIStyleConfig.instance.defaultTextColor;
            populationCountText.color = UIStyleConfig.instance.defaultTextColor;
        }
        else
        {
            townLevelText.color = UIStyleConfig.instance.inactiveColor;
            populationCountText.color = UIStyleConfig.instance.inactiveColor;
        }
    }

    // Tabs

    [Header("Tabs")]

    [SerializeField]
    public MarketMenuPage marketMenu;

    [SerializeField]
    CouncilMenuPage councilMenu;

    [SerializeField]
    PopulationMenuPage populationMenu;

    [SerializeField]
    ProductionMenuPage productionMenu;

    [SerializeField]
    public QuestMenuPage questMenu;

    [SerializeField]
    public ShipyardMenuPage shipyardMenu;

    // Highlights

    [Header("Highlights")]

    [SerializeField]
    GameObject highlightGoodList;

    [SerializeField]
    GameObject highlightSellCount;

    [SerializeField]
    GameObject highlightCategories;

    [SerializeField]
    GameObject highlightTabHarbor;

    [SerializeField]
    GameObject highlightTabTasks;

    [SerializeField]
    GameObject highlightTabCouncil;

    [SerializeField]
    GameObject highlightTabProduction;

    [SerializeField]
    GameObject highlightTabPeople;

    [SerializeField]
    GameObject highlightTabMarket;

    [SerializeField]
    GameObject highlightButtonManumalElection;

    /// <summary>
    /// Spots not listed fall through to the default case and change nothing.
    /// </summary>
    public void SetHighlight(TownMenuHighlightSpots spot, bool active)
    {
        switch (spot)
        {
            case TownMenuHighlightSpots.GoodList:
                highlightGoodList.SetActive(active);
                break;
            case TownMenuHighlightSpots.Categories:
                highlightCategories.SetActive(active);
                break;
            case TownMenuHighlightSpots.SellCount:
                highlightSellCount.SetActive(active);
                break;
            case TownMenuHighlightSpots.TabHarbour:
                highlightTabHarbor.SetActive(active);
                break;
            case TownMenuHighlightSpots.TabCouncil:
                highlightTabCouncil.SetActive(active);
                break;
            case TownMenuHighlightSpots.TabTasks:
                highlightTabTasks.SetActive(active);
                break;
            case TownMenuHighlightSpots.TabPeople:
                highlightTabPeople.SetActive(active);
                break;
            case TownMenuHighlightSpots.TabProduction:
                highlightTabProduction.SetActive(active);
                break;
            case TownMenuHighlightSpots.ManualElection:
                highlightButtonManumalElection.SetActive(active);
                break;
            case TownMenuHighlightSpots.TabMarket:
                highlightTabMarket.SetActive(active);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Called to Initialize the page OnAwake
    /// </summary>
    protected override void OnInit()
    {
        // Each tab gets this window as its controller before Init, because tab init such as the
        // shipyard's reads its town through it.
        marketMenu.WindowController = this;
        councilMenu.WindowController = this;
        populationMenu.WindowController = this;
        productionMenu.WindowController = this;
        questMenu.WindowController = this;
        shipyardMenu.WindowController = this;

        marketMenu.Init();
        councilMenu.Init();
        populationMenu.Init();
        productionMenu.Init();
        questMenu.Init();
        shipyardMenu.Init();
    }


    List<Convoy> dockedConvoys = new List<Convoy>();

    /// <summary>
    /// Called to update the window OnOpenWindow
    /// </summary>
    protected override void OnWindowOpened()
    {
        if (currentTown == null)
        {
            Debug.LogError("Town Menu was openend before setting a Town!");
            CloseWindow();
            return;
        }

        UpdateHeader();
        CheckTownEvents();
        // The speed is read before any pause, so closing can restore the speed the game had before
        // opening.
        speedWhenOpened = StatusBar.instance.GetSpeed();
        if(IOManager.instance.pauseWhenTownMenuOpen)
        {
            StatusBar.instance.PauseGameAndSaveSpeedIfUnpaused();
        }


        // Shows the market tab if no tab is current, otherwise the current one.
        if (currentTab == null)
        {
            marketMenu.ShowPage();
        }
        else
        {
            currentTab.ShowPage();
        }
    }

    int speedWhenOpened;

    /// <summary>
    /// Called to update the window OnUpdateWindow
    /// </summary>
    protected override void OnUpdate()
    {
        if (currentTown == null)
            return;

        // Any queued market item refresh is cleared here, and the current tab's UpdatePage runs
        // instead.
        marketItemDataUpdatePending = false;

        UpdateHeader();
        CheckTownEvents();
        currentTab.UpdatePage();
    }

    /// <summary>
    /// Called when closing the window OnCloseWindow
    /// </summary>
    protected override void OnWindowClosed()
    {
        // Every tab is hidden, not only the current one, and the production building window is
        // closed too.
        marketMenu.HidePage();
        councilMenu.HidePage();
        populationMenu.HidePage();
        productionMenu.HidePage();
        questMenu.HidePage();
        shipyardMenu.HidePage();

        GameController.instance.ui.productionBuildingWindowController.CloseWindow();

        // Clearing the town makes OnUpdate and UpdateHeader return early until SetTown is called
        // again.
        currentTab = null;
        currentTown = null;
        GameController.instance.currentlySelectedTown = null;

        // Always unpauses. OnlyPausedByOpening restores the opening speed only if the game is at
        // speed 0. PausedByOpeningAndShipDocking unpauses only if the player's last chosen speed
        // was not 0. Any other setting leaves the speed alone.
        if(IOManager.instance.unpauseTownMenuClose == IOManager.UnpauseTownMenuClose.Always)
        {
            StatusBar.instance.UnpauseGameAndRestoreLastUnpausedSpeedIfUnpaused();
        }
        else if (IOManager.instance.unpauseTownMenuClose == IOManager.UnpauseTownMenuClose.OnlyPausedByOpening)
        {
            if(StatusBar.instance.GetSpeed() == 0)
            {
                StatusBar.instance.SetSpeed(speedWhenOpened);
            }
        }
        else if (IOManager.instance.unpauseTownMenuClose == IOManager.UnpauseTownMenuClose.PausedByOpeningAndShipDocking)
        {
            if(StatusBar.instance.GetLastUserSpeedSelection() != 0)
            {
                StatusBar.instance.UnpauseGameAndRestoreLastUnpausedSpeedIfUnpaused();
            }
        }
    }

    /// <summary>
    /// Refreshes the header information
    /// </summary>
    private void UpdateHeader()
    {
        if (currentTown == null)
        {
            return;
        }

        townNameText.SetNewKey(currentTown.name);

        // The faction label uses the council's faction, while the crest and tooltip use the
        // mayor's faction.
        factionText.SetNewKey("id_faction_" + currentTown.Council.CouncilTownData.Faction.ToString());

        townGuildImage.sprite = SpriteManager.instance.GetFactionCrest(currentTown.mayor.faction);
        townGuildTooltip.SetAndDisplayNewKey("id_faction_" + currentTown.mayor.faction.ToString());

        animator.Play("Update");

        // While the viewed level equals the last known market level, it moves with the market:
        // with both at 1 and the market now at 2, SetTownLevelID(1) shows 2. A browsed level stays
        // put, and only the reference level and the visuals update.
        if (townLevelID == townLevelIDAtWindowOpened)
        {
            townLevelIDAtWindowOpened = (int)currentMarket.level;
            SetTownLevelID((int)currentMarket.level - townLevelID);
        }
        else
        {
            townLevelIDAtWindowOpened = (int)currentMarket.level;
            UpdateTownLevelVisuals();
        }
    }

    /// <summary>
    /// Called to check the current events that affect the different pagess
    /// </summary>
    private void CheckTownEvents()
    {
        // reset
        marketMenu.EnablePage();
        councilMenu.EnablePage();
        populationMenu.EnablePage();
        productionMenu.EnablePage();
        questMenu.EnablePage();
        shipyardMenu.EnablePage();

        // Market and council disabled if the town is on fire
        if (EventController.instance.IsEventRunning(currentTown, EventController.EventType.ET_FIRE))
        {
            marketMenu.DisablePage(1);
            councilMenu.DisablePage(1);
            // Switches to quests only if no tab is current or the current tab was just disabled.
            if (currentTab == null || currentTab.Disabled)
            {
                questMenu.ShowPage();
            }
        }

        // Without price and stock knowledge, only the market is disabled, and the council tab is
        // shown in its place when needed.
        if (!currentTown.KnowsPricesAndStock(GameController.instance.ControlledPlayer))
        {
            marketMenu.DisablePage(0);
            if (currentTab == null || currentTab.Disabled)
            {
                councilMenu.ShowPage();
            }
        }
    }


    protected override void InternalUpdate()
    {
        base.InternalUpdate();

        // Runs at most one RefreshItemData per InternalUpdate, however many refreshes were
        // requested.
        if (marketItemDataUpdatePending)
        {
            marketMenu.RefreshItemData();
            marketItemDataUpdatePending = false;
        }
    }


}
