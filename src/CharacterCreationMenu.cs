/*
 * Runs the character-creation window, where the player's founding character is edited in
 * GameController.instance.playerFamily. OnWindowOpened resets the traits, hides status-bar items
 * and rolls a random portrait and name. UI callbacks then change names, traits, crest, portrait
 * and sex, and each calls CalculateOutlines so outline images mark inputs that are still missing.
 * StartGame goes ahead only when both traits are chosen and both names are valid. It then writes
 * the choices into GameController, restores the hidden UI and starts either the tutorial scenario
 * or carrotScenario with the family tree open.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CharacterCreationMenu : WindowController
{
	[SerializeField]
	private InputField firstName;
    [SerializeField]
    private InputField lastName;
	[SerializeField]
	private Text completeName;

	/// <summary>
	/// Labels that SelectTrait points at the chosen positive and negative trait keys.
	/// </summary>
	public LocalizedText positiveTextField, negativeTextField;
	private Trait positiveTrait;
	private Trait negativeTrait;
	/// <summary>
	/// currentFractionIndex is cast to factions to choose the name lists and the crests.
	/// </summary>
	private int currentPortraitIndex;
    private int currentFractionIndex;
    private int currentFamilyCrest;

    /// <summary>
    /// Passed as inEditField so CalculateOutlines knows which name field the player is typing in.
    /// </summary>
    private const string firstNameField = "first";
    private const string lastNameField = "last";

    public RawImage portraitImage;

    [SerializeField]
    private FactionCrestAndFamilyIcon characterCrestPortrait;
    [SerializeField]
    private FactionCrestAndFamilyIcon characterCrestSelection;

    public Toggle tutorialToggle;
    public Toggle maleToggle;
    public Toggle startYear1450Toggle;

    public Image outlineFirstName;
	public Image outlineLastName;
	public Image outlinePositiveTrait;
	public Image outlineNegativeTrait;
	public StyledButton startGameButton;

    /// <summary>
    /// Set by SelectTrait and cleared in OnWindowOpened; StartGame needs both to be true.
    /// </summary>
    private bool positiveTraitSet;
    private bool negativeTraitSet;

    /// <summary>
    /// Index of the previous random pick, so the next roll can reject a repeat; -1 means no pick
    /// yet.
    /// </summary>
    private int lastRandomIndexFirstName = -1;
    private int lastRandomIndexLastName = -1;

    /// <summary>
    /// Cleared when the player types a first name and set again by RandomizeFirstName. ToggleMale
    /// rerolls the first name only while it is true.
    /// </summary>
    private bool shouldRandomizeNameOnSexChange = true;

    /// <summary>
    /// A name counts as missing when it is empty or starts or ends with a space. With onlyDisable
    /// true, outlines are only switched off for inputs that are now valid and never switched on, so
    /// randomizing or picking a trait clears hints without raising new ones. With onlyDisable
    /// false, both name outlines are set either way.
    /// </summary>
    public void CalculateOutlines (bool onlyDisable, string inEditField = "")
    {
        bool editingFirstName = inEditField == firstNameField;
        bool editingLastName = inEditField == lastNameField;

        bool firstNameNotEntered = firstName.text.Length == 0 || firstName.text.StartsWith(" ") || firstName.text.EndsWith(" ");
        if (editingFirstName)
        {
            // While this field is being edited, a full field also counts as missing: with a
            // characterLimit of 12, the outline shows once 12 characters are typed.
            firstNameNotEntered = firstNameNotEntered || firstName.text.Length == firstName.characterLimit;
        }

        bool lastNameNotEntered = lastName.text.Length == 0 || lastName.text.StartsWith(" ") || lastName.text.EndsWith(" ");
        if (editingLastName)
        {
            lastNameNotEntered = lastNameNotEntered || lastName.text.Length == lastName.characterLimit;
        }

        bool positiveTraitNotSet = !positiveTraitSet;
        bool negativeTraitNotSet = !negativeTraitSet;

        if (onlyDisable)
        {
            if (!firstNameNotEntered)
            {
                outlineFirstName.enabled = firstNameNotEntered;
            }
            if (!lastNameNotEntered)
            {
                outlineLastName.enabled = lastNameNotEntered;
            }
            if (!positiveTraitNotSet)
            {
                outlinePositiveTrait.enabled = positiveTraitNotSet;
            }
            if (!negativeTraitNotSet)
            {
                outlineNegativeTrait.enabled = negativeTraitNotSet;
            }
        }
        else
        {
            outlineFirstName.enabled = firstNameNotEntered;
            outlineLastName.enabled = lastNameNotEntered;
            // Trait outlines are left alone while a name is being typed and are refreshed only on
            // calls without an edit field.
            if (!editingFirstName && !editingLastName)
            {
                outlinePositiveTrait.enabled = positiveTraitNotSet;
                outlineNegativeTrait.enabled = negativeTraitNotSet;
            }
        }
    }

	/// <summary>
	/// The check repeats the name rules of CalculateOutlines but without characterLimit. On
	/// failure, CalculateOutlines(false) shows every missing input and nothing else changes.
	/// </summary>
	public void StartGame()
    {
        if (positiveTraitSet && negativeTraitSet && firstName.text.Length > 0 && lastName.text.Length > 0 && !firstName.text.StartsWith(" ") && !firstName.text.EndsWith(" ") && !lastName.text.StartsWith(" ") && !lastName.text.EndsWith(" "))
        {
        }
        else
        {
			CalculateOutlines(false);
			return;
        }
        

        // Undoes the preventEvents flag that OnWindowOpened set.
        GameController.instance.preventEvents = false;

        GameController.instance.playerFamily.paterfamilias.name = firstName.text;
        GameController.instance.playerFamily.familyName = lastName.text;
        GameController.instance.playerFamily.paterfamilias.firstTrait = positiveTrait;
        GameController.instance.playerFamily.paterfamilias.secondTrait = negativeTrait;
        GameController.instance.playerFamily.paterfamilias.faction = (factions)currentFractionIndex;
        GameController.instance.startCharacter = GameController.instance.playerFamily.paterfamilias;

        // A female founder also gets a pregnancy check timer and an infertility age drawn from the
        // FamilyConfig ranges.
        FamilyConfig config = GameController.instance.familyConfig;
        if (!GameController.instance.playerFamily.paterfamilias.male)
        {
            GameController.instance.playerFamily.paterfamilias.durationUntilPregnancyCheck = config.pregnancyPauseCheck.GetRandom(true);
            GameController.instance.playerFamily.paterfamilias.infertilityAge = config.maximumPregnancyAge.GetRandom(true);
        }

        // Refreshes the crest tooltips of the controlled player's convoys once the family data
        // above has been written.
        foreach (Convoy convoy in GameController.instance.allConvoys)
        {
            if (convoy.owner == GameController.instance.ControlledPlayer)
            {
                convoy.RefreshCrestTooltip();
            }
        }

        // Shows again the UI elements that OnWindowOpened hid.
        CloseWindow();
        GameController.instance.ui.dropDownList.gameObject.SetActive(true);
        StatusBar.instance.itemsInvisibleInCharacterCreationScreen.SetActive(true);
        StatusBar.instance.missionButton.gameObject.GetComponent<StyledButton>().SetActive(true);
        StatusBar.instance.missionButton.gameObject.GetComponent<MissionButton>().OnMissionAdded();

        // An unchecked 1450 toggle starts the game through StartIn1500 instead.
        if (!startYear1450Toggle.isOn)
        {
            GameController.instance.StartIn1500();

        }

        // The tutorial sets up its own camera. The other branch opens the family tree, sets up
        // faction councils and focuses the camera on the home town.
        if (tutorialToggle.isOn)
        {
            ScenarioManager.instance.StartScenario(ScenarioManager.instance.container.tutorialScenario);
            CameraController.instance.InitCameraForTutorial();
        }
        else
        {
            ScenarioManager.instance.StartScenario(ScenarioManager.instance.container.carrotScenario);
            StatusBar.instance.familyTreeWorldMapParent.SetActive(true);
            StatusBar.instance.editTradeRoutesButton.gameObject.SetActive(true);
            Individual newChara = GameController.instance.playerFamily.paterfamilias;
            Individual spouse = new Individual(!newChara.male, newChara.currentLocation, null, null, false, newChara.faction);

			GameController.instance.ui.familyTree.playerParentsFrame.SetPlayerClickable();
			GameController.instance.ui.familyTree.playerParentsFrame.SetHighlightPlayer(false);
			GameController.instance.ui.familyTree.ActivateFamilyTree();

            GameController.instance.InitialSetupFactionCouncils();
            GameController.instance.ui.ToggleFamilyTree();
            CameraController.instance.FocusTradeRouteTown(GameController.instance.playerFamily.hometown);
        }
    }

	/// <summary>
	/// Rolls an index into the faction's male or female first-name list, by the founder's current
	/// sex, and rolls again while it equals the previous pick.
	/// </summary>
	public void RandomizeFirstName()
    {
        int selector;
        do
        {
            if (GameController.instance.playerFamily.paterfamilias.male)
			{
				selector = UnityEngine.Random.Range(0, GameController.instance.firstMaleNamesForFaction[(factions)currentFractionIndex].Count);
			}
			else
			{
				selector = UnityEngine.Random.Range(0, GameController.instance.firstFemaleNamesForFaction[(factions)currentFractionIndex].Count);
			}
        }
        while (selector == lastRandomIndexFirstName);
        lastRandomIndexFirstName = selector;
        
            if (GameController.instance.playerFamily.paterfamilias.male)
            {
                firstName.text = GameController.instance.firstMaleNamesForFaction[(factions)currentFractionIndex][selector];
            }
            else
            {
                firstName.text = GameController.instance.firstFemaleNamesForFaction[(factions)currentFractionIndex][selector];
            }
            // This comes after the text is assigned, so the flag still ends true even if that
            // change runs OnFirstNameChanged.
            shouldRandomizeNameOnSexChange = true;
        UpdateName();
	}

    /// <summary>
    /// A typed first name stops ToggleMale from replacing it.
    /// </summary>
    public void OnFirstNameChanged()
    {
        shouldRandomizeNameOnSexChange = false;
        CalculateOutlines(false, firstNameField);
    }

    public void OnLastNameChanged()
    {
        CalculateOutlines(false, lastNameField);
    }

    /// <summary>
    /// Last names depend only on the faction, and rolls repeat the same way as for first names.
    /// </summary>
    public void RandomizeLastName()
    {
        int selector;
        do
        {
            selector = UnityEngine.Random.Range(0, GameController.instance.lastNamesForFaction[(factions)currentFractionIndex].Count);
        }
        while (selector == lastRandomIndexLastName);
        lastRandomIndexLastName = selector;
        lastName.text = GameController.instance.lastNamesForFaction[(factions)currentFractionIndex][selector];
            UpdateName();
	}

    /// <summary>
    /// Called with onlyDisable true, so filled-in names clear their outlines without raising any
    /// others.
    /// </summary>
    public void UpdateName()
    {
        completeName.text = firstName.text + " " + lastName.text;
        CalculateOutlines(true);
    }

	/// <summary>
	/// Traits are paired as an even value 2k (positive) and 2k+1 (negative). For example, positive
	/// trait 2 is refused while negative trait 3 is chosen, and the reverse also holds. A refused
	/// pick changes nothing but still plays the sound.
	/// </summary>
	public void SelectTrait(Trait _trait)
    {
        SoundManager.instance.PlaySound("UI_change_tab");

        if ((int)_trait % 2 == 0)
        {
            if ((int)negativeTrait != (int)_trait + 1)
            {
                positiveTraitSet = true;
                positiveTrait = _trait;
                this.positiveTextField.SetNewKey("id_trait_" + (int)_trait);
            }
        }
        else
        {
            if ((int)positiveTrait != (int)_trait - 1)
            {
                negativeTraitSet = true;
                negativeTrait = _trait;
                this.negativeTextField.SetNewKey("id_trait_" + (int)_trait);
            }
        }

        CalculateOutlines(true);
    }


    [SerializeField]
    private GameObject characterCreationShip;

    /// <summary>
    /// Calls SetCrest with no index, then rebuilds both crest views for the current faction.
    /// </summary>
    public void RandomizeFamilyCrest()
    {
        FindObjectOfType<GameController>().SetCrest();

        this.characterCrestPortrait.InitFor((factions)(currentFractionIndex), GameController.instance.playerFamily, true, (factions) (currentFractionIndex), true, true, false);
        this.characterCrestSelection.InitFor((factions)(currentFractionIndex), GameController.instance.playerFamily, true, (factions)(currentFractionIndex), true, true, false);
    }

    /// <summary>
    /// Wraps the crest index within 0 to 19: stepping -1 from 0 gives 19, and stepping +1 from 19
    /// gives 20 % 20 = 0.
    /// </summary>
    public void ChangeFamilyCrest(int _change)
    {
        SoundManager.instance.PlaySound("UI_click_button");

        currentFamilyCrest += _change;
        if (currentFamilyCrest < 0)
        {
            currentFamilyCrest = 19;
        }
        currentFamilyCrest = currentFamilyCrest % 20;

        FindObjectOfType<GameController>().SetCrest(currentFamilyCrest);

        this.characterCrestPortrait.InitFor((factions)(currentFractionIndex), GameController.instance.playerFamily, true, (factions)(currentFractionIndex), true, true, false);
        this.characterCrestSelection.InitFor((factions)(currentFractionIndex), GameController.instance.playerFamily, true, (factions)(currentFractionIndex), true, true, false);
    }

	/// <summary>
	/// Adding 10 before the modulo keeps the index in 0 to 9 for steps down to -10: 0 with -1 gives
	/// 9 % 10 = 9, and 9 with +1 gives 20 % 10 = 0. A change of 0 reapplies the current index and
	/// so refreshes the portrait texture.
	/// </summary>
	public void ChangePortraitIndex(int _change)
    {
        SoundManager.instance.PlaySound("UI_click_button");

        currentPortraitIndex += _change + 10;
        currentPortraitIndex = currentPortraitIndex % 10;

        GameController.instance.playerFamily.paterfamilias.portraitID = currentPortraitIndex;
        portraitImage.texture = GameController.GetPortraitForIndividual(GameController.instance.playerFamily.paterfamilias);
    }

    /// <summary>
    /// Acts only when the toggle differs from the stored sex. The portrait is then reloaded for the
    /// new sex, and the first name is rerolled from the matching list unless the player has typed
    /// one.
    /// </summary>
    public void ToggleMale()
    {
        SoundManager.instance.PlaySound("UI_change_tab");

        if(GameController.instance.playerFamily.paterfamilias.male != maleToggle.isOn)
        {
            GameController.instance.playerFamily.paterfamilias.male = maleToggle.isOn;
            ChangePortraitIndex(0);
            if (shouldRandomizeNameOnSexChange)
            {
                RandomizeFirstName();
            }
        }
    }

    protected override void OnInit()
    {
        //NOP
    }

    /// <summary>
    /// The portrait index is chosen before ChangePortraitIndex(0) applies it, and names are rolled
    /// before the outlines are switched off, so the window opens with no hints shown.
    /// </summary>
    protected override void OnWindowOpened()
    {
        positiveTrait = Trait.None;
        negativeTrait = Trait.None;
        positiveTraitSet = false;
        negativeTraitSet = false;

        GameController.instance.preventEvents = true;
        StatusBar.instance.familyTreeWorldMapParent.SetActive(false);
        StatusBar.instance.editTradeRoutesButton.gameObject.SetActive(false);
        GameController.instance.ui.dropDownList.gameObject.SetActive(false);
        StatusBar.instance.missionButton.gameObject.GetComponent<StyledButton>().SetActive(false);
        StatusBar.instance.itemsInvisibleInCharacterCreationScreen.SetActive(false);
        // Random.Range(0, 10) gives a value from 0 to 9.
        currentPortraitIndex = UnityEngine.Random.Range(0, 10);
        ChangePortraitIndex(0);
        RandomizeFirstName();
        RandomizeLastName();
        UpdateName();

        // Deactivate outline on char creation start
        outlineFirstName.enabled = false;
        outlineLastName.enabled = false;
        outlinePositiveTrait.enabled = false;
        outlineNegativeTrait.enabled = false;

        // Resets the toggles to a male founder and the 1450 start.
        maleToggle.isOn = true;
        startYear1450Toggle.isOn = true;
        characterCrestPortrait.InitFor(factions.hanse, GameController.instance.playerFamily, true, factions.hanse, true, true, false);
        this.characterCrestSelection.InitFor((factions)(currentFractionIndex), GameController.instance.playerFamily, true, (factions)(currentFractionIndex), true, true, false);

        currentFractionIndex = 0;
    }

    protected override void OnUpdate()
    {
        //NOP
    }

    protected override void OnWindowClosed()
    {
        //NOP
    }
}
