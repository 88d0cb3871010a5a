/*
 * Runs the Hanse council window: it shows the Hanse council's relationship, trade ban and customs
 * duty toward each faction in allFactions, and what each faction's council holds toward the Hanse.
 * The window lets the player's family, while it chairs the council, gather it, edit those rows and
 * apply them. Each row array is indexed in parallel with allFactions. On opening and on every
 * update the rows are cleared and refilled from the council's stored actions. Gathering pauses
 * game speed and turns on OnSettingChanged, which locks out other edits once one edit differs from
 * the stored state. Apply rebuilds all council actions from the rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HanseCouncil : WindowController
{
	/// <summary>
	/// Shared edit window that every ban and customs row gets in OnInit; it is closed whenever this
	/// window opens.
	/// </summary>
	public CouncilBanAndCustomsWindow setBanAndCustomsWindowWindow;
	/// <summary>
	/// bans, customs, relationships and relationshipsTowardsUs are read at the same index as
	/// allFactions, so each needs at least allFactions.Length entries.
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

	/// <summary>
	/// While true, OnSettingChanged returns at once; it stays true from opening until the council
	/// is gathered, and during the undo refill.
	/// </summary>
	private bool ignoreSettingChanges = true;

	/// <summary>
	/// Subscribes each editable row's change event once; the rows in relationshipsTowardsUs are
	/// display-only and get no handler.
	/// </summary>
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

		foreach (CouncilPolitics relationship in relationships)
		{
			relationship.onSettingChanged += OnSettingChanged;
		}
		buttonGatherCouncil.resetStyleWhenDisabled = false;
	}

	protected override void OnWindowOpened()
	{
		ignoreSettingChanges = true;
		setBanAndCustomsWindowWindow.CloseWindow();
		// The chair family and the month counters read below come from this council.
		FactionCouncil council = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;
		InitInitialState(council);
		ShowCouncilActionsAndRelationships();
		buttonApply.SetActive(false);
		buttonUndo.SetActive(false);
		buttonExit.SetActive(true);

		// Gathering is offered only when the player's family chairs and the wait counter has
		// reached zero.
		buttonGatherCouncil.SetActive(council.chairFamily == GameController.instance.playerFamily && council.numMonthsUntilNextPlayerCouncilPossible == 0);
		nextCouncilText.gameObject.SetActive(council.chairFamily == GameController.instance.playerFamily);
		
		LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
		// The month count fills placeholder 0 of the text; exactly 1 picks the singular key, and
		// any other count, 0 included, picks the plural key.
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

	/// <summary>
	/// Repeats the refresh done on opening on every update, so the rows, gather button and
	/// countdown text follow the council's current state.
	/// </summary>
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

	/// <summary>
	/// Shows the chair family's council agent with crest, portrait and name. The months left as
	/// chair are shown only when that agent belongs to the player's family.
	/// </summary>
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

	/// <summary>
	/// Relationships are drawn first, then each stored trade event is sent to its faction's row by
	/// its type: buy or sell ban, or buy or sell customs with its value.
	/// </summary>
	void ShowCouncilActionsAndRelationships()
	{
		FactionCouncil council = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;

		ShowRelationships(council);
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

	/// <summary>
	/// Fills both directions for each faction: the Hanse's relationship to it, and that faction's
	/// own council relationship to the Hanse.
	/// </summary>
	void ShowRelationships(FactionCouncil council)
	{
		for (int i = 0; i < allFactions.Length; ++i)
		{
			ShowRelationship(council, i, allFactions[i]);
			FactionCouncil otherFactionCouncil = CouncilManager.instance.GetCouncil(allFactions[i], null) as FactionCouncil;
			relationshipsTowardsUs[i].currentRelationship = otherFactionCouncil.GetRelationShipTo(factions.hanse);
		}
	}

	/// <summary>
	/// Clears every row to the no-good value (goodId)(-1), so any row with no stored action stays
	/// empty after the refill. Editing is enabled only when the player's family chairs; the rows
	/// toward us are never enabled.
	/// </summary>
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

	/// <summary>
	/// Activates all editable rows, swaps Gather and Exit for Apply and Undo, and notifies the
	/// council. Speed is pushed and the window made modal only when a StatusBar exists. Change
	/// handling is switched on last, so setup changes are not treated as edits.
	/// </summary>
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
		ignoreSettingChanges = false;
	}

	/// <summary>
	/// Clears the chosen goods and refills the rows from the stored council state with change
	/// handling off. It then turns handling back on and runs OnSettingChanged once to recompute
	/// which rows stay locked.
	/// </summary>
	public void OnUndoClicked()
	{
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
		
	/// <summary>
	/// Drops all council actions and adds back one per row that holds a good, so rows still showing
	/// stored actions are added again. Relationships are changed only where they differ. The battle
	/// achievement flag is cleared for every faction and set again only for a faction where war is
	/// newly chosen.
	/// </summary>
	public void OnOkClicked()
	{
		FactionCouncil council = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;
		council.RemoveAllActions();
		for (int i = 0; i < allFactions.Length; ++i)
		{
			GameController.instance.willGetAchievementIfWinsNextBattleAgainst[allFactions[i]] = false;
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

		// Restores the speed saved by PauseAndPushSpeed in GatheredHanseCouncil.
		StatusBar.instance.PopSpeed();
		CloseWindow();
	}

	/// <summary>
	/// Re-enables all rows, then compares each faction's rows with the stored council state and
	/// locks rows out, so edits are confined to one faction's row or one column.
	/// </summary>
	void OnSettingChanged()
	{
		if(ignoreSettingChanges)
		{
			return;
		}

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

		// Rows are collected here and cleared only after every index is checked, so each
		// comparison below sees the values as edited.
		List<CouncilBansAndCustoms> listToDelete = new List<CouncilBansAndCustoms>();
		FactionCouncil chairCouncil = CouncilManager.instance.GetCouncil(factions.hanse, null) as FactionCouncil;

		for (int index = 0; index < allFactions.Length; ++index)
		{
			// A changed relationship locks the other factions' relationship rows and clears this
			// faction's ban and customs rows.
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
			// The ban row differs from the stored state if it is empty while any ban toward the
			// faction is stored, or if it holds a ban the council lacks. Example: an empty row for
			// a faction with a stored buy ban counts as a change.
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
			
			// A changed ban clears the ban rows of all other factions and this faction's customs
			// row, and locks this faction's relationship.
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
				// The stored customs entry must also match the row's duty value; only changing the
				// value counts as a change.
				if (!chairCouncil.CouncilFactionData.HasTradeCustoms(customs[index].good, allFactions[index], customs[index].customs, customs[index].isBuyBanOrCustoms))
				{
					newRelationShipMakesACustomDisappear = true;
				}
			}

			// A changed customs row clears the customs rows of all other factions and this
			// faction's ban row, and locks this faction's relationship.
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

		foreach (CouncilBansAndCustoms toDelete in listToDelete)
		{
			toDelete.good = (goodId)(-1);
			toDelete.elementActive = false;
		}
	}

	/// <summary>
	/// Puts the ban into the row whose faction matches targetFaction; a target not in allFactions
	/// is not shown.
	/// </summary>
	void ShowBan(goodId good, factions targetFaction, bool isBuyBan)
	{
		for(int index = 0; index < allFactions.Length; ++index)
		{
			if(targetFaction == allFactions[index])
			{
				bans[index].OnBanDecided(good, isBuyBan);
			}
		}
	}

	/// <summary>
	/// Puts the customs entry into the row matching targetFaction, with its duty value and
	/// direction; an unmatched target is not shown.
	/// </summary>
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
