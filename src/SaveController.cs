/*
 * Lists save games for saving, like the load window but with an extra first slot (index 0, null
 * info) that stands for a new save. Selecting the new slot suggests a name and takes a screenshot
 * as the preview; selecting an existing slot shows its stored name and picture. Saving writes a
 * new file for the new slot, or asks before overwriting an existing one. Clicking the already
 * selected slot saves directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveController : WindowController
{
	//saveGames
	[SerializeField]
	GameObject saveGamePrefab;
	[SerializeField]
	Transform saveGameContainer;
	[SerializeField]
	StyledButtonGroup buttonGroup;

	//buttons
	[SerializeField]
	StyledButton deleteButton;
	[SerializeField]
	StyledButton saveButton;
	[SerializeField]
	StyledButton cancelButton;

	//sorting
	[Header("Sorting")]
	[SerializeField]
	private GameObject sortNameButtonAsc;
	[SerializeField]
	private GameObject sortNameButtonDesc;
	[SerializeField]
	private GameObject sortDateButtonAsc;
	[SerializeField]
	private GameObject sortDateButtonDesc;

	//sorting hover
	[Header("Sorting Hover")]
	[SerializeField]
	private GameObject sortNameButtonHoverAsc;
	[SerializeField]
	private GameObject sortNameButtonHoverDesc;
	[SerializeField]
	private GameObject sortDateButtonHoverAsc;
	[SerializeField]
	private GameObject sortDateButtonHoverDesc;

	//game info
	[Header("Save Game Info")]
	[SerializeField]
	private RawImage saveGameImage;
	[SerializeField]
	private InputField saveGameNameInput;

	/// <summary>
	/// Sorted in place. Slot i+1 shows entry i because slot 0 is reserved for the new save.
	/// </summary>
	List<SaveGameInfo> saveGames = new List<SaveGameInfo>();

	List<GameObject> instantiatedSaveGames = new List<GameObject>();

	/// <summary>
	/// Set to the new-save slot by CreateSaveGameObjects. An info of null on the selected slot
	/// marks the new-save entry.
	/// </summary>
	SaveGameSlot selectedSaveGame;

	SortCategory currentSortCategory = SortCategory.Date;
	SortOrder currentOrderName = SortOrder.Asc;
	SortOrder currentOrderDate = SortOrder.Desc;

	UIPersistentSceneController uiPersistentController;

	#region External Methods
	/// <summary>
	/// The buttons are hidden before RefreshSaveGameList, which re-clicks the selected slot; after
	/// a rebuild the selection starts at the new-save slot.
	/// </summary>
	public void UpdateSaveGameList(List<SaveGameInfo> saveGames)
	{
		this.saveGames = saveGames;
		selectedSaveGame = null;

		saveGameNameInput.text = string.Empty;

		CreateSaveGameObjects();
		SortSaveGames();

		saveButton.SetActive(false);
		deleteButton.SetActive(false);

		RefreshSaveGameList();
	}
	#endregion

	#region Events from UI
	/// <summary>
	/// Uses the same toggling as the load window, but the typed name and preview texture are kept
	/// and put back after refreshing, since a re-click reaching OnSaveGameSlotClick would refill
	/// them with a suggestion or a header.
	/// </summary>
	public void OnSortDateClick()
	{
		if (currentSortCategory == SortCategory.Date)
		{
			currentOrderDate = currentOrderDate == SortOrder.Asc ? SortOrder.Desc : SortOrder.Asc;
		}
		else
		{
			currentSortCategory = SortCategory.Date;
		}
		string keepName = saveGameNameInput.text;
		Texture keepTexture = saveGameImage.texture;
		SortSaveGames();
		RefreshSaveGameList();
		saveGameNameInput.text = keepName;
		saveGameImage.texture = keepTexture;
	}

	public void OnSortNameClick()
	{
		if (currentSortCategory == SortCategory.Date)
		{
			currentSortCategory = SortCategory.Name;
		}
		else
		{
			currentOrderName = currentOrderName == SortOrder.Asc ? SortOrder.Desc : SortOrder.Asc;
		}
		string keepName = saveGameNameInput.text;
		Texture keepTexture = saveGameImage.texture;
		SortSaveGames();
		RefreshSaveGameList();
		saveGameNameInput.text = keepName;
		saveGameImage.texture = keepTexture;
	}

	public void OnSaveClick()
	{
		if (selectedSaveGame == null)
		{
			return;
		}
		// A null info means the new-save slot. The file gets a GUID-based name in the write path,
		// for example Hanse_<guid>.sav, and the typed text becomes its display name.
		if (selectedSaveGame.info == null)
		{
			string saveGameName = "Hanse_" + Guid.NewGuid().ToString() + ".sav";
			string savePath = IOManager.instance.GetWritePath();
			string savePathWithFileName = System.IO.Path.Combine(savePath, saveGameName);
			IOManager.instance.SaveGame(savePathWithFileName, saveGameNameInput.text);
			CloseWindow();
		}
		else
		{
			// Existing saves go through a confirmation popup, with OverwriteSavegame as its
			// callback.
			uiPersistentController.ShowPopup(LocalizationManager.instance.GetLocalizedValue("id_confirm_caption_overwrite_savegame"), OverwriteSavegame, null);
		}
	}

	public void OnCancelClick()
	{
		CloseWindow();
	}

	public void OnDeleteClick()
	{
		// The new-save slot has nothing on disk, so delete only asks for confirmation for an
		// existing save.
		if (selectedSaveGame != null && selectedSaveGame.info != null)
		{
			uiPersistentController.ShowPopup(LocalizationManager.instance.GetLocalizedValue("id_confirm_text_delete_savegame"), DeleteSave, null);
		}
	}
	#endregion

	#region Init Methods
	protected override void OnInit()
	{
		SceneInfo uiPersistentInfo = ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent);
		uiPersistentController = (UIPersistentSceneController)uiPersistentInfo.controller;
	}
	#endregion

	#region UnityCallbacks
	protected override void OnWindowOpened()
	{
	}

	protected override void OnUpdate()
	{
	}

	protected override void OnWindowClosed()
	{
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Saves to the existing file name, with the typed text as the display name.
	/// </summary>
	private void OverwriteSavegame()
	{
		IOManager.instance.SaveGame(selectedSaveGame.info.fileName, saveGameNameInput.text);
		CloseWindow();
	}

	private void DeleteSave()
	{
		IOManager.instance.DeleteSaveGame(selectedSaveGame.info);
		// Reloading also rebuilds the slots and returns the selection to the new-save slot.
		UpdateSaveGameList(IOManager.instance.GetAllSaveGames());
	}

	private string CreateSaveGameNameSuggestion()
	{
		// The suggestion is "<paterfamilias name> - <in-game date>", with the date in the current
		// culture's short format.
		string saveGameName = GameController.instance.playerFamily.paterfamilias.name + " - " + GameController.instance.GetRealIngameDate().ToShortDateString();
		return saveGameName;
	}

	private void CreateSaveGameObjects()
	{
		foreach (GameObject go in instantiatedSaveGames)
		{
			Destroy(go);
		}
		instantiatedSaveGames.Clear();

		// Creates one more slot than there are saves, for the new-save entry at index 0, which
		// becomes the initial selection.
		int saveGameCount = saveGames.Count + 1;

		buttonGroup.buttons = new StyledButton[saveGameCount];

		for (int i = 0; i < saveGameCount; i++)
		{
			GameObject go = Instantiate(saveGamePrefab, saveGameContainer);
			instantiatedSaveGames.Add(go);

			SaveGameSlot slot = go.GetComponent<SaveGameSlot>();
			slot.OnSaveGameSlotClickHandler += OnSaveGameSlotClick;

			StyledButton button = go.GetComponent<StyledButton>();
			buttonGroup.buttons[i] = button;
			button.buttonGroup = buttonGroup;
			button.lockableID = i;
		}

		selectedSaveGame = instantiatedSaveGames[0].GetComponent<SaveGameSlot>();
	}

	/// <summary>
	/// Clicking the slot that is already selected acts as a save, so a second click confirms. For
	/// the new slot, the name field is filled with a suggestion, focused and opened for typing, a
	/// screenshot is captured synchronously as the preview, and delete is hidden.
	/// </summary>
	private void OnSaveGameSlotClick(SaveGameSlot slot)
	{
		saveButton.SetActive(true);
		deleteButton.SetActive(true);
		saveGameImage.gameObject.SetActive(true);

		//select new savegame entry - activate text input field
		if (slot == selectedSaveGame)
		{
			OnSaveClick();
		}
		else if (slot.info == null)
		{
			saveGameNameInput.text = CreateSaveGameNameSuggestion();
			EventSystem.current.SetSelectedGameObject(saveGameNameInput.gameObject);
			saveGameNameInput.OnPointerClick(new PointerEventData(EventSystem.current));
			saveGameImage.texture = ScreenShotHelper.instance.GetScreenshot(CaptureMethod.RenderToTex_Synch);
			deleteButton.SetActive(false);
		}
		else
		{
			saveGameNameInput.text = slot.info.header.name;
			saveGameImage.texture = slot.info.header.texture;
		}
		selectedSaveGame = slot;
	}

	private void SortSaveGames()
	{
		sortNameButtonAsc.SetActive(false);
		sortNameButtonDesc.SetActive(false);
		sortDateButtonAsc.SetActive(false);
		sortDateButtonDesc.SetActive(false);
		sortNameButtonHoverAsc.SetActive(false);
		sortNameButtonHoverDesc.SetActive(false);
		sortDateButtonHoverAsc.SetActive(false);
		sortDateButtonHoverDesc.SetActive(false);

		if (currentSortCategory == SortCategory.Name && currentOrderName == SortOrder.Asc)
		{
			sortNameButtonAsc.SetActive(true);
			sortNameButtonHoverAsc.SetActive(true);
			saveGames.Sort((info1, info2) => string.Compare(info1.header.name, info2.header.name, true));
		}
		else if (currentSortCategory == SortCategory.Name && currentOrderName == SortOrder.Desc)
		{
			sortNameButtonDesc.SetActive(true);
			sortNameButtonHoverDesc.SetActive(true);
			saveGames.Sort((info1, info2) => -string.Compare(info1.header.name, info2.header.name, true));
		}
		else if (currentSortCategory == SortCategory.Date && currentOrderDate == SortOrder.Asc)
		{
			sortDateButtonAsc.SetActive(true);
			sortDateButtonHoverAsc.SetActive(true);
			saveGames.Sort((info1, info2) => DateTime.Compare(info1.lastWriteTime, info2.lastWriteTime));
		}
		else if (currentSortCategory == SortCategory.Date && currentOrderDate == SortOrder.Desc)
		{
			sortDateButtonDesc.SetActive(true);
			sortDateButtonHoverDesc.SetActive(true);
			saveGames.Sort((info1, info2) => -DateTime.Compare(info1.lastWriteTime, info2.lastWriteTime));
		}
	}

	/// <summary>
	/// Slot 0 is always reset to the new-save entry, and saves fill slots 1 onward in sorted order.
	/// The selection index is 0 for the new slot, or otherwise the slot now holding the previously
	/// selected info. selectedSaveGame is cleared before the silent re-click so that, if the click
	/// reaches OnSaveGameSlotClick, it is not taken as a second click that saves.
	/// </summary>
	private void RefreshSaveGameList()
	{
		int index = 0;

		int selectedIndex = -1;
		if (selectedSaveGame != null && selectedSaveGame.info == null)
		{
			selectedIndex = 0;
		}

		GameObject newSaveGameGameObject = instantiatedSaveGames[index];
		newSaveGameGameObject.GetComponent<SaveGameSlot>().info = null;
		index++;

		SaveGameInfo keepInfo = null;
		if (selectedSaveGame != null)
		{
			keepInfo = selectedSaveGame.info;
		}

		foreach (var info in saveGames)
		{
			GameObject go = instantiatedSaveGames[index];
			go.GetComponent<SaveGameSlot>().info = info;
			index++;
		}

		if (selectedIndex == -1 && keepInfo != null)
		{
			for (int i = 0; i < instantiatedSaveGames.Count; i++)
			{
				if (instantiatedSaveGames[i].GetComponent<SaveGameSlot>().info == keepInfo)
				{
					selectedIndex = i;
					break;
				}
			}
		}

		if (selectedIndex != -1)
		{
			selectedSaveGame = null;
			StyledButton button = instantiatedSaveGames[selectedIndex].GetComponent<StyledButton>();
			StyledButton.SoundBehavior keepBehavior = button.soundBehavior;
			button.soundBehavior = StyledButton.SoundBehavior.None;
			button.buttonGroup.ClickButton(button.lockableID);
			button.soundBehavior = keepBehavior;
		}

	}
	#endregion

	#region Helper
	enum SortOrder
	{
		Asc,
		Desc,
	}

	enum SortCategory
	{
		Name,
		Date,
	}
	#endregion
}
