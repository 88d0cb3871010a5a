/*
 * Runs a three-tab settings window: tab 0 is graphics, tab 1 is audio and tab 2 holds controls and
 * misc. Graphic edits hit the screen at once, and audio edits are previewed through SoundManager.
 * Control and misc edits stay in this class's fields until Apply. Any edit shows that tab's Apply
 * and Discard buttons. Apply writes that tab's values and then saves through IOManager. Discard
 * reloads the tab from IOManager or SoundManager and redraws it, which hides the buttons again.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;


public class OptionsMenuController : WindowController {
	[Header("Game Settings")]

	[Header("Graphic Settings")]
	[SerializeField] private Text currentResolutionText;
	[SerializeField] private Transform screenResolutionItemContainer;
	[SerializeField] private GameObject screenResolutionItemPrefab;
	[SerializeField] private Toggle fullscreenToggle;
	[SerializeField] private Toggle runInBackgroundToggle;

	[Header("Audio Settings")]
	[SerializeField] private AudioMixer audioMixer;
	[SerializeField] private Toggle masterMuteToggle;
	[SerializeField] private Slider masterVolumeSlider;
	[SerializeField] private Toggle uiMuteToggle;
	[SerializeField] private Slider uiVolumeSlider;
	[SerializeField] private Toggle ambientMuteToggle;
	[SerializeField] private Slider ambientVolumeSlider;
	[SerializeField] private Toggle musicMuteToggle;
	[SerializeField] private Slider musicVolumeSlider;

	[SerializeField] private StyledButton applyGraphicsButton;
	[SerializeField] private StyledButton discardGraphicsButton;

	[SerializeField] private Toggle vsyncToggle;
	[SerializeField] private Toggle[] qualityToggles;

	[SerializeField] private StyledButton applyAudioButton;
	[SerializeField] private StyledButton discardAudioButton;

	[SerializeField] private Slider zoomSensitivity;
	[SerializeField] private Slider horizontalSensitivity;
	[SerializeField] private Slider verticalSensitivity;
	[SerializeField] private StyledButton applyControlsButton;
	[SerializeField] private StyledButton discardControlsButton;
	[SerializeField] private Toggle uiAutosaveToggle;
	[SerializeField] private Toggle uiAutosaveBattleToggle;
	[SerializeField] private Toggle uiAutosaveMayorGameToggle;

	[SerializeField] private Toggle languageGermanToggle;
	[SerializeField] private Toggle languageEnglishToggle;

	[SerializeField] private Toggle openHintWindow;
	[SerializeField] private InputField autosaveInput;

	[SerializeField] private Toggle pauseWhenTownMenuOpenedToggle;
	[SerializeField] private Toggle pauseWhenShipDockedToggle;
	[SerializeField] private Toggle unpauseWhenShipMovedAlwaysToggle;
	[SerializeField] private Toggle unpauseWhenShipMovedNoUserPauseToggle;
	[SerializeField] private Toggle unpauseWhenTownMenuClosedAlwaysToggle;
	[SerializeField] private Toggle unpauseWhenTownMenuClosedNoPauseToggle;
	[SerializeField] private Toggle unpauseWhenTownMenuClosedNoUserPauseToggle;

	[Header("Control Settings")]
	private SoundManager.SoundSettings soundSettings;

	private List<GameObject> resolutionObjects = new List<GameObject>();
	/// <summary>
	/// List element for the chosen screen mode. While it is null, graphic changes use
	/// Screen.currentResolution instead.
	/// </summary>
	private GraphicsListElement currentResolution;
	/// <summary>
	/// Frames left before Update selects currentResolution. UpdateGraphicSettingsUI sets it to 5
	/// when it finds a matching mode.
	/// </summary>
	private int numUpdatesUntilSelection;

	/// <summary>
	/// 1 means German and 2 means English, as UpdateLanguageToggles maps them.
	/// </summary>
	private int selectedLanguage;
	private bool ignoreLanguageToggleChange;

	// Gameplay-related settings
	private bool pauseWhenShipDocks;
	private bool pauseWhenTownMenuOpened;
	private IOManager.UnpauseShipMovement unpauseShipMovement;
	private IOManager.UnpauseTownMenuClose unpauseTownMenuClose;

	private bool ignorePauseToggleChange;

	public OptionsMenuController() {
		
	}
	
	protected override void OnInit() {
		// Subscribed once here. Both events refresh the given tab from stored settings.
		tabController.OnTabSelected += OnTabSelected;
		tabController.OnTabUpdate += OnUpdateTab;
	}

	protected override void OnWindowOpened() {
		// Cleared so the rebuild below does not keep an element from an earlier opening.
		currentResolution = null;

		UpdateGraphicSettingsUI();
		UpdateAudioSettingsUI();

		// Loads the values first so the toggles below show IOManager's state, not edits left from
		// the last opening.
		InitMiscSettings();
		UpdateMiscSettingsUI();
	}
	
	protected override void OnUpdate() {

    }

	protected override void OnWindowClosed() {
		// On close, audio is handed to DiscardSettingChanges, the same call the audio Discard
		// button makes.
		SoundManager.instance.DiscardSettingChanges();
	}

	private void InitMiscSettings() {
		selectedLanguage = LocalizationManager.instance.CurrentLanguage;
		pauseWhenShipDocks = IOManager.instance.pauseWhenShipDocks;
		pauseWhenTownMenuOpened = IOManager.instance.pauseWhenTownMenuOpen;
		unpauseShipMovement = IOManager.instance.unpauseShipMovement;
		unpauseTownMenuClose = IOManager.instance.unpauseTownMenuClose;
	}

	public void OnApplyButtonClick() {
		switch(tabController.CurrentTab) {
			// graphic settings tab selected
			case 0:
				// Graphic edits took effect as they were made, so this case only hides the buttons
				// before the save below.
				applyGraphicsButton.SetActive(false);
				discardGraphicsButton.SetActive(false);
				break;

			// audio settings tab selected
			case 1:
				// apply all audio settings
				SoundManager.instance.ApplySettings(this.soundSettings);

				applyAudioButton.SetActive(false);
				discardAudioButton.SetActive(false);
				break;

			// control settings tab selected
			case 2:
				// assign setting values
				CameraManager.instance.zoomSensitivity = zoomSensitivity.value;
				CameraManager.instance.verticalSensitivity = verticalSensitivity.value;
				CameraManager.instance.horizontalSensitivity = horizontalSensitivity.value;

				// invalid autosave values are replaced by one minute
				int minutes = 1;
				try {
					minutes = int.Parse(autosaveInput.text);
				} catch (System.FormatException) {}
				if (minutes < 0) {
					minutes = 1;
				}
				IOManager.instance.minutesBetweenAutosaves = minutes;

				IOManager.instance.autosaveEnabled = uiAutosaveToggle.isOn;
				IOManager.instance.autosaveBattleEnabled = uiAutosaveBattleToggle.isOn;
				IOManager.instance.autosaveMayorGameEnabled = uiAutosaveMayorGameToggle.isOn;
                IOManager.instance.autoShowHints = openHintWindow.isOn;
                IOManager.instance.pauseWhenTownMenuOpen = pauseWhenTownMenuOpened;
				IOManager.instance.pauseWhenShipDocks = pauseWhenShipDocks;
				IOManager.instance.unpauseTownMenuClose = unpauseTownMenuClose;
				IOManager.instance.unpauseShipMovement = unpauseShipMovement;

				// The language is set before the notify, so listeners read the new value.
				LocalizationManager.instance.CurrentLanguage = selectedLanguage;
				LocalizationDictionaryHelper.NotifyLanguageChange();

				// correct autosaveInput visuals
				autosaveInput.text = minutes.ToString();

				// close Apply- and Discard button
				applyControlsButton.SetActive(false);
				discardControlsButton.SetActive(false);
				break;
		}
		// Runs for every tab index, not only the three handled cases.
		IOManager.instance.SaveSettings();
	}

	public void OnDiscardButtonClick() {
		switch (tabController.CurrentTab) {
			// graphic settings tab selected
			case 0:
				// set values to the ones already saved in configuration file
				Screen.SetResolution(IOManager.instance.resolutionWidth, 
					IOManager.instance.resolutionHeight, IOManager.instance.fullScreen,
					IOManager.instance.resolutionRefreshRate);

				Application.runInBackground = IOManager.instance.gameRunsInBackground;

				// update the UI
				UpdateGraphicSettingsUI();
				break;

			// audio settings tab selected
			case 1:
				// discard all audio setting changes
				SoundManager.instance.DiscardSettingChanges();

				UpdateAudioSettingsUI();
				break;

			// control settings tab selected
			case 2:
				// Reloads the pending values from IOManager, then redraws the toggles and sliders
				// from them.
				InitMiscSettings();
				UpdateMiscSettingsUI();
				break;
		}
	}

	/// <summary>
	/// This index scheme differs from the tab indices: 1 is audio, 2 is graphics and 3 is controls.
	/// Any other value only plays the sound.
	/// </summary>
	public void OnToggleChange(int _optionsMenuIndex) {
		SoundManager.instance.PlaySound("UI_close_element");
		switch (_optionsMenuIndex){
			case 1:
				// audio settings changed
				OnAudioSettingsValueChanged();
				break;
			case 2:
				// graphic settings changed
				OnGraphicsSettingsValueChanged();
				break;
			case 3:
				// control settings changed
				OnControlSettingsValueChanged();
				break;
		}
	}

	// audio settings have changed
	public void OnAudioSettingsValueChanged() {
		// set all audio settings accordingly
		this.soundSettings.masterMute = masterMuteToggle.isOn;
		this.soundSettings.ambientMute = ambientMuteToggle.isOn;
		this.soundSettings.UIMute = uiMuteToggle.isOn;
		this.soundSettings.musicMute = musicMuteToggle.isOn;

		this.soundSettings.masterVolume = masterVolumeSlider.value;
		this.soundSettings.ambientVolume = ambientVolumeSlider.value;
		this.soundSettings.UIVolume = uiVolumeSlider.value;
		this.soundSettings.musicVolume = musicVolumeSlider.value;

		// open Apply- and DiscardButton
		applyAudioButton.SetActive(true);
		discardAudioButton.SetActive(true);

		// preview settings
		SoundManager.instance.PreviewSettings(this.soundSettings);
	}

	public void OnGraphicsSettingsValueChanged() {
		Resolution resolution = Screen.currentResolution;
		if (this.currentResolution != null) {
			resolution = this.currentResolution.res;
		}

		Screen.SetResolution(resolution.width, resolution.height, fullscreenToggle.isOn, resolution.refreshRate);
		Application.runInBackground = runInBackgroundToggle.isOn;

		// The first toggle that is on wins, and its index is the quality level. If none is on, the
		// level stays. The true argument lets expensive changes be applied.
		for (int i = 0; i < qualityToggles.Length; i++) {
			if (!qualityToggles[i].isOn) {
				continue;
			}

			QualitySettings.SetQualityLevel(i, true);
			break;
		}

		// 1 waits for every vertical blank, and 0 turns vsync off.
		QualitySettings.vSyncCount = vsyncToggle.isOn ? 1 : 0;

		// update Apply- & DiscardButton
		applyGraphicsButton.SetActive(true);
		discardGraphicsButton.SetActive(true);
	}

	// control settings have changed
	public void OnControlSettingsValueChanged() {
		// show Apply- and Discard button
		applyControlsButton.SetActive(true);
		discardControlsButton.SetActive(true);
	}

	public void SetScreenResolution(GraphicsListElement listElement) {
		// The previous element is deselected before the new one becomes current. The mode is
		// applied at once, using the fullscreen toggle.
		if (this.currentResolution != null) {
			this.currentResolution.Deselect();
		}

		this.currentResolution = listElement;
		Screen.SetResolution(listElement.res.width, listElement.res.height, 
			fullscreenToggle.isOn, listElement.res.refreshRate);
		currentResolutionText.text = currentResolution.res.width.ToString() +
			" x " + currentResolution.res.height.ToString() +
			" @ " + currentResolution.res.refreshRate.ToString() + " Hz";

		// show Apply- and Discard button
		applyGraphicsButton.SetActive(true);
		discardGraphicsButton.SetActive(true);
	}


	/// <summary>
	/// An unknown index only logs. Each case reloads that tab's controls from current settings.
	/// </summary>
	private void OnTabSelected(int index) {
		switch (index) {
			case 0:
				UpdateGraphicSettingsUI();
				break;
			case 1:
				UpdateAudioSettingsUI();
				break;
			case 2:
				UpdateMiscSettingsUI();
				break;
			default:
				Debug.LogError("Index: " + index + " Unknown tab index!");
				break;
		}
	}

	/// <summary>
	/// Uses the same mapping as OnTabSelected, for the tab controller's update event.
	/// </summary>
	private void OnUpdateTab(int index) {
		switch (index) {
			case 0:
				UpdateGraphicSettingsUI();
				break;
			case 1:
				UpdateAudioSettingsUI();
				break;
			case 2:
				UpdateMiscSettingsUI();
				break;
			default:
				Debug.LogError("Index: " + index + " Unknown tab index!");
				break;
		}
	}

	private void UpdateGraphicSettingsUI() {
		// get resolutions and sort them
		List<Resolution> resolutions = new List<Resolution>();
		foreach(Resolution res in Screen.resolutions) {
			resolutions.Add(res);
		}
		// The list is sorted descending by width, then height, then refresh rate, so the largest
		// mode comes first. The comparer returns 0 only for two identical entries.
		resolutions.Sort((Resolution r1, Resolution r2) => {
			if(r1.width == r2.width) {
				if(r1.height == r2.height) {
					// same resolution, different refresh rate
					return r2.refreshRate.CompareTo(r1.refreshRate);
				}
				// different screen height for same width
				return r1.height > r2.height ? -1 : 1;
			}
			// different screen width
			return r1.width > r2.width ? -1 : 1;
		});
		// kill old resolution items
		foreach (GameObject o in this.resolutionObjects) {
			// Unity's Destroy is deferred until the end of the frame. The list is cleared right
			// away, so no old item is reused.
			Destroy(o);
		}
		this.resolutionObjects.Clear();
		this.currentResolution = null;

		// create resolution items
		foreach (Resolution resolution in resolutions) {
			GameObject obj = Instantiate(this.screenResolutionItemPrefab, this.screenResolutionItemContainer);
			this.resolutionObjects.Add(obj);

			GraphicsListElement res = obj.GetComponent<GraphicsListElement>();
			res.Init(this, resolution);
			// The first element that matches the screen's width, height and rate exactly becomes
			// current, and its Select call is delayed until Update.
			if (this.currentResolution == null) {
				if (resolution.width == Screen.currentResolution.width) {
					if (resolution.height == Screen.currentResolution.height) {
						if (resolution.refreshRate == Screen.currentResolution.refreshRate) {
							this.currentResolution = res;
							this.numUpdatesUntilSelection = 5;
						}
					}
				}
			}
		}

		this.runInBackgroundToggle.isOn = Application.runInBackground;
		this.fullscreenToggle.isOn = IOManager.instance.fullScreen;
		// The quality level is used as an index, so qualityToggles needs one toggle per level.
		this.qualityToggles[QualitySettings.GetQualityLevel()].isOn = true;
		this.vsyncToggle.isOn = QualitySettings.vSyncCount == 0 ? false : true;
		currentResolutionText.text = Screen.currentResolution.width.ToString() +
			" x " + Screen.currentResolution.height.ToString() +
			" @ " + Screen.currentResolution.refreshRate.ToString() + " Hz";

		// there are no changes -> disable Apply- & DiscardButton
		applyGraphicsButton.SetActive(false);
		discardGraphicsButton.SetActive(false);
	}

	// audio settings tab, update all menu UI elements
	private void UpdateAudioSettingsUI() {
		// get all audio settings
		SoundManager.SoundSettings settings = SoundManager.instance.GetCurrentSettings();

		// "get" all audio settings and set them as current setting
		this.masterMuteToggle.isOn = settings.masterMute;
		this.ambientMuteToggle.isOn = settings.ambientMute;
		this.uiMuteToggle.isOn = settings.UIMute;
		this.musicMuteToggle.isOn = settings.musicMute;

		this.masterVolumeSlider.value = settings.masterVolume;
		this.ambientVolumeSlider.value = settings.ambientVolume;
		this.uiVolumeSlider.value = settings.UIVolume;
		this.musicVolumeSlider.value = settings.musicVolume;

		// there are no changes -> disable Apply- & DiscardButton
		this.discardAudioButton.SetActive(false);
		this.applyAudioButton.SetActive(false);
	}

	public void OnLanguageSelected(int index) {
		// Set by UpdateLanguageToggles, whose isOn writes can raise the toggles' change events.
		// This guard drops those calls.
		if (ignoreLanguageToggleChange) {
			return;
		}

		selectedLanguage = index;
		UpdateLanguageToggles();
		OnControlSettingsValueChanged();
	}

	private void UpdateLanguageToggles() {
		ignoreLanguageToggleChange = true;
		// Example: 1 turns German on and English off. Any other value leaves both off.
		languageGermanToggle.isOn = (selectedLanguage == 1);
		languageEnglishToggle.isOn = (selectedLanguage == 2);
		ignoreLanguageToggleChange = false;
	}

	// pausing aka stopping time (ie. gameplay) is controlled by the IOManager
	// this method updates it's corresponding variables
	public void OnPauseToggleChange() {
		// True while UpdatePauseUnpauseToggles is writing, so its own toggle writes do not
		// re-enter here.
		if (ignorePauseToggleChange) {
			return;
		}

		pauseWhenShipDocks = pauseWhenShipDockedToggle.isOn;
		pauseWhenTownMenuOpened = pauseWhenTownMenuOpenedToggle.isOn;

		// The first checked toggle wins. With none checked, the result is Never.
		if (unpauseWhenShipMovedAlwaysToggle.isOn) {
			unpauseShipMovement = IOManager.UnpauseShipMovement.Always;
		} else if (unpauseWhenShipMovedNoUserPauseToggle.isOn) {
			unpauseShipMovement = IOManager.UnpauseShipMovement.NotAfterUserPaused;
		} else {
			unpauseShipMovement = IOManager.UnpauseShipMovement.Never;
		}

		// Handle town menu close pause / unpause
		if (unpauseWhenTownMenuClosedAlwaysToggle.isOn) {
			unpauseTownMenuClose = IOManager.UnpauseTownMenuClose.Always;
		} else if (unpauseWhenTownMenuClosedNoPauseToggle.isOn) {
			unpauseTownMenuClose = IOManager.UnpauseTownMenuClose.OnlyPausedByOpening;
		} else if (unpauseWhenTownMenuClosedNoUserPauseToggle.isOn) {
			unpauseTownMenuClose = IOManager.UnpauseTownMenuClose.PausedByOpeningAndShipDocking;
		} else {
			unpauseTownMenuClose = IOManager.UnpauseTownMenuClose.Never;
		}

		// Resyncs the toggles to the enums, so lower-priority toggles that were also on are
		// cleared.
		UpdatePauseUnpauseToggles();
		OnControlSettingsValueChanged();
	}

	// Sets values of pause/unpause toggles without triggering an "OnToggleChange" event
	// forced by user interaction
	private void UpdatePauseUnpauseToggles() {
		ignorePauseToggleChange = true;
		pauseWhenShipDockedToggle.isOn = pauseWhenShipDocks;
		pauseWhenTownMenuOpenedToggle.isOn = pauseWhenTownMenuOpened;

		// Never has no toggle of its own. It shows as every toggle in its group being off.
		unpauseWhenShipMovedAlwaysToggle.isOn = unpauseShipMovement == IOManager.UnpauseShipMovement.Always;
		unpauseWhenShipMovedNoUserPauseToggle.isOn = unpauseShipMovement == IOManager.UnpauseShipMovement.NotAfterUserPaused;

		// Handle pause / unpause toggles that indicate that game resumes when town menu was closed
		unpauseWhenTownMenuClosedAlwaysToggle.isOn = unpauseTownMenuClose == IOManager.UnpauseTownMenuClose.Always;
		unpauseWhenTownMenuClosedNoPauseToggle.isOn = unpauseTownMenuClose == IOManager.UnpauseTownMenuClose.OnlyPausedByOpening;
		unpauseWhenTownMenuClosedNoUserPauseToggle.isOn = unpauseTownMenuClose == IOManager.UnpauseTownMenuClose.PausedByOpeningAndShipDocking;
		ignorePauseToggleChange = false;
	}

	private void UpdateMiscSettingsUI() {
		// load and set current settings
		zoomSensitivity.minValue = 0.1f;
		zoomSensitivity.maxValue = 3.0f;
		zoomSensitivity.value = CameraManager.instance.zoomSensitivity;
		zoomSensitivity.wholeNumbers = false;

		horizontalSensitivity.minValue = 0.1f;
		horizontalSensitivity.maxValue = 5.0f;
		horizontalSensitivity.value = CameraManager.instance.horizontalSensitivity;
		horizontalSensitivity.wholeNumbers = false;

		verticalSensitivity.minValue = 0.1f;
		verticalSensitivity.maxValue = 5.0f;
		verticalSensitivity.value = CameraManager.instance.verticalSensitivity;
		verticalSensitivity.wholeNumbers = false;

		uiAutosaveToggle.isOn = IOManager.instance.autosaveEnabled;
		autosaveInput.text = IOManager.instance.minutesBetweenAutosaves.ToString();
		uiAutosaveBattleToggle.isOn = IOManager.instance.autosaveBattleEnabled;
		uiAutosaveMayorGameToggle.isOn = IOManager.instance.autosaveMayorGameEnabled;
        openHintWindow.isOn = IOManager.instance.autoShowHints;

        UpdateLanguageToggles();
        // Both helpers raise their own ignore flags, so these writes do not count as user edits.
        UpdatePauseUnpauseToggles();

        // there are no changes -> disable Apply- & DiscardButton
        discardControlsButton.SetActive(false);
		applyControlsButton.SetActive(false);
	}

	private void Update() {
		// At 0 or below nothing happens. From 5, the element is selected on the fifth frame, when
		// the count reaches 0.
		if (this.numUpdatesUntilSelection <= 0) {
		} else {
			// HACK: Ensure the current selection is actually displayed.
			// I do not know when the underlying text field is finally initialized.
			--this.numUpdatesUntilSelection;
			if (this.numUpdatesUntilSelection == 0) {
				if (this.currentResolution != null) {
					this.currentResolution.Select();
				}
			}
		}
	}
}
