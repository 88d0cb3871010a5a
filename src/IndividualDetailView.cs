/*
 * Shows one person's details in a window (portrait, name with age or death mark, location, family
 * relation, heir status, traits, captain and diplomacy points) and decides which job, marriage and
 * heir buttons are visible and usable. Init stores the person and mode flags and opens the window.
 * OnWindowOpened and OnUpdate both rebuild every widget through UpdateWithData. The job and
 * marriage side panels are opened from here, and each calls Init again after acting so this view
 * refreshes. Closing clears the person and the UI's current selection and closes both side panels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IndividualDetailView : WindowController
{
	/// <summary>
	/// Person on display. Init and UpdateWithData set it, every button handler reads it, and
	/// OnWindowClosed clears it.
	/// </summary>
	private Individual individual;

	[Header("general stuff")]
	public Text nameText;

	public LocalizedText locationLoca;

	public Text locationText;

	public Text relationToPaterfamilias;

	public RawImage portrait;

	public Image deadIllIcon;

	public Image pregnantIcon;

	public Image heirIcon;

	public FactionCrestAndFamilyIcon factionCrestAndFamilyIcon;

	public FactionCrestAndFamilyIcon spouseFctionCrestAndFamilyIcon;

	public TooltipTrigger tooltipDeadIll;

	public TooltipTrigger tooltipHeir;

	public GameObject helpObject;

	[Header("traits")]
	public GameObject traitObject;

	public Text trait1Text;

	public Text trait2Text;

	[Header("marriage")]
	public MarriageList marriageScreen;

	public GameObject hasSpouse;

	public RawImage spousePortrait;

	public GameObject decideForSpouse;

	[Header("jobs")]
	public Text jobText;

	public StyledButton openFamilyTreeButton;

	public StyledButton setAsCaptian;

	public StyledButton setAsAgent;

	public StyledButton setAsMayorCandidate;

	public StyledButton searchForSpouse;

	public TooltipTrigger searchForSpouseTrigger;

	public StyledButton recallFromJob;

	public StyledButton setAsHeir;

	public JobList jobScreen;

	public GameObject setAsAgentHighlight;

	public GameObject setAsCaptainHighlight;

	public GameObject marriageHighlight;

	[Header("diplomacy- and captain- points")]
	public GameObject allPoints;

	public Sprite filledCannon;

	public Sprite emptyCannon;

	public Sprite filledShield;

	public Sprite emptyShield;

	public Sprite filledScroll;

	public Sprite emptyScoll;

	/// <summary>
	/// UpdateWithData indexes six entries in each array. Captain icons alternate: shield at even
	/// indices, cannon at odd ones.
	/// </summary>
	public Image[] captainPointIcons;

	public Image[] diplomacyPointIcons;

	[Header("Tutorial")]
	public bool tutorialActive;

	public bool canBeCaptain;

	public bool canBeAgent;

	public bool canBeMayor;

	public bool canMarry;

	public bool canRecallFromJob;

	public bool canBeHeir;

	private bool highlightCaptain;

	private bool highlightAgent;

	private bool highlightMarry;

	/// <summary>
	/// When true, the view shows a marriage candidate: only the decide-for-spouse control can
	/// appear, and the player-family button rules are skipped.
	/// </summary>
	private bool possibleSpouseMode;

	private bool modeForCouncilGame;

	/// <summary>
	/// Keeps towns whose council waits on the player and that have no mayor candidate yet. JobList
	/// uses the same filter for its mayor-candidate list, so an empty result here means that list
	/// would be empty too.
	/// </summary>
	private List<Town> GetAllTownsPlayerCanSendMAyorCandidateTo()
	{
		List<Town> list = new List<Town>();
		foreach (Town value in TownManager.instance.townIDs.Values)
		{
			if (value.Council.waitForPlayerAction > 0 && value.mayorCandidate == null)
			{
				list.Add(value);
			}
		}
		return list;
	}

	/// <summary>
	/// Fields are stored before ShowWindow so the rebuild on opening reads them. The defaults reset
	/// both modes, so a plain Init shows the normal view.
	/// </summary>
	public void Init(Individual _individual, bool possibleSpouseMode = false, bool modeForCouncilGame = false, bool ignoreCloseDropDown = false)
	{
		individual = _individual;
		this.possibleSpouseMode = possibleSpouseMode;
		this.modeForCouncilGame = modeForCouncilGame;
		ShowWindow(ignoreCloseDropDown);
	}

	public void SearchSpouse()
	{
		// Only one side panel is open at a time: the job list closes before the marriage list
		// opens, and ShowJobs does the reverse.
		if (jobScreen.IsOpen)
		{
			jobScreen.CloseWindow();
		}
		marriageScreen.ShowListFor(individual);
	}

	public void ChooseSpouse()
	{
		// The person shown here is passed as the chosen partner; the marriage list keeps the
		// person it was opened for.
		marriageScreen.ChooseSpouse(individual);
	}

	public void ViewSpouse()
	{
		SoundManager.instance.PlaySound("UI_click_button");
		// Re-inits with default modes, so viewing a spouse from the candidate view leaves
		// possible-spouse mode.
		Init(individual.spouse);
	}

	public void ShowJobs(int mode)
	{
		SoundManager.instance.PlaySound("UI_click_button");
		if (marriageScreen.IsOpen)
		{
			marriageScreen.CloseWindow();
		}
		jobScreen.ShowList(individual, (Jobmode)mode, this);
	}

	public void RecallFromJob()
	{
		SoundManager.instance.PlaySound("UI_click_button");
		// The view refreshes only when the recall reports success.
		if (individual.RecallFromJob())
		{
			Init(individual);
		}
	}

	public void FocusInTree()
	{
		// If the trading-routes window is open, it is asked to close first and the tree focus runs
		// as its callback.
		if (GameController.instance.ui.tradingRoutesController.IsOpen)
		{
			GameController.instance.ui.tradingRoutesController.RequestCloseWithCallback(FocusIndividualInTree);
		}
		else
		{
			FocusIndividualInTree();
		}
	}

	private void FocusIndividualInTree()
	{
		individual.FocusInFamilyTree(true);
	}

	public void SetAsHeir()
	{
		SoundManager.instance.PlaySound("UI_click_button");
		// Sets the heir without rebuilding this view; the heir icon changes on the next rebuild.
		GameController.instance.playerFamily.heir = individual;
	}

	public void SetAgentHiglight(bool active)
	{
		setAsAgentHighlight.SetActive(active);
		highlightAgent = active;
	}

	public void SetCaptainHiglight(bool active)
	{
		setAsCaptainHighlight.SetActive(active);
		highlightCaptain = active;
	}

	public void MarriageHighlight(bool acitve)
	{
		marriageHighlight.SetActive(acitve);
		highlightMarry = acitve;
	}

	/// <summary>
	/// Rebuilds in a fixed order: reset tooltips and enable all buttons, fill in personal details,
	/// set visibility by family, switch every button off, re-enable those the person qualifies for,
	/// then apply battle, tutorial and agent-cooldown overrides. Later steps override earlier ones,
	/// so moving a block changes what appears. A null person does nothing.
	/// </summary>
	private void UpdateWithData(Individual _individual, bool possibleSpouseMode = false, bool modeForCouncilGame = false)
	{
		if (!(_individual == null))
		{
			// Tooltips go back to their defaults each rebuild, because later steps may replace
			// them with not-available or cooldown texts.
			openFamilyTreeButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_open_family_tree");
			setAsCaptian.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_set_as_captain");
			setAsAgent.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_set_as_agent");
			setAsMayorCandidate.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_set_as_mayor");
			recallFromJob.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_profession_recall");
			searchForSpouse.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_marry");
			setAsHeir.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_set_as_heir");
			openFamilyTreeButton.SetActive(active: true);
			setAsCaptian.SetActive(active: true);
			setAsAgent.SetActive(active: true);
			setAsMayorCandidate.SetActive(active: true);
			recallFromJob.SetActive(active: true);
			searchForSpouse.SetActive(active: true);
			setAsHeir.SetActive(active: true);
			individual = _individual;
			// Publishes the person as the UI's current selection; OnWindowClosed clears it again.
			GameController.instance.ui.currentSelectedIndividual = individual;
			base.gameObject.SetActive(value: true);
			MissionManager.instance.OnMissionEvent(new MissionEventOpenIndividualView(openIndividualView: true));
			portrait.texture = GameController.GetPortraitForIndividual(individual);
			nameText.text = individual.CompleteName;
			helpObject.SetActive(value: true);
			factionCrestAndFamilyIcon.InitForPerson(individual);
			// The illness icon is set first. A dead person overwrites it below with the death
			// icon, so death wins when both apply.
			deadIllIcon.enabled = false;
			if (individual.illnessDuration > 0)
			{
				deadIllIcon.enabled = true;
				deadIllIcon.sprite = SpriteManager.instance.illIcon;
				tooltipDeadIll.SetNewKey("id_glossary_mortallyill");
			}
			if (individual.dead)
			{
				nameText.text += ", †";
				deadIllIcon.enabled = true;
				deadIllIcon.sprite = SpriteManager.instance.deadIcon;
				locationLoca.SetNewKey("id_buriedin");
				locationText.text = LocalizationManager.instance.GetLocalizedValue(individual.family.homeTownName);
				tooltipDeadIll.SetNewKey("id_glossary_death");
				// Side panels close for the dead. The marriage list stays open only in
				// possible-spouse mode.
				if (marriageScreen.IsOpen && !possibleSpouseMode)
				{
					marriageScreen.CloseWindow();
				}
				if (jobScreen.IsOpen)
				{
					jobScreen.CloseWindow();
				}
			}
			else
			{
				// People without a family get no age suffix.
				if (individual.family != null)
				{
					nameText.text = nameText.text + ", ";
					// Age counts months. For example, 30 shows as 2 (integer 30/12), and 7 shows
					// as 7 plus the month abbreviation.
					if (individual.age > 11)
					{
						nameText.text += individual.age / 12;
					}
					else
					{
						nameText.text = nameText.text + individual.age + " ";
						nameText.text += LocalizationManager.instance.GetLocalizedValue("id_month_abb");
					}
				}
				locationLoca.SetNewKey("id_whereabouts");
				locationText.text = individual.currentLocation.LocationName;
			}
			pregnantIcon.enabled = false;
			if (individual.pregnant > 0)
			{
				pregnantIcon.enabled = true;
				pregnantIcon.sprite = SpriteManager.instance.pregnantIcon;
			}
			heirIcon.enabled = false;
			jobText.enabled = true;
			jobText.text = LocalizationManager.instance.GetLocalizedValue(individual.GetProfessionLocaKey());
			// Heir and relation lines apply only to the player's family; anyone else gets one
			// fixed text.
			if (individual.family == GameController.instance.playerFamily)
			{
				if (individual.family.GetCurrentHeir() == individual)
				{
					heirIcon.enabled = true;
					heirIcon.sprite = SpriteManager.instance.heirIcon;
					if (individual.male)
					{
						tooltipHeir.SetNewKey("id_family_heir_male");
					}
					else
					{
						tooltipHeir.SetNewKey("id_family_heir_female");
					}
				}
				relationToPaterfamilias.enabled = true;
				if (individual == individual.family.paterfamilias)
				{
					if (individual.male)
					{
						relationToPaterfamilias.text = LocalizationManager.instance.GetLocalizedValue("id_ui_paterfamilias");
					}
					else
					{
						relationToPaterfamilias.text = LocalizationManager.instance.GetLocalizedValue("id_ui_materfamilias");
					}
					// A head of family with no heir gets the no-heir icon in the heir slot.
					if (individual.family.GetCurrentHeir() == null)
					{
						heirIcon.enabled = true;
						heirIcon.sprite = SpriteManager.instance.noHeirIcon;
						tooltipHeir.SetNewKey("id_tooltip_no_heir");
					}
				}
				else
				{
					// Joins three parts with spaces: the localized relationship of the head to
					// this person, a connecting text, and the head's name.
					relationToPaterfamilias.text = LocalizationManager.instance.GetLocalizedValue(individual.family.GetRelationshipLoca(individual.family.paterfamilias.GetRelationshipOf(individual)));
					relationToPaterfamilias.text = relationToPaterfamilias.text + " " + LocalizationManager.instance.GetLocalizedValue("id_ui_family_of");
					relationToPaterfamilias.text = relationToPaterfamilias.text + " " + individual.family.paterfamilias.name;
				}
			}
			else
			{
				relationToPaterfamilias.text = LocalizationManager.instance.GetLocalizedValue("id_family_not");
			}
			if (individual.IsAdult())
			{
				// Trait keys use the enum's number, e.g. a trait valued 3 reads id_trait_3 and
				// id_tooltip_trait_3. Minors show an underage text in both slots.
				trait1Text.text = LocalizationManager.instance.GetLocalizedValue("id_trait_" + (int)individual.firstTrait);
				trait2Text.text = LocalizationManager.instance.GetLocalizedValue("id_trait_" + (int)individual.secondTrait);
				trait1Text.GetComponent<TooltipTrigger>().SetNewKey("id_tooltip_trait_" + (int)individual.firstTrait);
				trait2Text.GetComponent<TooltipTrigger>().SetNewKey("id_tooltip_trait_" + (int)individual.secondTrait);
			}
			else
			{
				trait1Text.text = LocalizationManager.instance.GetLocalizedValue("id_characteristics_underage");
				trait2Text.text = LocalizationManager.instance.GetLocalizedValue("id_characteristics_underage");
				trait1Text.GetComponent<TooltipTrigger>().SetNewKey("id_tooltip_trait_underage");
				trait2Text.GetComponent<TooltipTrigger>().SetNewKey("id_tooltip_trait_underage");
			}
			// flag is true only for members of the player's family and controls whether the action
			// buttons exist on screen at all. Each StyledButton's own SetActive state is switched
			// off just below and re-enabled per button.
			bool flag = false;
			if (individual.family != null)
			{
				traitObject.SetActive(value: true);
				allPoints.SetActive(value: true);
				if (individual.family == GameController.instance.playerFamily)
				{
					flag = true;
				}
			}
			else
			{
				traitObject.SetActive(value: false);
				allPoints.SetActive(value: false);
			}
			setAsCaptian.gameObject.SetActive(flag);
			setAsAgent.gameObject.SetActive(flag);
			setAsMayorCandidate.gameObject.SetActive(flag);
			recallFromJob.gameObject.SetActive(flag);
			searchForSpouse.gameObject.SetActive(flag);
			setAsHeir.gameObject.SetActive(flag);
			// The tree button starts hidden; only the normal player-family branch may show it
			// again.
			openFamilyTreeButton.gameObject.SetActive(value: false);
			setAsCaptian.SetActive(active: false);
			setAsAgent.SetActive(active: false);
			setAsMayorCandidate.SetActive(active: false);
			recallFromJob.SetActive(active: false);
			searchForSpouse.SetActive(active: false);
			searchForSpouseTrigger.enabled = false;
			decideForSpouse.SetActive(value: false);
			if (possibleSpouseMode)
			{
				// In the candidate view, the choose control appears only for a living person with
				// neither a spouse nor a promised spouse.
				if (!individual.dead && individual.spouse == null && individual.promisedSpouse == null)
				{
					decideForSpouse.SetActive(value: true);
				}
				else
				{
					decideForSpouse.SetActive(value: false);
				}
			}
			else
			{
				hasSpouse.SetActive(value: false);
				if (individual.family != null && individual.family == GameController.instance.playerFamily)
				{
					setAsHeir.SetActive(active: false);
					// The tree button is hidden while the player is already in the family tree.
					if (GameController.instance.CurrentLocation != GameLocation.FamilyTree)
					{
						openFamilyTreeButton.gameObject.SetActive(value: true);
					}
					else
					{
						openFamilyTreeButton.gameObject.SetActive(value: false);
					}
					if (!individual.dead)
					{
						// Neither the head of family nor the current heir can be made heir.
						if (individual != individual.family.paterfamilias && GameController.instance.playerFamily.GetCurrentHeir() != individual)
						{
							setAsHeir.SetActive(active: true);
						}
						// Marriage search needs no living spouse and CanBeMarriedByPlayer. Minors
						// see the tooltip with an extra note but the button stays off. Adult women
						// get a different note depending on whether they head the family. People
						// the player can't marry off have the button hidden.
						if (individual.spouse == null || individual.spouse.dead)
						{
							searchForSpouseTrigger.enabled = true;
							if (GameController.instance.playerFamily.CanBeMarriedByPlayer(individual))
							{
								TooltipTrigger tooltipTrigger = searchForSpouseTrigger;
								tooltipTrigger.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_marry");
								if (individual.IsAdult())
								{
									searchForSpouse.SetActive(active: true);
									if (!individual.male)
									{
										if (individual.family != null && individual == individual.family.paterfamilias)
										{
											tooltipTrigger = searchForSpouseTrigger;
											tooltipTrigger.tooltipText = tooltipTrigger.tooltipText + "\n" + LocalizationManager.instance.GetLocalizedValue("id_ui_search_spouse_add3");
										}
										else
										{
											tooltipTrigger = searchForSpouseTrigger;
											tooltipTrigger.tooltipText = tooltipTrigger.tooltipText + "\n" + LocalizationManager.instance.GetLocalizedValue("id_ui_search_spouse_add2");
										}
									}
								}
								else
								{
									tooltipTrigger = searchForSpouseTrigger;
									tooltipTrigger.tooltipText = tooltipTrigger.tooltipText + "\n" + LocalizationManager.instance.GetLocalizedValue("id_ui_search_spouse_add1");
								}
							}
							else
							{
								searchForSpouse.gameObject.SetActive(value: false);
							}
						}
						// Runs for any spouse, living or dead: it hides the search button and
						// shows the spouse portrait. The crest appears only if the spouse has a
						// faction.
						if (individual.spouse != null)
						{
							searchForSpouse.gameObject.SetActive(value: false);
							hasSpouse.SetActive(value: true);
							spousePortrait.texture = GameController.GetPortraitForIndividual(individual.spouse);
							if (individual.spouse.faction != factions.none)
							{
								spouseFctionCrestAndFamilyIcon.InitForPerson(individual.spouse);
							}
						}
						if (individual.IsAdult())
						{
							// Adults who are not mayor may become captain or agent. The
							// mayor-candidate button also needs a town from
							// GetAllTownsPlayerCanSendMAyorCandidateTo; otherwise its tooltip says
							// none is available. Recall is offered only with a current job.
							if (individual.jobMode != Jobmode.mayor)
							{
								setAsCaptian.SetActive(active: true);
								setAsAgent.SetActive(active: true);
								if (GetAllTownsPlayerCanSendMAyorCandidateTo().Count > 0)
								{
									setAsMayorCandidate.SetActive(active: true);
									setAsMayorCandidate.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_ui_set_as_mayor");
								}
								else
								{
									setAsMayorCandidate.SetActive(active: false);
									setAsMayorCandidate.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_no_town_for_mayor_candidate");
								}
								if (individual.jobMode != Jobmode.none)
								{
									recallFromJob.SetActive(active: true);
								}
							}
						}
						else
						{
							// Minors show no points.
							allPoints.SetActive(value: false);
						}
					}
					else
					{
						// Dead family members show no points, job text or help.
						allPoints.SetActive(value: false);
						jobText.enabled = false;
						helpObject.SetActive(value: false);
					}
				}
			}
			// During council or ship battles, every action is disabled with a not-available
			// tooltip, whatever was enabled above.
			if (GameController.instance.CurrentLocation == GameLocation.Council || GameController.instance.CurrentLocation == GameLocation.ShipBattle)
			{
				openFamilyTreeButton.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_minigame_not_available");
				setAsCaptian.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_minigame_not_available");
				setAsAgent.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_minigame_not_available");
				setAsMayorCandidate.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_minigame_not_available");
				recallFromJob.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_minigame_not_available");
				searchForSpouse.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_minigame_not_available");
				setAsHeir.GetComponent<TooltipTrigger>().SetAndDisplayNewKey("id_tooltip_minigame_not_available");
				openFamilyTreeButton.SetActive(active: false);
				setAsCaptian.SetActive(active: false);
				setAsAgent.SetActive(active: false);
				setAsMayorCandidate.SetActive(active: false);
				recallFromJob.SetActive(active: false);
				searchForSpouse.SetActive(active: false);
				setAsHeir.SetActive(active: false);
			}
			// Tutorial flags override the visibility set earlier. Highlights show only on the
			// controlled player's head of family.
			if (tutorialActive)
			{
				setAsCaptian.gameObject.SetActive(canBeCaptain);
				setAsAgent.gameObject.SetActive(canBeAgent);
				setAsMayorCandidate.gameObject.SetActive(canBeMayor);
				recallFromJob.gameObject.SetActive(canRecallFromJob);
				searchForSpouse.gameObject.SetActive(canMarry);
				setAsHeir.gameObject.SetActive(canBeHeir);
				if (ScenarioManager.instance.currentScenario.HiglightAgentButton())
				{
					if (individual == GameController.instance.ControlledPlayer.GetComponent<Family>().paterfamilias)
					{
						setAsAgentHighlight.SetActive(value: true);
					}
					else
					{
						setAsAgentHighlight.SetActive(value: false);
					}
				}
				if (ScenarioManager.instance.currentScenario.HiglightCaptainButton())
				{
					if (individual == GameController.instance.ControlledPlayer.GetComponent<Family>().paterfamilias)
					{
						setAsCaptainHighlight.SetActive(value: true);
					}
					else
					{
						setAsCaptainHighlight.SetActive(value: false);
					}
				}
				if (ScenarioManager.instance.currentScenario.HiglightMarryButton())
				{
					if (individual == GameController.instance.ControlledPlayer.GetComponent<Family>().paterfamilias)
					{
						marriageHighlight.SetActive(value: true);
					}
					else
					{
						marriageHighlight.SetActive(value: false);
					}
				}
			}
			// Example: captainsPoints 3 fills shield, cannon, shield at indices 0 to 2 and leaves
			// cannon, shield, cannon empty at 3 to 5. Diplomacy uses scrolls the same way. Values
			// of 6 or more fill every slot.
			for (int i = 0; i < 6; i++)
			{
				if (individual.captainsPoints > i)
				{
					if (i % 2 == 0)
					{
						captainPointIcons[i].sprite = filledShield;
					}
					else
					{
						captainPointIcons[i].sprite = filledCannon;
					}
				}
				else if (i % 2 == 0)
				{
					captainPointIcons[i].sprite = emptyShield;
				}
				else
				{
					captainPointIcons[i].sprite = emptyCannon;
				}
				if (individual.diplomaticPoints > i)
				{
					diplomacyPointIcons[i].sprite = filledScroll;
				}
				else
				{
					diplomacyPointIcons[i].sprite = emptyScoll;
				}
			}
			// The agent cooldown is rounded to whole months, e.g. 1.6 becomes 2. While it is
			// positive, the agent button is off and its tooltip shows the months, using the
			// singular text for exactly 1. This runs after the battle and tutorial blocks, so it
			// applies there too.
			int numMonthsBeforeCanTakeJob = (int)Math.Round(individual.GetNumMonthsBeforeCanTakeJob(Jobmode.commercialAgent));
			if (numMonthsBeforeCanTakeJob > 0)
			{
				setAsAgent.SetActive(active: false);
				LocalizationDictionaryHelper localizationDictionaryHelper = new LocalizationDictionaryHelper();
				localizationDictionaryHelper.AddKeyForValue(numMonthsBeforeCanTakeJob);
				if (numMonthsBeforeCanTakeJob != 1)
				{
					setAsAgent.GetComponent<TooltipTrigger>().tooltipText = localizationDictionaryHelper.Replace("id_ui_set_as_agent_again");
				}
				else
				{
					setAsAgent.GetComponent<TooltipTrigger>().tooltipText = localizationDictionaryHelper.Replace("id_ui_set_as_agent_again_singular");
				}
				setAsAgent.GetComponent<TooltipTrigger>().UpdateText();
			}
			StatusBar.instance.dropDownList.SoftRefresh();
		}
	}

	protected override void OnInit()
	{
	}

	protected override void OnWindowOpened()
	{
		// Opening rebuilds the whole view from the stored person and modes.
		UpdateWithData(individual, possibleSpouseMode, modeForCouncilGame);
	}

	protected override void OnUpdate()
	{
		// Each update repeats the full rebuild, so changes to the person show without another
		// Init.
		UpdateWithData(individual, possibleSpouseMode, modeForCouncilGame);
	}

	protected override void OnWindowClosed()
	{
		// Clearing the person makes any later rebuild do nothing until Init runs again.
		individual = null;
		jobScreen.CloseWindow();
		marriageScreen.CloseWindow();
		GameController.instance.ui.currentSelectedIndividual = null;
	}
}
