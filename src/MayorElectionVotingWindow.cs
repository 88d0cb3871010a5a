/*
 * Drives the window where the player places diplomacy points, a marriage match or money on one
 * council member to sway that member's vote toward the candidate held in ced1. Init binds the
 * game, the candidate's data and the loyalty tables; SelectPortrait then fills the window for one
 * chair and restores whatever was already placed on that member. The three options share one rule
 * through LockInfluenceOptions: once one option meets its requirement, the other two are disabled.
 * Points and money come out of ced1's pools as they are set and are refunded when changed.
 * ConfirmWindow locks the options that meet their requirement, and Close hands back the rest
 * through ReturnInfluence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MayorElectionVotingWindow : WindowController
{
	/// <summary>
	/// Set by Init; its money and scroll labels and the tooltips ownTrigger[0] and ownTrigger[2]
	/// are refreshed here whenever the pools change.
	/// </summary>
	[HideInInspector]
	public MayorElectionGame game;
	/// <summary>
	/// Election data of the candidate being influenced for; its diplomacyPoints and money are the
	/// live pools, and its influences list is indexed by chair ID.
	/// </summary>
	private CandidateElectionData ced1;
	/// <summary>
	/// Per-chair tables: originalLoyalities picks the crest, votingLoyalities decides whether the
	/// member already sides with the candidate, and influenceCosts gives each option's requirement,
	/// where -1 hides the option.
	/// </summary>
	private MayorGameData loyalities;
	/// <summary>
	/// Chair index of the member on show; every read of ced1.influences and game.allChairs in this
	/// class uses it.
	/// </summary>
	private int currentSelectedID;

	[Header("Header")]
	public Text nameField;

	public Text profession;
	public Text location;
	public Image[] factionCrest;
	public Text loyalityText;
	public Text standingAtFaction;
	public AudioSource UISound;

	public GameObject alreadyLocalGO;
	public LocalizedText alreadyLoyal;

	public StyledButton confirmButton;
	public TooltipTrigger confirmTooltip;
	public GameObject helpButton;

	[Header("Diplomacy")]
	public Text convinceHeading;

	public GameObject convinceSpacer;
	public GameObject convince;
	public Transform diplomacyPointsParent;
	public GameObject diplomacyPointPrefab;
	public Sprite filledPoint;
	public Sprite emptyPoint;
	public Text notEnoughPoints;
	public Text minimumPointsText;

	public Image convincePossibleIcon;
	public Image convinceImpossibleIcon;

	public StandingValueChange convinceReputationChange;
	public Text standingBuffValueDiplomacy;
	public RawImage standingBuffImageDiplomacy;
	public BuffTooltip standingBuffTooltipDiplomacy;

	private int currentNeededPoints;

	/// <summary>
	/// Point widgets rebuilt in OnWindowOpened; the widget at position i stands for placing i + 1
	/// points.
	/// </summary>
	private List<InfluencePoint> allInfluencePoints = new List<InfluencePoint>();

	[Header("Marriage")]
	public GameObject noCandidateText;
	public Text marriageHeading;

	public GameObject marriageSpacer;
	public GameObject marriage;
	/// <summary>
	/// Slot (0 to 2) of the highlighted small portrait, or -1 when none is highlighted; it is a
	/// slot number, not an index into toMarry.
	/// </summary>
	private int marriagePortraitId;

	public MayorElectionSmallPortrait[] allSmallPortraits;
	/// <summary>
	/// Marriage candidates for the selected member, rebuilt in SelectPortrait each time a member
	/// with a marriage option is opened.
	/// </summary>
	private List<Individual> toMarry;

	public GameObject leftArrow;
	public GameObject rightArrow;
	/// <summary>
	/// Index in toMarry of the candidate shown in slot 0; it carries over between members and is
	/// brought back into range by PortraitArrowChange(0).
	/// </summary>
	private int arrowId;

	public Image marriagePossibleIcon;
	public Image marriageImpossibleIcon;

	public StandingValueChange marriageReputationChange;
	public Text standingBuffValueMarriage;
	public RawImage standingBuffImageMarriage;
	public BuffTooltip standingBuffTooltipMarriage;

	[Header("Bribe")]
	public Text bribeHeading;

	public GameObject bribe;
	public LocalizedText bribeText;
	public Text minimumBribeText;
	public Text bribeBuff;
	public RawImage buffImage;
	public Text standingBuffValueBribes;
	public RawImage standingBuffImageBribes;
	public BuffTooltip standingBuffTooltipBribes;
	public BuffTooltip churchDonationBuffTooltip;

	private float currentNeededBribe;
	public Image bribePossibleIcon;
	public Image bribeImpossibleIcon;
	public InputField briberyInputField;
	public TooltipTrigger tooltipTriggerMoney;

	public StandingValueChange bribeReputationChange;

	/// <summary>
	/// True only while SelectPortrait restores stored values, so that SetDiplomacyPoints does not
	/// read the restore as a toggle-off click and LockInfluenceOptions keeps the confirm button
	/// off.
	/// </summary>
	private bool portraitIsBeingOpened;

	/// <summary>
	/// Reads and writes ced1.money directly, and every write also refreshes the window's money
	/// tooltip and the game's money label and tooltip, which is why SetBribery moves money through
	/// this property.
	/// </summary>
	public float TotalMoney
	{
		get
		{
			return ced1.money;
		}
		set
		{
			ced1.money = value;

			tooltipTriggerMoney.tooltipText = ced1.money.ToString();

			game.moneyCount.text = ced1.money.ToString();
			game.ownTrigger[2].tooltipText = LocalizationManager.instance.GetLocalizedValue("id_currency") + ": " + ced1.money.ToString();
		}
	}

	/// <summary>
	/// Setting the requirement also rewrites the minimum label; ConfirmWindow reads the backing
	/// field, which holds the same value.
	/// </summary>
	private int CurrentNeededPoints
	{
		get
		{
			return currentNeededPoints;
		}
		set
		{
			currentNeededPoints = value;
			minimumPointsText.text = LocalizationManager.instance.GetLocalizedValue("id_ui_mayorgame_minimum") + currentNeededPoints.ToString();
		}
	}

	private float CurrentNeededBribe
	{
		get
		{
			return currentNeededBribe;
		}
		set
		{
			currentNeededBribe = value;
			minimumBribeText.text = LocalizationManager.instance.GetLocalizedValue("id_ui_mayorgame_minimum") + currentNeededBribe.ToString();
		}
	}

	/// <summary>
	/// Must run before SelectPortrait, since the other methods dereference ced1, game and
	/// loyalities. Resetting marriagePortraitId to -1 clears any highlighted slot left over from
	/// earlier; the list returned by RecalculateTotalMarriageCandidates is not kept here.
	/// </summary>
	public void Init(MayorElectionGame _game, CandidateElectionData _ced1, MayorGameData _loyalities)
	{
		game = _game;
		ced1 = _ced1;
		loyalities = _loyalities;
		marriagePortraitId = -1;

		TotalMoney = ced1.money;

		game.dimplomacyCount.text = ced1.diplomacyPoints.ToString();
		game.ownTrigger[0].tooltipText = LocalizationManager.instance.GetLocalizedValue("id_tooltip_scrolls") + ": " + ced1.diplomacyPoints.ToString();

		// recalculate total candidates
		game.RecalculateTotalMarriageCandidates(_ced1.candidate);
	}

	/// <summary>
	/// Influence kinds are coded 0 for diplomacy, 1 for marriage and 2 for bribe, the same as in
	/// ConfirmWindow and LockInfluenceOptions. Kinds already locked by ConfirmWindow are left
	/// alone; the rest go through ReturnInfluence, and the pool labels are then refreshed from
	/// ced1.
	/// </summary>
	public void Close()
	{
		SoundManager.instance.PlaySound("UI_close_element");
		CloseWindow();
		GameController.instance.ui.individualView.CloseWindow();
		if (!ced1.influences[currentSelectedID].lockedDiplomacy)
		{
			ced1.ReturnInfluence(currentSelectedID, 0);
		}
		if (!ced1.influences[currentSelectedID].lockedMarriage)
		{
			ced1.ReturnInfluence(currentSelectedID, 1);
		}
		if (!ced1.influences[currentSelectedID].lockedBribe)
		{
			ced1.ReturnInfluence(currentSelectedID, 2);
		}

		game.dimplomacyCount.text = ced1.diplomacyPoints.ToString();
		game.ownTrigger[0].tooltipText = LocalizationManager.instance.GetLocalizedValue("id_tooltip_scrolls") + ": " + ced1.diplomacyPoints.ToString();
		game.moneyCount.text = ced1.money.ToString();
		game.ownTrigger[2].tooltipText = LocalizationManager.instance.GetLocalizedValue("id_currency") + ": " + ced1.money.ToString();
		marriagePortraitId = -1;
	}

	/// <summary>
	/// Checks each kind separately. Diplomacy passes only if its panel is shown and the placed
	/// points reach the requirement; marriage passes if a spouse is chosen; bribe passes if the
	/// placed amount reaches the minimum. A kind that passes goes to DoVisualActionExternal and is
	/// locked, so a later Close leaves it alone; a kind that fails goes through ReturnInfluence.
	/// </summary>
	public void ConfirmWindow()
	{
		SoundManager.instance.PlaySound("UI_close_element");
		CloseWindow();
		GameController.instance.ui.individualView.CloseWindow();
		if (ced1.influences[currentSelectedID].diplomacyPoints >= currentNeededPoints
			&& convince.activeSelf)
		{
			game.DoVisualActionExternal(0, currentSelectedID, ced1.influences[currentSelectedID].diplomacyPoints);
			ced1.influences[currentSelectedID].lockedDiplomacy = true;
		}
		else
		{
			ced1.ReturnInfluence(currentSelectedID, 0);
		}
		if (ced1.influences[currentSelectedID].possibleSpouse != null)
		{
			game.DoVisualActionExternal(1, currentSelectedID, -1);
			ced1.influences[currentSelectedID].lockedMarriage = true;
		}
		else
		{
			ced1.ReturnInfluence(currentSelectedID, 1);
		}
		if (ced1.influences[currentSelectedID].bribery >= CurrentNeededBribe)
		{
			game.DoVisualActionExternal(2, currentSelectedID, (int)ced1.influences[currentSelectedID].bribery);
			ced1.influences[currentSelectedID].lockedBribe = true;
		}
		else
		{
			ced1.ReturnInfluence(currentSelectedID, 2);
		}

		// The shown scroll count is floored at 0, so a negative pool is displayed as 0.
		game.dimplomacyCount.text = Math.Max(0, ced1.diplomacyPoints).ToString(); ;
		game.ownTrigger[0].tooltipText = LocalizationManager.instance.GetLocalizedValue("id_tooltip_scrolls") + ": " + Math.Max(0, ced1.diplomacyPoints).ToString(); ;
	}

	/// <summary>
	/// Chairs 0 and 1 only open the individual view and never open this window. For other chairs
	/// the ID is stored before ShowWindow, because OnWindowOpened also reads it to build the point
	/// widgets.
	/// </summary>
	public void SelectPortrait(int id)
	{
		currentSelectedID = id;

		if (id == 1 || id == 0)
		{
			GameController.UI.individualView.Init(game.allChairs[id].individual, false, false);
			return;
		}
		portraitIsBeingOpened = true;
		ShowWindow(false);
		// Crests are indexed by the faction's enum value, and slot 6 is used for an undecided
		// member; all seven are hidden first so that only one shows.
		for (int i = 0; i < 7; i++)
		{
			factionCrest[i].enabled = false;
		}
		if (loyalities.originalLoyalities[id] != factions.none)
		{
			factionCrest[(int)loyalities.originalLoyalities[id]].enabled = true;
			loyalityText.text = LocalizationDictionaryHelper.LocalizeFaction(loyalities.originalLoyalities[id]);
		}
		else
		{
			factionCrest[6].enabled = true;
			loyalityText.text = LocalizationManager.instance.GetLocalizedValue("id_ui_mayorgame_undecided");
		}
		nameField.text = game.allChairs[id].individual.name;
		if (game.allChairs[id].individual.family != null)
		{
			nameField.text = nameField.text + " " + game.allChairs[id].individual.family.familyName;
		}
		if (id < 2)
		{
			profession.text = LocalizationManager.instance.GetLocalizedValue("id_ui_title_diplomat");
		}
		else if (id == 2)
		{
			profession.text = LocalizationManager.instance.GetLocalizedValue("id_ui_title_church_representative");
		}
		else if (id == 3)
		{
			profession.text = LocalizationManager.instance.GetLocalizedValue("id_ui_title_mayor");
		}
		else
		{
			profession.text = LocalizationManager.instance.GetLocalizedValue("id_ui_title_councilman");
		}
		alreadyLocalGO.SetActive(false);
		// A mayor from the same family as chair 0's individual gets the same-family note; the ally
		// branch just below can still replace that note.
		if (id == 3 && game.allChairs[id].individual.family != null &&
			game.allChairs[id].individual.family == game.allChairs[0].individual.family)
		{
			alreadyLocalGO.SetActive(true);
			alreadyLoyal.SetNewKey("id_ui_mayorgame_inonefamily");
		}
		// A member whose vote already matches the candidate's faction gets no options and no
		// confirm button.
		if (loyalities.votingLoyalities[id] == ced1.candidate.faction)
		{
			confirmButton.gameObject.SetActive(false);
			helpButton.SetActive(false);
			convince.SetActive(false);
			bribe.SetActive(false);
			marriage.SetActive(false);
			alreadyLocalGO.SetActive(true);
			alreadyLoyal.SetNewKey("id_ui_mayorgame_ally");
			MissionManager.instance.OnMissionEvent(new MissionEventSelectCouncilMember(game.allChairs[id].individual, true));
		}
		else if (loyalities.votingLoyalities[id] != ced1.candidate.faction)
		{
			MissionManager.instance.OnMissionEvent(new MissionEventSelectCouncilMember(game.allChairs[id].individual, false));
			confirmButton.gameObject.SetActive(true);
			helpButton.SetActive(true);
			// A cost of -1 marks the option as unavailable for this member and hides its panel.
			if (loyalities.influenceCosts[id].neededPoints == -1)
			{
				convince.SetActive(false);
			}
			else
			{
				convince.SetActive(true);
				CurrentNeededPoints = loyalities.influenceCosts[id].neededPoints;
				SetReputationText(convinceReputationChange, CouncilManager.instance.councilConfig.useDiplomaticPoints, standingBuffValueDiplomacy, standingBuffImageDiplomacy, standingBuffTooltipDiplomacy);
			}
			if (loyalities.influenceCosts[id].neededDowry == -1)
			{
				marriage.SetActive(false);
			}
			else
			{
				marriage.SetActive(true);
				SetReputationText(marriageReputationChange, CouncilManager.instance.councilConfig.marryPersonElectionGame, standingBuffValueMarriage, standingBuffImageMarriage, standingBuffTooltipMarriage);
				toMarry = game.RecalculateTotalMarriageCandidates(ced1.candidate, !game.council.GetCouncilMember(id).male);
				// PortraitArrowChange is only called when candidates exist, because it takes
				// arrowId modulo toMarry.Count and an integer modulo by zero throws.
				if (toMarry.Count != 0)
				{
					PortraitArrowChange(0);
				}

				// One slot is shown per candidate, up to three; the arrows appear only with four
				// or more candidates, since three slots already show everyone. With one or two
				// candidates PortraitArrowChange still fills all three slots by wrapping around,
				// but the extra slots stay hidden.
				allSmallPortraits[0].gameObject.SetActive(false);
				allSmallPortraits[1].gameObject.SetActive(false);
				allSmallPortraits[2].gameObject.SetActive(false);

				noCandidateText.SetActive(toMarry.Count == 0);
				if (toMarry.Count > 0)
				{
					allSmallPortraits[0].gameObject.SetActive(true);
				}
				if (toMarry.Count > 1)
				{
					allSmallPortraits[1].gameObject.SetActive(true);
				}
				if (toMarry.Count > 2)
				{
					allSmallPortraits[2].gameObject.SetActive(true);
				}
				if (toMarry.Count > 3)
				{
					leftArrow.SetActive(true);
					rightArrow.SetActive(true);
				}
				else
				{
					leftArrow.SetActive(false);
					rightArrow.SetActive(false);
				}
			}
			if (loyalities.influenceCosts[id].GetNeededMoney(ced1.candidate) == -1)
			{
				bribe.SetActive(false);
			}
			else
			{
				bribe.SetActive(true);
				CurrentNeededBribe = loyalities.influenceCosts[id].GetNeededMoney(ced1.candidate);
				// The gap between the candidate-adjusted cost and the base cost is shown as a
				// buff. For example, 120 needed against a base of 100 gives " + 20" in the
				// negative colour with the Stingy tooltip, and 80 against 100 gives " - 20" with
				// the Charitable tooltip.
				float difference = loyalities.influenceCosts[id].GetNeededMoney(ced1.candidate) - loyalities.influenceCosts[id].GetNeededMoneyBase();
				if (difference != 0)
				{
					if (difference > 0)
					{
						bribeBuff.text = " + " + Math.Round(difference, 2);
						bribeBuff.color = UIStyleConfig.instance.negativeAlertColor;

						churchDonationBuffTooltip.SetTrait(Trait.Stingy, ced1.candidate);
					}
					else
					{
						bribeBuff.text = " - " + Mathf.Abs((float)Math.Round(difference, 2));
						bribeBuff.color = UIStyleConfig.instance.positiveAlertColor;

						churchDonationBuffTooltip.SetTrait(Trait.Charitable, ced1.candidate);
					}
					Texture src = GameController.GetPortraitForIndividual(ced1.candidate);
					buffImage.texture = src;
					buffImage.gameObject.SetActive(true);
					bribeBuff.gameObject.SetActive(true);
				}
				else
				{
					buffImage.gameObject.SetActive(false);
					bribeBuff.gameObject.SetActive(false);
				}

				// Chair 2 uses donation wording and the clergy-donation standing value in place of
				// the bribery ones.
				if (id == 2) // church
				{
					bribeText.SetNewKey("id_ui_mayorgame_donation");

					SetReputationText(bribeReputationChange, CouncilManager.instance.councilConfig.donateToTheClergy, standingBuffValueBribes, standingBuffImageBribes, standingBuffTooltipBribes);
				}
				else
				{
					bribeText.SetNewKey("id_ui_mayorgame_bribe");

					SetReputationText(bribeReputationChange, CouncilManager.instance.councilConfig.useBribery, standingBuffValueBribes, standingBuffImageBribes, standingBuffTooltipBribes);
				}
			}
		}
		// Spacers sit between visible panels: the first shows only when both diplomacy and
		// marriage are visible, the second when bribe is visible below at least one of them.
		if (convince.activeSelf && marriage.activeSelf)
		{
			convinceSpacer.SetActive(true);
		}
		else
		{
			convinceSpacer.SetActive(false);
		}
		if (bribe.activeSelf)
		{
			if (convince.activeSelf ||
				marriage.activeSelf)
			{
				marriageSpacer.SetActive(true);
			}
			else
			{
				marriageSpacer.SetActive(false);
			}
		}
		else
		{
			marriageSpacer.SetActive(false);
		}

		if (!convince.activeSelf && !marriage.activeSelf && !bribe.activeSelf)
		{
			standingAtFaction.enabled = false;
		}
		else
		{
			standingAtFaction.enabled = true;
			standingAtFaction.text = LocalizationManager.instance.GetLocalizedValue("id_ui_diplomacy_familyreputation") + ":";

		}

		// Reapplies the stored values. SetDiplomacyPoints and SetBribery each refund what was
		// placed and take it again, which leaves the pools as they were. Each of these calls ends
		// in a LockInfluenceOptions call that overrides the one before it.
		SetDiplomacyPoints(ced1.influences[currentSelectedID].diplomacyPoints);
		UpdateDiplomacyPoints();


		UpdateMarriage();

		briberyInputField.text = ced1.influences[currentSelectedID].bribery.ToString();
		SetBribery();

		// A member with any confirmed kind gets -2, which matches no option, so all three are
		// disabled; because portraitIsBeingOpened is still true, the confirm button stays off and
		// shows the already-influenced tooltip.
		if (ced1.influences[currentSelectedID].lockedDiplomacy
			|| ced1.influences[currentSelectedID].lockedMarriage
			|| ced1.influences[currentSelectedID].lockedBribe)
		{
			LockInfluenceOptions(-2);
		}
		portraitIsBeingOpened = false;
	}

	/// <summary>
	/// Shows the standing change an option gives, scaled by the candidate's trait. Righteous is
	/// checked before Mendacious, so a candidate with both gets only the Righteous factor. For
	/// example, a multiplier of 1.25 shows "+ 25%" and 0.8 shows "- 20%". The scaled value is cast
	/// to int, which truncates toward zero, so 7.5 becomes 7.
	/// </summary>
	private void SetReputationText(StandingValueChange targetField, float reputationChange, Text buffValueText, RawImage buffImage, BuffTooltip buffTooltip)
	{
		buffValueText.gameObject.SetActive(false);
		buffImage.gameObject.SetActive(false);

		Individual candidate = ced1.candidate;
		if (candidate != null)
		{
			buffImage.texture = GameController.GetPortraitForIndividual(candidate);

			if (candidate.HasTrait(Trait.Righteous))
			{
				buffTooltip.SetTrait(Trait.Righteous, candidate);

				buffValueText.gameObject.SetActive(true);
				buffImage.gameObject.SetActive(true);
				reputationChange *= GameController.instance.familyConfig.righteousStandingMultiplier;
				buffValueText.color = UIStyleConfig.instance.positiveAlertColor;
				buffValueText.text = "+ " + Mathf.RoundToInt((GameController.instance.familyConfig.righteousStandingMultiplier - 1) * 100) + "%";
			}
			else if (candidate.HasTrait(Trait.Mendacious))
			{
				buffTooltip.SetTrait(Trait.Mendacious, candidate);

				buffValueText.gameObject.SetActive(true);
				buffImage.gameObject.SetActive(true);
				reputationChange *= GameController.instance.familyConfig.mendaciousStandingMultiplier;
				buffValueText.color = UIStyleConfig.instance.negativeAlertColor;
				buffValueText.text = "- " + Mathf.RoundToInt(Mathf.Abs(GameController.instance.familyConfig.mendaciousStandingMultiplier - 1) * 100) + "%";
			}
		}

		targetField.SetChange((int)reputationChange);
	}

	/// <summary>
	/// Besides stopping edits, the text colour is switched so that the field reads as greyed out.
	/// </summary>
	private void SetInputFieldActive(InputField field, bool newActiveState)
	{
		field.enabled = newActiveState;
		field.textComponent.color = newActiveState ? UIStyleConfig.instance.defaultTextColor : UIStyleConfig.instance.disabledTextColor;
	}

	/// <summary>
	/// Compares the most this member could hold, meaning points already placed plus the remaining
	/// pool, with the requirement. For example, 2 placed, 1 left and 4 needed gives 3, which is
	/// below 4, so the point row is hidden and the not-enough text is shown.
	/// </summary>
	void UpdateDiplomacyPoints()
	{
		if (ced1.influences[currentSelectedID].diplomacyPoints + ced1.diplomacyPoints < CurrentNeededPoints)
		{
			notEnoughPoints.gameObject.SetActive(true);
			diplomacyPointsParent.gameObject.SetActive(false);
		}
		else
		{
			notEnoughPoints.gameObject.SetActive(false);
			diplomacyPointsParent.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The parameter is the number of points to place, not an ID. Points already placed are
	/// refunded to the pool first, then the new amount is taken from it. Outside SelectPortrait, a
	/// call with 1 while points are placed resets to zero: with 3 placed, it refunds 3 and recurses
	/// with 0. Reaching the requirement locks the other two options, and the first id point sprites
	/// are filled, so 2 of 4 fills indices 0 and 1.
	/// </summary>
	public void SetDiplomacyPoints(int id)
	{
		if (ced1.influences[currentSelectedID].diplomacyPoints > 0)
		{
			ced1.diplomacyPoints += ced1.influences[currentSelectedID].diplomacyPoints;
			ced1.influences[currentSelectedID].diplomacyPoints = 0;
			if (id == 1 && !portraitIsBeingOpened)
			{
				SetDiplomacyPoints(0);
				return;
			}
		}
		ced1.influences[currentSelectedID].diplomacyPoints = id;
		ced1.diplomacyPoints -= id;
		if (id >= CurrentNeededPoints)
		{
			convincePossibleIcon.enabled = true;
			convinceImpossibleIcon.enabled = false;
			LockInfluenceOptions(0);
		}
		else
		{
			convincePossibleIcon.enabled = false;
			convinceImpossibleIcon.enabled = true;
			LockInfluenceOptions(-1);
		}
		for (int i = 0; i < allInfluencePoints.Count; i++)
		{
			if (id > i)
			{
				allInfluencePoints[i].image.sprite = filledPoint;
			}
			else
			{
				allInfluencePoints[i].image.sprite = emptyPoint;
			}
		}
	}

	/// <summary>
	/// Adding toMarry.Count before the modulo wraps a single step below zero: with 5 candidates,
	/// arrowId 0 and change -1 gives (-1 + 5) % 5 = 4, so the slots show candidates 4, 0 and 1. A
	/// change of 0 only brings a stale arrowId into range, so 4 with 3 candidates becomes 1. The
	/// highlight is reset, then reapplied to whichever slot holds the member's stored spouse.
	/// </summary>
	public void PortraitArrowChange(int change)
	{
		SoundManager.instance.PlaySound("UI_click_button");

		arrowId += change;
		arrowId = (arrowId + toMarry.Count) % toMarry.Count;
		marriagePortraitId = -1;

		for (int i = 0; i < 3; i++)
		{
			allSmallPortraits[i].SetSelectionState(false);

			int index = (arrowId + i) % toMarry.Count;
			allSmallPortraits[i].Init(toMarry[index], i, this);

			// preselect if selected
			if (toMarry[index] == ced1.influences[currentSelectedID].possibleSpouse)
			{
				marriagePortraitId = i;
				allSmallPortraits[i].SetSelectionState(true);
			}
		}
	}

	/// <summary>
	/// Clicking the highlighted slot clears the choice on both sides. Clicking another slot moves
	/// the highlight and first clears the previous spouse's links: that spouse's promisedSpouse, a
	/// council member, has its own promisedSpouse cleared, and then the spouse's link is cleared.
	/// The new candidate is then promised to the selected member and shown in the individual view,
	/// and UpdateMarriage sets the lock state.
	/// </summary>
	public void ClickOnMarriagePortrait(int portraitId)
	{
		SoundManager.instance.PlaySound("UI_click_button");

		if (marriagePortraitId == portraitId)
		{
			allSmallPortraits[marriagePortraitId].SetSelectionState(false);
			marriagePortraitId = -1;
			ced1.influences[currentSelectedID].possibleSpouse = null;

			allSmallPortraits[portraitId].individual.promisedSpouse = null;
			LockInfluenceOptions(-1);
		}
		else
		{
			if (marriagePortraitId != -1)
			{
				allSmallPortraits[marriagePortraitId].SetSelectionState(false);
			}
			marriagePortraitId = portraitId;
			allSmallPortraits[marriagePortraitId].SetSelectionState(true);

			// if we changed someone, set prior spouse to null
			if (ced1.influences[currentSelectedID].possibleSpouse != null)
			{
				if (ced1.influences[currentSelectedID].possibleSpouse.promisedSpouse != null)
					ced1.influences[currentSelectedID].possibleSpouse.promisedSpouse.promisedSpouse = null;

				ced1.influences[currentSelectedID].possibleSpouse.promisedSpouse = null;
			}

			ced1.influences[currentSelectedID].possibleSpouse = allSmallPortraits[portraitId].individual;
			allSmallPortraits[portraitId].individual.promisedSpouse = game.council.GetCouncilMember(currentSelectedID);

			GameController.instance.ui.individualView.Init(allSmallPortraits[portraitId].individual, false, false, false);
		}
		UpdateMarriage();
	}

	/// <summary>
	/// Choosing a spouse is enough to meet the marriage option, which then locks diplomacy and
	/// bribe.
	/// </summary>
	public void UpdateMarriage()
	{
		if (ced1.influences[currentSelectedID].possibleSpouse != null)
		{
			marriagePossibleIcon.enabled = true;
			marriageImpossibleIcon.enabled = false;
			LockInfluenceOptions(1);
		}
		else
		{
			marriagePossibleIcon.enabled = false;
			marriageImpossibleIcon.enabled = true;
			LockInfluenceOptions(-1);
		}
	}

	/// <summary>
	/// Any amount already placed is refunded through TotalMoney, so the cap below counts it. For
	/// example, 100 in the pool and 30 placed gives 130; an input of 200 is capped to 130, written
	/// back to the field, and leaves 0 in the pool.
	/// </summary>
	public void SetBribery()
	{
		if (ced1.influences[currentSelectedID].bribery > 0)
		{
			TotalMoney += ced1.influences[currentSelectedID].bribery;
			ced1.influences[currentSelectedID].bribery = 0;
		}

		float amount;
		// Unparseable or negative input counts as zero.
		if (!float.TryParse(briberyInputField.text, out amount) || amount < 0)
		{
			amount = 0;
		}

		if (amount > TotalMoney)
		{
			amount = TotalMoney;
			briberyInputField.text = amount.ToString();
		}
		TotalMoney -= amount;
		ced1.influences[currentSelectedID].bribery = amount;

		// Compared against the backing field, which SelectPortrait sets before it calls this
		// method.
		if (ced1.influences[currentSelectedID].bribery >= currentNeededBribe)
		{
			bribePossibleIcon.enabled = true;
			bribeImpossibleIcon.enabled = false;
			LockInfluenceOptions(2);
		}
		else
		{
			bribePossibleIcon.enabled = false;
			bribeImpossibleIcon.enabled = true;
			LockInfluenceOptions(-1);
		}
	}

	/// <summary>
	/// A value of 0, 1 or 2 leaves only diplomacy, marriage or bribe interactive, and any other
	/// value such as -2 disables all three. Whenever an option is disabled, the confirm button is
	/// enabled, except while a portrait is being opened, when it stays off with the
	/// already-influenced tooltip. With all three open, it is off and shows the minimum-required
	/// tooltip.
	/// </summary>
	public void LockInfluenceOptions(int unlockedID)
	{
		// -1 = all are unlocked
		bool interactDiplomacys = unlockedID == -1 || unlockedID == 0;
		bool interactMarriage = unlockedID == -1 || unlockedID == 1;
		bool interactBribe = unlockedID == -1 || unlockedID == 2;

		for (int i = 0; i < allInfluencePoints.Count; i++)
		{
			allInfluencePoints[i].GetComponent<StyledButton>().SetActive(interactDiplomacys);
		}
		// Re-enabling diplomacy reruns UpdateDiplomacyPoints, so the point row is hidden again
		// when the requirement cannot be reached.
		if (interactDiplomacys)
		{
			UpdateDiplomacyPoints();
			convinceHeading.color = UIStyleConfig.instance.defaultTextColor;
		}
		else
		{
			convinceHeading.color = UIStyleConfig.instance.disabledTextColor;
		}

		for (int i = 0; i < allSmallPortraits.Length; i++)
		{
			allSmallPortraits[i].SetActive(interactMarriage);
		}
		if (interactMarriage)
		{
			marriageHeading.color = UIStyleConfig.instance.defaultTextColor;
		}
		else
		{
			marriageHeading.color = UIStyleConfig.instance.disabledTextColor;
		}

		SetInputFieldActive(briberyInputField, interactBribe);
		if (interactBribe)
		{
			bribeHeading.color = UIStyleConfig.instance.defaultTextColor;
		}
		else
		{
			bribeHeading.color = UIStyleConfig.instance.disabledTextColor;
		}


		if (!interactDiplomacys || !interactMarriage || !interactBribe)
		{
			if (!portraitIsBeingOpened)
			{
				confirmButton.SetActive(true);
				confirmTooltip.enabled = false;
			}
			else
			{
				confirmButton.SetActive(false);
				confirmTooltip.enabled = true;
				confirmTooltip.SetAndDisplayNewKey("id_tooltip_already_influeced");
			}
		}
		else
		{
			confirmButton.SetActive(false);
			confirmTooltip.enabled = true;
			confirmTooltip.SetAndDisplayNewKey("id_tooltip_minimumrequired");
		}
	}

	protected override void OnInit()
	{
	}

	/// <summary>
	/// Rebuilds the point widgets for the selected member. If points are already placed, only that
	/// many are created, and none gets an index or a click handler, so clicking them does nothing.
	/// Otherwise one clickable point is made per pool point, with index i. Trait tooltips are
	/// cleared first so that SelectPortrait can set them again.
	/// </summary>
	protected override void OnWindowOpened()
	{
		standingBuffTooltipDiplomacy.SetTrait(Trait.None, null);
		standingBuffTooltipMarriage.SetTrait(Trait.None, null);
		standingBuffTooltipBribes.SetTrait(Trait.None, null);
		churchDonationBuffTooltip.SetTrait(Trait.None, null);

		foreach (InfluencePoint point in allInfluencePoints)
		{
			Destroy(point.gameObject);
		}
		allInfluencePoints.Clear();
		if (ced1.influences[currentSelectedID].diplomacyPoints > 0)
		{
			for (int i = 0; i < ced1.influences[currentSelectedID].diplomacyPoints; i++)
			{
				GameObject p = Instantiate(diplomacyPointPrefab, diplomacyPointsParent);
				InfluencePoint point = p.GetComponent<InfluencePoint>();
				allInfluencePoints.Add(point);
			}
		}
		else
		{
			for (int i = 0; i < ced1.diplomacyPoints; i++)
			{
				GameObject p = Instantiate(diplomacyPointPrefab, diplomacyPointsParent);
				InfluencePoint point = p.GetComponent<InfluencePoint>();
				point.index = i;

				point.onClickedDelegate += OnPointClicked;

				allInfluencePoints.Add(point);
			}
		}


	}

	/// <summary>
	/// A point's index is zero-based, so clicking point i places i + 1 points.
	/// </summary>
	void OnPointClicked(InfluencePoint point)
	{
		Debug.Log("Clicked");
		SetDiplomacyPoints(point.index + 1);
	}

	protected override void OnUpdate()
	{
	}

	protected override void OnWindowClosed()
	{
	}
}
