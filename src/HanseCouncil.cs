using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CouncilBanAndCustomsWindow : WindowController
{
	public Text title;
	public Text banOrCustomElementTitle;
	public GameObject banOrCustomsElement;
	public GameObject goodItemPrefab;
	public GameObject objectContainer;
	public StyledButton buttonOk;
	public StyledButton buttonCancel;
	public Slider customsSlider;
	public Text customsValue;
	public Text customsText;
	public Toggle sellToggle;
	public Text sellText;
	public Toggle buyToggle;
	public Text buyText;
	public Image goodImage;
	public Text goodName;

	public delegate void OnBanDecided(goodId good, bool isBuyBan);
	public delegate void OnCustomsDecided(goodId good, float value, bool isBuyCustom);
	public OnBanDecided onBanDecided;
	public OnCustomsDecided onCustomsDecided;

	private bool isBan;
	List<GameObject> objectsInList = new List<GameObject>();
	/// <summary>
	/// (goodId)(-1) means no good is selected, here and in the slots.
	/// </summary>
	goodId selectedGood = (goodId)(-1);
	private bool ignoreToggleValueChange = false;

    /// <summary>
    /// A new decision starts with no good and buy selected. The detail panel stays hidden until a
    /// good is picked in the list.
    /// </summary>
    public void InitAndShow(bool isBan)
	{
		InitAndShowForEdit(isBan, (goodId)(-1), 0, true);
		banOrCustomsElement.SetActive(false);
	}

	public void InitAndShowForEdit(bool isBan, goodId good, float customs, bool isBuyBan)
	{
		customsSlider.gameObject.SetActive(!isBan);
		customsValue.gameObject.SetActive(!isBan);
		customsText.gameObject.SetActive(!isBan);
		this.isBan = isBan;

		// Setting isOn raises the toggles' change events. The flag keeps the click handlers from
		// forcing the pair while the initial state is loaded.
		ignoreToggleValueChange = true;
		sellToggle.isOn = !isBuyBan;
		buyToggle.isOn = isBuyBan;
		ignoreToggleValueChange = false;

		selectedGood = good;
		banOrCustomsElement.SetActive(true);
		if (good != (goodId)(-1))
		{
			OnSelectItem(good);
		}
		customsValue.text = (System.Math.Round(100 * customs, 2)).ToString() + "%";
		customsSlider.value = 100 * customs;
		if (isBan)
		{
			sellText.text = LocalizationManager.instance.GetLocalizedValue("id_message_title_trade_ban_sell");
			buyText.text = LocalizationManager.instance.GetLocalizedValue("id_message_title_trade_ban_buy");
			title.text = LocalizationManager.instance.GetLocalizedValue("id_title_trade_ban");
			banOrCustomElementTitle.text = LocalizationManager.instance.GetLocalizedValue("id_title_trade_ban");
		}
		else
		{
			sellText.text = LocalizationManager.instance.GetLocalizedValue("id_message_title_custom_sell");
			buyText.text = LocalizationManager.instance.GetLocalizedValue("id_message_title_custom_buy");
			title.text = LocalizationManager.instance.GetLocalizedValue("id_title_custom");
			banOrCustomElementTitle.text = LocalizationManager.instance.GetLocalizedValue("id_title_custom");
		}
		ShowWindow(false);
	}

	/// <summary>
	/// Buy and sell behave as an exclusive pair. Clicking one always leaves exactly that one on,
	/// even when it was already on.
	/// </summary>
	public void OnBuyToggleClicked()
	{
		if (!ignoreToggleValueChange)
		{
			ignoreToggleValueChange = true;
			sellToggle.isOn = false;
			buyToggle.isOn = true;
			ignoreToggleValueChange = false;
		}
    }

	public void OnSellToggleClicked()
	{
		if (!ignoreToggleValueChange)
		{
			ignoreToggleValueChange = true;
			buyToggle.isOn = false;
			sellToggle.isOn = true;
			ignoreToggleValueChange = false;
		}
    }

	protected override void OnInit()
	{

	}

	protected override void OnWindowOpened()
	{
		foreach (GameObject obj in objectsInList)
		{
			Destroy(obj);
		}
		objectsInList.Clear();
		foreach (KeyValuePair<goodId, Good> kvp in GameController.instance.mBaseGoods)
		{
			// Goods counted as American are offered only after America is discovered.
			if (GameController.instance.americaDiscovered || !GameController.instance.IsAmericanGood(kvp.Key))
			{
				GameObject newElement = Instantiate(goodItemPrefab, objectContainer.transform);
				objectsInList.Add(newElement);
				GoodSelectionItem item = newElement.GetComponent<GoodSelectionItem>();
				item.SetDataItemOnly(kvp.Key);
				item.OnSelectItem += OnSelectItem;
			}
		}
	}

	protected override void OnUpdate()
	{

	}

	protected override void OnWindowClosed()
	{
		banOrCustomsElement.SetActive(false);
		onCustomsDecided = null;
		onBanDecided = null;
	}

	/// <summary>
	/// The slider works in percent, while the decision callback receives a fraction. For example, a
	/// slider value of 12.5 is passed on as 0.125.
	/// </summary>
	public void OnCustomsSliderChanged()
	{
		customsValue.text = (System.Math.Round(customsSlider.value, 2)).ToString() + "%";
	}

	void OnSelectItem(goodId id)
	{
		selectedGood = id;
		goodImage.sprite = GameController.instance.GetIconFromGoodId(id);
		goodName.text = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[id].mGoodNameID);
		banOrCustomsElement.SetActive(true);
	}

	public void OnOkClicked()
	{
		if (isBan)
		{
			if (onBanDecided != null)
			{
				onBanDecided(selectedGood, !sellToggle.isOn);
			}
		}
		else
		{
			if (onCustomsDecided != null)
			{
				onCustomsDecided(selectedGood, customsSlider.value / 100f, !sellToggle.isOn);
			}
		}
		// The slots subscribe with += on every open, so handlers are dropped after one decision to
		// keep them from piling up or reaching an earlier slot.
		onCustomsDecided = null;
		onBanDecided = null;
		CloseWindow();
	}
}

/// <summary>
/// One ban or customs slot for a single faction. elementEnabled is set when the player's family
/// chairs and shows the add and remove buttons. elementActive makes them usable during a gathered
/// council.
/// </summary>
public class CouncilBansAndCustoms : MonoBehaviour
{
	public StyledButton addGoodButton;
	public StyledButton removeGoodButton;
	public Image banImage;
	public Image customsImage;
	public Image goodImage;
	public Text customsText;
	public Image buyBanAndCustom;
	public Image sellBanAndCustom;
	public TooltipTrigger goodTooltip;

	public delegate void OnSettingChanged();
	public OnSettingChanged onSettingChanged;

	public CouncilBanAndCustomsWindow banAndCustomsWindow;
	bool isBan;
	public bool isBuyBanOrCustoms;

	/// <summary>
	/// A slot's own edit button works only when it is both active and enabled.
	/// </summary>
	public bool _enabled;
	private float _customs;
	public bool elementEnabled
	{
		get { return _enabled; } set { _enabled = value; UpdateGood(); }
	}

	public float customs
	{
		get { return _customs; }
		set { _customs = value;
			// customs is a fraction and is shown as a percentage. For example, 0.125 is shown as
			// "12.5%".
			customsText.text = (System.Math.Round(100 * _customs, 2)).ToString() + "%";
		}
	}

	goodId _good = (goodId)(-1);
	public goodId good
	{
		get { return _good; }
		set { _good = value; UpdateGood();
			GetComponent<StyledButton>().SetActive(_active && _enabled);
		}
	}

	bool _active;
	public bool elementActive
	{
		get { return _active; }
		set { _active = value; addGoodButton.SetActive(_active); removeGoodButton.SetActive(_active); GetComponent<StyledButton>().SetActive(_active && _enabled); }
	}

	public void Init(bool isBan)
	{
		// isBan must be set before UpdateIcons, which picks the ban or customs icon from it.
		this.isBan = isBan;
		UpdateIcons();
	}

	public void OnAddClicked()
	{
		banAndCustomsWindow.InitAndShow(isBan);
		banAndCustomsWindow.onCustomsDecided += OnCustomsDecided;
		banAndCustomsWindow.onBanDecided += OnBanDecided;
	}

	public void OnRemoveClicked()
	{
		good = (goodId)(-1);
		if (onSettingChanged != null)
		{
			onSettingChanged();
		}
    }

	public void OnBanDecided(goodId good, bool isBuyBan)
	{
		// The direction is stored before good is assigned, because the good setter rebuilds the
		// direction icons and tooltip from it.
		isBuyBanOrCustoms = isBuyBan;
		buyBanAndCustom.gameObject.SetActive(isBuyBan);
		sellBanAndCustom.gameObject.SetActive(!isBuyBan);
		this.good = good;
		if(onSettingChanged != null)
		{
			onSettingChanged();
		}
    }

	public void OnClicked()
	{
		banAndCustomsWindow.InitAndShowForEdit(isBan, good, customs, isBuyBanOrCustoms);
		banAndCustomsWindow.onCustomsDecided += OnCustomsDecided;
		banAndCustomsWindow.onBanDecided += OnBanDecided;
    }

	public void OnCustomsDecided(goodId good, float value, bool isBuyCustom)
	{
		buyBanAndCustom.gameObject.SetActive(isBuyCustom);
		sellBanAndCustom.gameObject.SetActive(!isBuyCustom);
		isBuyBanOrCustoms = isBuyCustom;
		this.good = good;
		// The rate is assigned after the good, so the text shows the new value even when the good
		// setter runs first.
		this.customs = value;
		if (onSettingChanged != null)
		{
			onSettingChanged();
		}
    }

	void UpdateIcons()
	{
		bool goodSelected = (good != (goodId)(-1));
		banImage.gameObject.SetActive(goodSelected && isBan);
		customsImage.gameObject.SetActive(goodSelected && !isBan);
		customsText.gameObject.SetActive(goodSelected && !isBan);
	}

	void UpdateGood()
	{
		bool goodSelected = false;
		if (good != (goodId)(-1))
		{
			goodImage.sprite = GameController.instance.GetIconFromGoodId(good);
			goodSelected = true;
		}
		goodImage.gameObject.SetActive(goodSelected);
		removeGoodButton.gameObject.SetActive(goodSelected && _enabled);
		addGoodButton.gameObject.SetActive(!goodSelected && _enabled);
		UpdateIcons();
		SetTooltip();
		// With no good, the tooltip text is left as it was but the tooltip is disabled.
		goodTooltip.enabled = goodSelected;
		buyBanAndCustom.gameObject.SetActive(isBuyBanOrCustoms && goodSelected);
		sellBanAndCustom.gameObject.SetActive(!isBuyBanOrCustoms && goodSelected);
	}

	void SetTooltip()
	{
		if (good != (goodId)(-1))
		{
			if (isBan)
			{
				if (isBuyBanOrCustoms)
				{
					goodTooltip.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_message_title_trade_ban_buy");
				}
				else
				{
					goodTooltip.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_message_title_trade_ban_sell");
				}
			}
			else
			{
				if (isBuyBanOrCustoms)
				{
					goodTooltip.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_message_title_custom_buy");
				}
				else
				{
					goodTooltip.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_message_title_custom_sell");
				}
			}
			goodTooltip.tooltipText += "\n" + LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[good].mGoodNameID) + "\n";
			goodTooltip.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_ui_category") + ": " + LocalizationDictionaryHelper.LocalizeGoodCategory(good) + "\n";
			goodTooltip.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_ui_quality") + ": " + LocalizationDictionaryHelper.LocalizeGoodQuality(good) + "\n";
			goodTooltip.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_tooltip_volume") + ": " + GameController.instance.mBaseGoods[good].volume + "\n";
		}
	}
}

/// <summary>
/// A faction's relationship selector. Enabled shows the arrows, and active makes them clickable.
/// </summary>
public class CouncilPolitics : MonoBehaviour
{
	public Image imageWar;
	public Image imageDiplomacy;
	public Image imageNeutral;

	public StyledButton buttonLeft;
	public StyledButton buttonRight;

	public delegate void OnSettingChanged();
	public OnSettingChanged onSettingChanged;

	private FactionRelationship _currentRelationship;
	public bool _enabled;
	public bool elementEnabled
	{
		get { return _enabled; }
		set { _enabled = value; buttonLeft.gameObject.SetActive(_enabled); buttonRight.gameObject.SetActive(_enabled); }
	}

	bool _active;
	public bool elementActive
	{
		get { return _active; }
		set { _active = value; buttonLeft.SetActive(_active); buttonRight.SetActive(_active); }
	}
	public FactionRelationship currentRelationship
	{
		get
		{
			return _currentRelationship;
		}
		set
		{
			_currentRelationship = value;
			UpdateImage();
		}
	}

	public void OnNextRelationship()
	{
		// Cycles Diplomatic, then Neutral, then War, then back to Diplomatic. Any other value is
		// left unchanged, but listeners are still notified.
		switch (currentRelationship)
		{
			case FactionRelationship.Diplomatic:
				currentRelationship = FactionRelationship.Neutral;
				break;
			case FactionRelationship.Neutral:
				currentRelationship = FactionRelationship.War;
				break;
			case FactionRelationship.War:
				currentRelationship = FactionRelationship.Diplomatic;
				break;
		}
		if (onSettingChanged != null)
		{
			onSettingChanged();
		}
	}

	public void OnPreviousRelationship()
	{
		// Reverse of OnNextRelationship's cycle.
		switch (currentRelationship)
		{
			case FactionRelationship.Neutral:
				currentRelationship = FactionRelationship.Diplomatic;
				break;
			case FactionRelationship.War:
				currentRelationship = FactionRelationship.Neutral;
				break;
			case FactionRelationship.Diplomatic:
				currentRelationship = FactionRelationship.War;
				break;
		}
		if (onSettingChanged != null)
		{
			onSettingChanged();
		}
	}

	void UpdateImage()
	{
		imageWar.gameObject.SetActive(false);
		imageDiplomacy.gameObject.SetActive(false);
		imageNeutral.gameObject.SetActive(false);

		switch (currentRelationship)
		{
			case FactionRelationship.Diplomatic:
				imageDiplomacy.gameObject.SetActive(true);
				break;
			case FactionRelationship.Neutral:
				imageNeutral.gameObject.SetActive(true);
				break;
			case FactionRelationship.War:
				imageWar.gameObject.SetActive(true);
				break;
		}
	}
}

public class HanseCouncil : WindowController
{
	public CouncilBanAndCustomsWindow setBanAndCustomsWindowWindow;
	/// <summary>
	/// relationships, relationshipsTowardsUs, bans and customs are index-aligned with allFactions,
	/// and each needs at least allFactions.Length entries.
	/// </summary>
	public CouncilPolitics[] relationships;
	public CouncilPolitics[] relationshipsTowardsUs;
	public CouncilBansAndCustoms[] bans;
	public CouncilBansAndCustoms[] customs;
	public factions[] allFactions;
	public StyledButton buttonGatherCouncil;
	public StyledButton buttonApply;
	public StyledButton buttonUndo;
	public StyledButton buttonExit;

	public Text nextCouncilText;

	public FactionCrestAndFamilyIcon factionAndCrestOfChairFamily;
	public RawImage familyAgent;
	public Text agentName;
	public Text chairmanDuration;

	private bool ignoreSettingChanges = true;

	protected override void OnInit()
	{
		foreach (CouncilBansAndCustoms ban in bans)
		{
			ban.Init(true);
			ban.banAndCustomsWindow = setBanAndCustomsWindowWindow;
			ban.onSettingChanged += OnSettingChanged;
		}
		foreach (CouncilBansAndCustoms custom in customs)
		{
			custom.Init(false);
			custom.banAndCustomsWindow = setBanAndCustomsWindowWindow;
			custom.onSettingChanged += OnSettingChanged;
		}

		// relationshipsTowardsUs is not subscribed: it shows other factions' stance toward the
		// league and is never editable.
		foreach (CouncilPolitics relationship in relationships)
		{
			relationship.onSettingChanged += OnSettingChanged;
		}
		buttonGatherCouncil.resetStyleWhenDisabled = false;
	}

	protected override void OnWindowOpened()
	{
		// Loading the stored actions below goes through OnBanDecided and OnCustomsDecided, which
		// raise onSettingChanged. This flag keeps the conflict rules from running on the stored
		// state.
		ignoreSettingChanges = true;
		setBanAndCustomsWindowWindow.CloseWindow();
		FactionCouncil council = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;
		InitInitialState(council);
		ShowCouncilActionsAndRelationships();
		buttonApply.SetActive(false);
		buttonUndo.SetActive(false);
		buttonExit.SetActive(true);

		// Gathering is offered only when the player's family chairs and the waiting time is
		// exactly zero months.
		buttonGatherCouncil.SetActive(council.chairFamily == GameController.instance.playerFamily && council.numMonthsUntilNextPlayerCouncilPossible == 0);
		nextCouncilText.gameObject.SetActive(council.chairFamily == GameController.instance.playerFamily);
		
		LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
		dictionaryHelper.AddKeyForValue(council.numMonthsUntilNextPlayerCouncilPossible, 0);
		// The singular text is used only for exactly one month. Zero uses the plural form.
		if (council.numMonthsUntilNextPlayerCouncilPossible != 1)
		{
			nextCouncilText.text = dictionaryHelper.Replace("id_ui_next_hanse_meeting");
		}
		else
		{
			nextCouncilText.text = dictionaryHelper.Replace("id_ui_next_hanse_meeting_singular");
		}

		InitPortrait();
	}

	protected override void OnUpdate()
	{
		FactionCouncil council = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;
		buttonGatherCouncil.SetActive(council.chairFamily == GameController.instance.playerFamily && council.numMonthsUntilNextPlayerCouncilPossible == 0);
		InitInitialState(council);
		ShowCouncilActionsAndRelationships();

		nextCouncilText.gameObject.SetActive(council.chairFamily == GameController.instance.playerFamily);
		LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
		dictionaryHelper.AddKeyForValue(council.numMonthsUntilNextPlayerCouncilPossible, 0);
		if (council.numMonthsUntilNextPlayerCouncilPossible != 1)
		{
			nextCouncilText.text = dictionaryHelper.Replace("id_ui_next_hanse_meeting");
		}
		else
		{
			nextCouncilText.text = dictionaryHelper.Replace("id_ui_next_hanse_meeting_singular");
		}

		InitPortrait();
	}

	protected override void OnWindowClosed() { }

	void InitPortrait()
	{
		FactionCouncil council = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;
		Individual chairAgent = council.chairFamily.GetCouncilAgent();
		factionAndCrestOfChairFamily.InitForPerson(chairAgent);
		familyAgent.texture = GameController.GetPortraitForIndividual(chairAgent);
		agentName.text = chairAgent.CompleteName;

		chairmanDuration.gameObject.SetActive(chairAgent.family == GameController.instance.playerFamily);
		LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
		dictionaryHelper.AddKeyForValue(council.numMonthsUntilFamilyIsRevoked, 0);
		if (council.numMonthsUntilFamilyIsRevoked != 1)
		{
			chairmanDuration.text = dictionaryHelper.Replace("id_ui_elderman_left");
		}
		else
		{
			chairmanDuration.text = dictionaryHelper.Replace("id_ui_elderman_left_singular");
		}
	}

	void ShowCouncilActionsAndRelationships()
	{
		FactionCouncil council = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;

		ShowRelationships(council);
		// tradeEvents is keyed by good, so each good carries at most one action. If several
		// actions target the same faction, the last one shown stays in its slot.
		foreach (KeyValuePair<goodId, CCouncilAction> keyValuePair in council.CouncilFactionData.tradeEvents)
		{
			if (keyValuePair.Value is TradeBanBuy)
			{
				ShowBan(keyValuePair.Key, keyValuePair.Value.TargetFaction, true);
			}
			else if (keyValuePair.Value is TradeBanSell)
			{
				ShowBan(keyValuePair.Key, keyValuePair.Value.TargetFaction, false);
			}
			else if (keyValuePair.Value is CustomBuy)
			{
				CustomBuy customBuy = keyValuePair.Value as CustomBuy;
				ShowCustom(keyValuePair.Key, keyValuePair.Value.TargetFaction, customBuy.CustomValue, true);
			}
			else if (keyValuePair.Value is CustomSell)
			{
				CustomSell customSell = keyValuePair.Value as CustomSell;
				ShowCustom(keyValuePair.Key, keyValuePair.Value.TargetFaction, customSell.CustomValue, false);
			}
		}
	}

	void ShowRelationships(FactionCouncil council)
	{
		for (int i = 0; i < allFactions.Length; ++i)
		{
			ShowRelationship(council, i, allFactions[i]);
			FactionCouncil otherFactionCouncil = CouncilManager.instance.GetCouncil(allFactions[i], null) as FactionCouncil;
			relationshipsTowardsUs[i].currentRelationship = otherFactionCouncil.GetRelationShipTo(factions.hanse);
		}
	}

	void InitInitialState(FactionCouncil council)
	{
		bool isPlayer = council.chairFamily == GameController.instance.playerFamily;

		foreach (CouncilBansAndCustoms ban in bans)
		{
			ban.elementActive = false;
			ban.elementEnabled = isPlayer;
			ban.good = (goodId)(-1);
		}

		foreach (CouncilBansAndCustoms custom in customs)
		{
			custom.elementActive = false;
			custom.elementEnabled = isPlayer;
			custom.good = (goodId)(-1);
		}

		foreach (CouncilPolitics relationship in relationships)
		{
			relationship.elementActive = false;
			relationship.elementEnabled = isPlayer;
		}

		foreach (CouncilPolitics relationshipTowardsUs in relationshipsTowardsUs)
		{
			relationshipTowardsUs.elementActive = false;
			relationshipTowardsUs.elementEnabled = false;
        }

	}

	void ShowRelationship(FactionCouncil council, int index, factions faction)
	{
		relationships[index].currentRelationship = council.GetRelationShipTo(faction);
    }

	public void GatheredHanseCouncil()
	{
		nextCouncilText.gameObject.SetActive(false);
		foreach (CouncilBansAndCustoms ban in bans)
		{
			ban.elementActive = true;
		}

		foreach (CouncilBansAndCustoms custom in customs)
		{
			custom.elementActive = true;
		}

		foreach (CouncilPolitics relationship in relationships)
		{
			relationship.elementActive = true;
		}

		buttonApply.SetActive(true);
		buttonUndo.SetActive(true);
		buttonGatherCouncil.SetActive(false);
		buttonExit.SetActive(false);

		FactionCouncil council = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;
		council.OnCouncilGatheredByPlayer();

		if (StatusBar.instance != null)
		{
			StatusBar.instance.PauseAndPushSpeed();
			MakeModal();
		}
		// The conflict rules apply only from here on, after the stored state was shown with the
		// flag set.
		ignoreSettingChanges = false;
	}

	public void OnUndoClicked()
	{
		// Every slot is emptied and then refilled from the stored council, so nothing chosen in
		// this session survives. The rules run once at the end to recompute the locks.
		ignoreSettingChanges = true;
		foreach (CouncilBansAndCustoms ban in bans)
		{
			ban.elementActive = true;
			ban.good = (goodId)(-1);
		}

		foreach (CouncilBansAndCustoms custom in customs)
		{
			custom.elementActive = true;
			custom.good = (goodId)(-1);
		}

		foreach (CouncilPolitics relationship in relationships)
		{
			relationship.elementActive = true;
		}

		ShowCouncilActionsAndRelationships();
		ignoreSettingChanges = false;
		OnSettingChanged();
    }
		
	public void OnOkClicked()
	{
		FactionCouncil council = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;
		// Every stored action is dropped and rebuilt from the slots, so the slots are the complete
		// list of bans and customs after applying.
		council.RemoveAllActions();
		for (int i = 0; i < allFactions.Length; ++i)
		{
			// The war flag is reset for every faction and set again only for a newly declared war.
			GameController.instance.willGetAchievementIfWinsNextBattleAgainst[allFactions[i]] = false;
			// The stored relationship must be compared before ChangeRelationshipToFaction, or no
			// change would be detected.
			if (council.GetRelationShipTo(allFactions[i]) != relationships[i].currentRelationship)
			{
				if (relationships[i].currentRelationship == FactionRelationship.Diplomatic)
				{
                    Achievements.instance.SetAchievement("ACHIEVEMENT_DECLARE_DIPLOMATIC_RELATIONS");
				}
				else if (relationships[i].currentRelationship == FactionRelationship.War)
				{
					GameController.instance.willGetAchievementIfWinsNextBattleAgainst[allFactions[i]] = true;
				}
				council.ChangeRelationshipToFaction(allFactions[i], relationships[i].currentRelationship);
			}

			if (bans[i].good != (goodId)(-1))
			{
				if (bans[i].isBuyBanOrCustoms)
				{
					council.AddCouncilAction(new TradeBanBuy(bans[i].good, allFactions[i], factions.hanse));
				}
				else
				{
					council.AddCouncilAction(new TradeBanSell(bans[i].good, allFactions[i], factions.hanse));
				}
					
			}
			if (customs[i].good != (goodId)(-1))
			{
				if (customs[i].isBuyBanOrCustoms)
				{
					council.AddCouncilAction(new CustomBuy(customs[i].good, allFactions[i], factions.hanse, customs[i].customs));
				}
				else
				{
					council.AddCouncilAction(new CustomSell(customs[i].good, allFactions[i], factions.hanse, customs[i].customs));
				}
					
			}
		}

		// Restores the speed pushed when the council was gathered.
		StatusBar.instance.PopSpeed();
		CloseWindow();
	}

	void OnSettingChanged()
	{
		if(ignoreSettingChanges)
		{
			return;
		}

		// Conflict rules: while the council is gathered, each faction may change only one of
		// relationship, ban or customs, and only one faction may change its relationship, ban or
		// customs at a time. Every control is unlocked first, then the rules below lock and clear
		// again from scratch.
		foreach (CouncilBansAndCustoms ban in bans)
		{
			ban.elementActive = true;
		}

		foreach (CouncilBansAndCustoms custom in customs)
		{
			custom.elementActive = true;
		}

		foreach (CouncilPolitics relationship in relationships)
		{
			relationship.elementActive = true;
		}

		// Slots are cleared only after the loop, so every faction is judged against the slot
		// contents as they were when the pass began.
		List<CouncilBansAndCustoms> listToDelete = new List<CouncilBansAndCustoms>();
		FactionCouncil chairCouncil = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;

		for (int index = 0; index < allFactions.Length; ++index)
		{
			// A relationship change for faction i locks every other faction's relationship and
			// drops faction i's ban and customs. With three factions, changing index 1 locks
			// relationships 0 and 2.
			if (relationships[index].currentRelationship != chairCouncil.GetRelationShipTo(allFactions[index]))
			{
				for (int otherIndex = 0; otherIndex < allFactions.Length; ++otherIndex)
				{
					if (otherIndex != index)
					{
						relationships[otherIndex].elementActive = false;
					}
				}

				listToDelete.Add(customs[index]);
				listToDelete.Add(bans[index]);
			}

			bool newRelationShipMakesABanDisappear = false;
			// An empty slot counts as a change when the stored council still holds a ban for that
			// faction, because applying would remove it.
			if (bans[index].good == (goodId)(-1))
			{
				if (chairCouncil.CouncilFactionData.HasAnyTradeBan(allFactions[index]))
				{
					newRelationShipMakesABanDisappear = true;
				}
			}
			else
			{
				if (!chairCouncil.CouncilFactionData.HasTradeBan(bans[index].good, allFactions[index], bans[index].isBuyBanOrCustoms))
				{
					newRelationShipMakesABanDisappear = true;
				}
			}
			
			// A new or removed ban on one faction clears the bans of all other factions and that
			// faction's customs, and locks its relationship.
			if (newRelationShipMakesABanDisappear)
			{
				for (int otherIndex = 0; otherIndex < allFactions.Length; ++otherIndex)
				{
					if (otherIndex != index)
					{
						listToDelete.Add(bans[otherIndex]);
					}
				}
				listToDelete.Add(customs[index]);
				relationships[index].elementActive = false;
			}


			bool newRelationShipMakesACustomDisappear = false;
			if (customs[index].good == (goodId)(-1))
			{
				if (chairCouncil.CouncilFactionData.HasAnyTradeCustoms(allFactions[index]))
				{
					newRelationShipMakesACustomDisappear = true;
				}
			}
			else
			{
				// The stored rate is also compared, so changing only the percentage counts as a
				// change.
				if (!chairCouncil.CouncilFactionData.HasTradeCustoms(customs[index].good, allFactions[index], customs[index].customs, customs[index].isBuyBanOrCustoms))
				{
					newRelationShipMakesACustomDisappear = true;
				}
			}

			if (newRelationShipMakesACustomDisappear)
			{
				for (int otherIndex = 0; otherIndex < allFactions.Length; ++otherIndex)
				{
					if (otherIndex != index)
					{
						listToDelete.Add(customs[otherIndex]);
					}
				}
				listToDelete.Add(bans[index]);
				relationships[index].elementActive = false;
			}
		}

		// Setting good here refreshes the slot but never raises onSettingChanged, so clearing does
		// not re-enter this method.
		foreach (CouncilBansAndCustoms toDelete in listToDelete)
		{
			toDelete.good = (goodId)(-1);
			toDelete.elementActive = false;
		}
	}

	void ShowBan(goodId good, factions targetFaction, bool isBuyBan)
	{
		for(int index = 0; index < allFactions.Length; ++index)
		{
			// Factions not in allFactions have no slot and are skipped.
			if(targetFaction == allFactions[index])
			{
				bans[index].OnBanDecided(good, isBuyBan);
			}
		}
	}

	void ShowCustom(goodId good, factions targetFaction, float value, bool isCustomBuy)
	{
		for (int index = 0; index < allFactions.Length; ++index)
		{
			if (targetFaction == allFactions[index])
			{
				customs[index].OnCustomsDecided(good, value, isCustomBuy);
			}
		}
	}
}
