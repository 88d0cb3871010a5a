/*
 * Drives the town window. SetTown loads a town into the header, the level browser and the six
 * sub-menus, and SelectTab decides which tab is shown and which tabs get lock icons and tooltips.
 * Init must run first so each sub-menu gets its townMenu back-reference. SetTownLevelID and
 * SelectTab read currentTown and currentMarket, so SetTown must have run before them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TownMenu : MonoBehaviour
{
	public static TownMenu instance = null;

	[Header("Header")]
	public LocalizedText nameText;
	public LocalizedText factionText;
	public Image townGuildImage;

	public Text actualTownLevel;
	public Text populationCount;
	/// <summary>
	/// Level shown in the level browser. SetTownLevelID keeps it between 0 and 3, and it can differ
	/// from the market's real level.
	/// </summary>
	public int townLevelID;

	public StyledButton lastLevel;
	public StyledButton nextLevel;
	public Image growing;
	public Image shrinking;
	public Animator animator;

	/// <summary>
	/// Indexed by the mayor's faction cast to int, so there must be an entry for every faction
	/// value a mayor can have.
	/// </summary>
	[Header("Guild Crests")]
	public Sprite[] guildCrests;

	/// <summary>
	/// The three arrays share one index per tab, so they must be the same length. They need at
	/// least five entries, because SelectTab can jump to index 4.
	/// </summary>
	[Header("Tab selection")]
	public GameObject[] tabSelected;
	public GameObject[] tabDeselected;
	public GameObject[] content;

	public TownMenuMarket marketMenu;	
	public TownMenuCouncil councilMenu;
	public TownMenuPopulation populationMenu;
	public TownMenuProduction productionMenu;
	public TownMenuQuests questMenu;
	public TownMenuShipyard shipyardMenu;

	public GameObject highlightGoodList;
	public GameObject highlightSellCount;
	public GameObject highlightCategorys;
	public GameObject highlightTabHarbor;

	/// <summary>
	/// SelectTab uses indices 0 to 3: 0 and 1 for the fire lock, and 0, 2 and 3 for the tabs that
	/// are locked while the player's ship is away.
	/// </summary>
	public TooltipTrigger[] tooltipsToLock;

	[Header("TabLockIcons")]
	[SerializeField]
	private Image[] diplomacyIcons;
	[SerializeField]
	private Image[] fireIcons;	

	[HideInInspector]
	public Town currentTown;	
	[HideInInspector]
	public Market currentMarket;
	[HideInInspector]
	public Ship currentShip;

	public void Init()
	{
		marketMenu.townMenu = this;
		councilMenu.townMenu = this;
		populationMenu.townMenu = this;
		productionMenu.townMenu = this;
		questMenu.townMenu = this;
		shipyardMenu.townMenu = this;

		// SelectTab(0) returns at once while no town is set, so this call only has an effect when
		// Init runs again after SetTown.
		CloseWindow();
		SelectTab(0);
	}

	public void SetTown(Town town)
	{
		currentTown = town;
		currentMarket = town.market;
		// The browser starts at the market's actual level. SetTownLevelID(0) then clamps it and
		// refreshes the labels without changing it.
		townLevelID = (int)currentMarket.level;
		SetTownLevelID(0);
		
		nameText.SetNewKey(town.name);
		factionText.SetNewKey("id_faction_" + town.Council.CouncilTownData.Faction.ToString());		
		marketMenu.Init();
		councilMenu.Init();
		populationMenu.Init();
		productionMenu.Init();
		questMenu.Init();
		shipyardMenu.Init();
		townGuildImage.sprite = guildCrests[(int)town.mayor.faction];

		if (EventController.instance.IsEventRunning(currentTown, EventController.EventType.ET_FIRE))
		{
		}
		else
		{
			// show locking icons if faction == none or players ship is not in the town
			if(currentTown.mayor.faction == factions.none || currentTown.playerShipInHabour() == false)
			{
				// In this case every lock tooltip is turned off, and the SelectTab(0) call below
				// turns back on the ones that apply.
				foreach(var tt in tooltipsToLock)
					tt.enabled = false;
			}
		}
		SelectTab(0);
		RefreshShipLists();
	}

	/// <summary>
	/// Moves the browsed level by diff, clamps it to 0..3 and hides the arrow at each end. Example:
	/// at level 2, diff +1 gives 3 and hides nextLevel, and another +1 still gives 3. The labels
	/// use the inactive colour unless the browsed level equals the market's actual level.
	/// </summary>
	public void SetTownLevelID(int diff)
	{
		townLevelID += diff;

		if (townLevelID <= 0)
		{
			townLevelID = 0;
			lastLevel.SetActive(false);
		}
		else
		{
			lastLevel.SetActive(true);
		}

		if (townLevelID >= 3)
		{
			townLevelID = 3;
			nextLevel.SetActive(false);
		}
		else
		{
			nextLevel.SetActive(true);
		}

		growing.enabled = currentTown.growth == TownGrowth.Growing;
		shrinking.enabled = currentTown.growth == TownGrowth.Shrinking;

		actualTownLevel.text = LocalizationManager.instance.GetLocalizedValue(("id_townLevel" + townLevelID));
		// Shows the current population against the maximum for the browsed level, so townLevel
		// needs at least four entries.
		populationCount.text = "(" + currentMarket.population + "/" + GameController.instance.townLevel[townLevelID].maximumPopulation + ")";

		if ((int)currentTown.market.level == townLevelID)
		{
			actualTownLevel.color = UIStyleConfig.instance.defaultTextColor;
			populationCount.color = UIStyleConfig.instance.defaultTextColor;
		}
		else
		{
			actualTownLevel.color = UIStyleConfig.instance.inactiveColor;
			populationCount.color = UIStyleConfig.instance.inactiveColor;
		}
	}

	/// <summary>
	/// Resets every tab to deselected, applies the lock rules, and may change i before showing that
	/// tab. While a fire runs, i is raised to at least 2. If the mayor has a faction and the
	/// player's ship is not in harbour, tabs 0, 2 and 3 are redirected to 4 during a fire and to 1
	/// otherwise. Example: with a fire and the ship away, i = 0 becomes 2 and then 4.
	/// </summary>
	public void SelectTab(int i)
	{
		if (currentTown == null)
        {
			return;
        }
		foreach (GameObject g in tabSelected)
			g.SetActive(false);

		foreach (GameObject g in tabDeselected)
			g.SetActive(true);

		foreach (GameObject g in content)
			g.SetActive(false);

		if (EventController.instance.IsEventRunning(currentTown, EventController.EventType.ET_FIRE))
		{
			// market is not show cause it is handled vice versa
			fireIcons[0].gameObject.SetActive(true);
			fireIcons[1].gameObject.SetActive(true);
			tooltipsToLock[0].SetNewKey("id_tooltip_event_townfire_locked");
			tooltipsToLock[0].enabled = true;
			tooltipsToLock[1].SetNewKey("id_tooltip_event_townfire_locked");
			tooltipsToLock[1].enabled = true;

			if (i < 2)
			{
				i = 2;
			}
		}
		else
		{
			fireIcons[0].gameObject.SetActive(false);
			fireIcons[1].gameObject.SetActive(false);
			tooltipsToLock[0].enabled = false;
			tooltipsToLock[1].enabled = false;
		}

		// show lock icons for councile, population and production window if faction != none and player ship not in town
		if(currentTown != null)
        {
			if (currentTown.mayor.faction != factions.none)
			{
				if (currentTown.playerShipInHabour() == false)
				{
					diplomacyIcons[0].gameObject.SetActive(true);
					diplomacyIcons[1].gameObject.SetActive(true);
					diplomacyIcons[2].gameObject.SetActive(true);

					fireIcons[0].gameObject.SetActive(false);

					tooltipsToLock[0].SetNewKey("id_tooltip_fogofwar_nothanse_tabs");
					tooltipsToLock[0].enabled = true;
					tooltipsToLock[2].SetNewKey("id_tooltip_fogofwar_nothanse_tabs");
					tooltipsToLock[2].enabled = true;
					tooltipsToLock[3].SetNewKey("id_tooltip_fogofwar_nothanse_tabs");
					tooltipsToLock[3].enabled = true;

					if (i == 0 || i == 2 || i == 3 )   // switch the view of markt to quests (market havent no lock activ)
					{
						if (EventController.instance.IsEventRunning(currentTown, EventController.EventType.ET_FIRE))
						{
							i = 4;  // mayor screen
						}
						else
						{
							i = 1;
						}
					}
				}
				else
				{
					diplomacyIcons[0].gameObject.SetActive(false);
					diplomacyIcons[1].gameObject.SetActive(false);
					diplomacyIcons[2].gameObject.SetActive(false);

					// nur freischalten wenn kein brand in der stadt ist, sonst ist es koplett gesperrt
					// und das enabled sonst wieder weg
					if(!EventController.instance.IsEventRunning(currentTown, EventController.EventType.ET_FIRE))
						tooltipsToLock[0].enabled = false;

					// Tooltip 0 is left as it is during a fire, so the fire lock set above stays
					// active.
					tooltipsToLock[2].enabled = false;
					tooltipsToLock[3].enabled = false;
				}
			}
			else
			{
				diplomacyIcons[0].gameObject.SetActive(false);
				diplomacyIcons[1].gameObject.SetActive(false);
				diplomacyIcons[2].gameObject.SetActive(false);

				// nur freischalten wenn kein brand in der stadt ist, sonst ist es koplett gesperrt
				// und das enabled sonst wieder weg
				if(!EventController.instance.IsEventRunning(currentTown, EventController.EventType.ET_FIRE))
					tooltipsToLock[0].enabled = false;

				tooltipsToLock[2].enabled = false;
				tooltipsToLock[3].enabled = false;
			}
		}
		tabSelected[i].SetActive(true);
		tabDeselected[i].SetActive(false);
		content[i].SetActive(true);
	}

	public void OnExit()
	{
		StartCoroutine("CloseAnimation");
	}

	public IEnumerator CloseAnimation()
	{		
		// Waits until layer 0 of the animator reaches the state named IsClosed, and only then
		// deactivates the window. If that state is never reached, the window stays active.
		animator.SetTrigger("Close");
		yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).IsName("IsClosed"));
		CloseWindow();
	}	

	public void CloseWindow()
	{
        if (currentTown != null)
        {
			currentTown.selectable.Deselect();
		}
		gameObject.SetActive(false);
	}

	public void ShowMayorInfos()
	{
		GameController.instance.ui.individualView.Init(currentTown.mayor);	
	}

	public void RefreshShipLists()
	{
		marketMenu.RefreshShipList();
		shipyardMenu.RefreshOfferShipList();
		shipyardMenu.RefreshConvoyList();
		questMenu.RefreshList();
	}

	public void SetHiglightGoodlist(bool active)
	{
		highlightGoodList.SetActive(active);
	}

	public void SetHighlightCategorys(bool active)
	{
		highlightCategorys.SetActive(active);
	}

	public void SetHightlightSellCount(bool active)
	{
		highlightSellCount.SetActive(active);
	}

	public void SetHightlightTabHarbor(bool active)
	{
		highlightTabHarbor.SetActive(active);
	}
}
