/*
 * Lists save games for loading. UpdateSaveGameList rebuilds one slot per save, sorts the list by
 * name or date, and fills the slots in that order; the sort handlers only re-sort and refill.
 * Clicking a slot makes it the selection that load and delete act on, with confirmations shown
 * through the persistent UI popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadController : WindowController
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
	StyledButton loadButton;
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
	/// This is the same list object the caller passed in. SortSaveGames reorders it in place, and
	/// after a refresh slot i shows entry i.
	/// </summary>
	List<SaveGameInfo> saveGames = new List<SaveGameInfo>();

	List<GameObject> instantiatedSaveGames = new List<GameObject>();

	/// <summary>
	/// Null after each list update until a slot is clicked; load and delete read its info.
	/// </summary>
	SaveGameSlot selectedSaveGame;

	/// <summary>
	/// Each category remembers its own order, so returning to a category restores its last
	/// direction. The default is newest first by date.
	/// </summary>
	SortCategory currentSortCategory = SortCategory.Date;
	SortOrder currentOrderName = SortOrder.Asc;
	SortOrder currentOrderDate = SortOrder.Desc;

	UIPersistentSceneController uiPersistentController;

	#region External Methods
	/// <summary>
	/// Order matters: the slots must exist before RefreshSaveGameList indexes them, and sorting
	/// must come first so that slot i gets the i-th sorted save.
	/// </summary>
	public void UpdateSaveGameList(List<SaveGameInfo> saveGames)
	{
		this.saveGames = saveGames;
		selectedSaveGame = null;

		saveGameNameInput.text = string.Empty;

		CreateSaveGameObjects();
		SortSaveGames();
		RefreshSaveGameList();

		loadButton.SetActive(false);
		deleteButton.SetActive(false);
		saveGameImage.gameObject.SetActive(false);
	}
	#endregion

	#region Events from UI
	/// <summary>
	/// With date active, the click flips the date order; otherwise it switches to date with its
	/// remembered order. From the defaults, one click gives Date ascending.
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
		SortSaveGames();
		RefreshSaveGameList();
	}

	/// <summary>
	/// With only two categories, "not Date" means Name is active, so a repeat click flips the name
	/// order: from the defaults, one click gives Name ascending and a second gives Name descending.
	/// </summary>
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
		SortSaveGames();
		RefreshSaveGameList();
	}

	public void OnLoadClick()
	{
		SceneInfo loaderInfo = ApplicationManager.instance.GetSceneInfo(Scenes.WorldmapLoader);
		// A loaded world map loader means a game is running, so loading asks first because its
		// progress would be lost; LoadGame is the popup's callback.
		if (!loaderInfo.scene.isLoaded)
		{
			LoadGame();
		}
		else
		{
			string confirmationText = string.Empty;
			confirmationText += LocalizationManager.instance.GetLocalizedValue("id_confirm_loadnewgame");
			confirmationText += "\n";
			confirmationText += LocalizationManager.instance.GetLocalizedValue("id_text_allprogresslost");
			uiPersistentController.ShowPopup(confirmationText, LoadGame, null);
		}
	}

	public void OnCancelClick()
	{
		CloseWindow();
	}

	public void OnDeleteClick()
	{
		if (selectedSaveGame == null)
		{
			return;
		}
		uiPersistentController.ShowPopup(LocalizationManager.instance.GetLocalizedValue("id_confirm_text_delete_savegame"), DeleteSave, null);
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
	private void DeleteSave()
	{
		// Reloading the full list also clears the selection and hides the action buttons.
		IOManager.instance.DeleteSaveGame(selectedSaveGame.info);
		UpdateSaveGameList(IOManager.instance.GetAllSaveGames());
	}

	private void LoadGame()
	{
		// The window and the escape menu are closed before IOManager loads the selected save by
		// file name.
		CloseWindow();
		SceneInfo uiPersistentInfo = ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent);
		uiPersistentController = (UIPersistentSceneController)uiPersistentInfo.controller;
		uiPersistentController.CloseEscapeMenu();
		IOManager.instance.LoadGame(selectedSaveGame.info.fileName);
	}

	/// <summary>
	/// Destroys the previous slots and creates one per save, each registered in the button group
	/// with a lockableID equal to its index. Infos are assigned later by RefreshSaveGameList.
	/// </summary>
	private void CreateSaveGameObjects()
	{
		foreach (GameObject go in instantiatedSaveGames)
		{
			Destroy(go);
		}
		instantiatedSaveGames.Clear();

		int saveGameCount = saveGames.Count;

		buttonGroup.buttons = new StyledButton[saveGameCount];

		for (int i = 0; i < saveGameCount; i++)
		{
			GameObject go	= Instantiate(saveGamePrefab, saveGameContainer);
			instantiatedSaveGames.Add(go);

			SaveGameSlot slot = go.GetComponent<SaveGameSlot>();
			slot.OnSaveGameSlotClickHandler += OnSaveGameSlotClick;

			StyledButton button = go.GetComponent<StyledButton>();
			buttonGroup.buttons[i] = button;
			button.buttonGroup = buttonGroup;
			button.lockableID = i;
		}
	}

	/// <summary>
	/// Shows the load button, the delete button and the preview, and fills the name field and image
	/// from the slot's header.
	/// </summary>
	private void OnSaveGameSlotClick(SaveGameSlot slot)
	{
		loadButton.SetActive(true);
		deleteButton.SetActive(true);
		saveGameImage.gameObject.SetActive(true);

		saveGameNameInput.text = slot.info.header.name;
		saveGameImage.texture = slot.info.header.texture;

		selectedSaveGame = slot;
	}

	/// <summary>
	/// Shows only the plain and hover indicators for the active category and order, then sorts:
	/// names case-insensitively, dates by lastWriteTime, and descending by negating the comparison.
	/// </summary>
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
	/// Fills the slots in list order, then finds the slot now holding the previously selected info
	/// and clicks it by lockableID through the group, so the same save stays selected after
	/// reordering. Its sound is muted for that click and then restored.
	/// </summary>
	private void RefreshSaveGameList()
	{
		int index = 0;

		int selectedIndex = -1;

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
			keepInfo = null;
			StyledButton button = instantiatedSaveGames[selectedIndex].GetComponent<StyledButton>();
			StyledButton.SoundBehavior keepBehavior = button.soundBehavior;
			button.soundBehavior = StyledButton.SoundBehavior.None;
			GetComponent<StyledButtonGroup>().ClickButton(button.lockableID);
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
