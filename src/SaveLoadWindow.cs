/*
 * Drives a save/load dialog. Show stores the mode and the list, then UpdateSaveGameList rebuilds
 * the slot objects, sorts the list in place and binds each slot to a SaveGameInfo by index, with
 * an extra empty slot first in Save mode. Clicking a slot fills the name field and preview, and
 * clicking the same slot again acts as OK. Saving into the empty slot writes at once, while
 * overwriting and deleting go through the confirmation window, with confirmationType recording
 * which action its callback should perform. Mode-specific labels and the initial selection are
 * applied by a coroutine after a yield.
 */
#pragma warning disable 0414
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning restore 0414

public class SaveLoadWindow : MonoBehaviour, ConfirmationDelegate
{
    private enum SortOrder
    {
        Asc,
        Desc
    }

    private enum SortCategory
    {
        Name,
        Date
    }

    /// <summary>
    /// Each category keeps its own direction, so switching from date to name and back restores the
    /// date direction that was last used.
    /// </summary>
    private SortCategory currentSortCategory = SortCategory.Date;
    private SortOrder   currentOrderDate     = SortOrder.Desc;
    private SortOrder   currentOrderName     = SortOrder.Asc;
    [SerializeField]
    private GameObject slotPrefab;

    [SerializeField]
    private GameObject scrollContent;

    [SerializeField]
    private InputField inputField;

    [SerializeField]
    private Text buttonOKText;

    [SerializeField]
    private StyledButton buttonOK;

    [SerializeField]
    private StyledButton buttonDelete;

    [SerializeField]
    private Text windowTitle;

    [SerializeField]
    private RawImage saveGameImage;

    [SerializeField]
    private Image sortNameButtonAsc;

    [SerializeField]
    private Image sortNameButtonDesc;

    [SerializeField]
    private Image sortDateButtonAsc;

    [SerializeField]
    private Image sortDateButtonDesc;

    /// <summary>
    /// Slot objects in display order; the position of each one equals its index in the
    /// StyledButtonGroup buttons array and its lockableID.
    /// </summary>
    private List<GameObject> instantiatedSaveGames = new List<GameObject>();
    /// <summary>
    /// Holds the caller's list reference, so SortSaveGames reorders the caller's list as well.
    /// </summary>
    private List<SaveGameInfo> saveGames;
    private Type               type;
    /// <summary>
    /// Null means nothing is selected; a selected slot whose info is null is the empty new-save
    /// slot.
    /// </summary>
    private SaveGameSlot selectedSaveGameSlot;
    /// <summary>
    /// Set just before the confirmation window opens and reset to None once its callback has run.
    /// </summary>
    private ConfirmationType confirmationType;

    public enum Type
    {
        Save,
        Load
    }

    #region Initialization

    /// <summary>
    /// The type must be stored before UpdateSaveGameList, because the number of slots and the OK
    /// button visibility depend on it.
    /// </summary>
    public void Show(Type type, List<SaveGameInfo> saveGames)
    {
        gameObject.SetActive(true);
        this.type = type;

        UpdateSaveGameList(saveGames);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The order matters: CreateSaveGameObjects must run before RefreshSaveGameList, which indexes
    /// into the new slots, and sorting must come before binding so the slots follow the sort order.
    /// Because the selection is cleared first, the refresh reselects nothing here.
    /// </summary>
    public void UpdateSaveGameList(List<SaveGameInfo> saveGames)
    {
        this.saveGames     = saveGames;
        saveGameImage.gameObject.SetActive(false);
        selectedSaveGameSlot  = null;
        inputField.text           = string.Empty;
        confirmationType = ConfirmationType.None;

        CreateSaveGameObjects();
        SortSaveGames();
        RefreshSaveGameList();

        // In Load mode OK stays hidden until a slot is clicked, so OnOKPressed can only load a
        // chosen save.
        if (type == Type.Load)
        {
            buttonOK.SetActive(false);
        }
        else
        {
            buttonOK.SetActive(true);
        }

        buttonDelete.SetActive(false);
        StartCoroutine(DeferredInit());
    }

    #endregion

    #region Interaction Methods

    #region Initialization

    /// <summary>
    /// Destroys the previous slots and creates one per save, plus one in Save mode; for example, 3
    /// saves in Save mode give 4 slots, indices 0 to 3. Setting lockableID to the index lets
    /// ClickButton(index) address a slot.
    /// </summary>
    private void CreateSaveGameObjects()
    {
        foreach (GameObject gameObject in instantiatedSaveGames)
        {
            Destroy(gameObject);
        }

        instantiatedSaveGames.Clear();
        int count = saveGames.Count;

        if (type == Type.Save)
        {
            count++;
        }

        GetComponent<StyledButtonGroup>().buttons = new StyledButton[count];

        for (int index = 0; index < count; index++)
        {
            GameObject instance = (GameObject) Instantiate(slotPrefab, scrollContent.transform);
            instantiatedSaveGames.Add(instance);
            GetComponent<StyledButtonGroup>().buttons[index]               = instance.GetComponent<StyledButton>();
            instance.GetComponent<StyledButton>().buttonGroup = GetComponent<StyledButtonGroup>();
            instance.GetComponent<StyledButton>().lockableID  = index;
        }
    }

    #endregion

    #region Sorting

    /// <summary>
    /// Hides all four direction indicators, then shows only the one for the active category and
    /// order. Name comparison ignores case, and descending order is obtained by negating the
    /// comparer. List.Sort is unstable, so entries with equal names or times may swap places.
    /// </summary>
    private void SortSaveGames()
    {
        sortNameButtonAsc.gameObject.SetActive(false);
        sortNameButtonDesc.gameObject.SetActive(false);
        sortDateButtonAsc.gameObject.SetActive(false);
        sortDateButtonDesc.gameObject.SetActive(false);

        if (currentSortCategory == SortCategory.Name && currentOrderName == SortOrder.Asc)
        {
            sortNameButtonAsc.gameObject.SetActive(true);
            saveGames.Sort((info1, info2) => string.Compare(info1.header.name, info2.header.name, true));
        }
        else if (currentSortCategory == SortCategory.Name && currentOrderName == SortOrder.Desc)
        {
            sortNameButtonDesc.gameObject.SetActive(true);
            saveGames.Sort((info1, info2) => -string.Compare(info1.header.name, info2.header.name, true));
        }
        else if (currentSortCategory == SortCategory.Date && currentOrderDate == SortOrder.Asc)
        {
            sortDateButtonAsc.gameObject.SetActive(true);
            saveGames.Sort((info1, info2) => DateTime.Compare(info1.lastWriteTime, info2.lastWriteTime));
        }
        else if (currentSortCategory == SortCategory.Date && currentOrderDate == SortOrder.Desc)
        {
            sortDateButtonDesc.gameObject.SetActive(true);
            saveGames.Sort((info1, info2) => -DateTime.Compare(info1.lastWriteTime, info2.lastWriteTime));
        }
    }

    /// <summary>
    /// The first click while sorting by date switches to name and keeps the stored name direction;
    /// later clicks toggle it. For example, Date active and Name Asc stored: click gives Name Asc,
    /// and a second click gives Name Desc.
    /// </summary>
    public void OnSortButtonNameClicked()
    {
        if (currentSortCategory == SortCategory.Date)
        {
            currentSortCategory = SortCategory.Name;
        }
        else if (currentOrderName == SortOrder.Asc)
        {
            currentOrderName = SortOrder.Desc;
        }
        else
        {
            currentOrderName = SortOrder.Asc;
        }

        // Re-sorting reselects the previously selected slot, so the typed name and the preview are
        // captured and written back afterwards to survive that reselection.
        string keepName = inputField.text;
        Texture keepTexture = saveGameImage.texture;
        SortSaveGames();
        RefreshSaveGameList();
        inputField.text = keepName;
        saveGameImage.texture = keepTexture;
    }

    public void OnSortButtonDateClicked()
    {
        if (currentSortCategory == SortCategory.Name)
        {
            currentSortCategory = SortCategory.Date;
        }
        else if (currentOrderDate == SortOrder.Asc)
        {
            currentOrderDate = SortOrder.Desc;
        }
        else
        {
            currentOrderDate = SortOrder.Asc;
        }

        string keepName = inputField.text;
        Texture keepTexture = saveGameImage.texture;
        SortSaveGames();
        RefreshSaveGameList();
        inputField.text = keepName;
        saveGameImage.texture = keepTexture;
    }

    #endregion

    #region Save/Load

    /// <summary>
    /// Handles three cases: the same slot clicked twice confirms, the empty slot prepares a new
    /// save, and any other slot shows that save.
    /// </summary>
    public void OnSaveGameSlotClicked(SaveGameSlot slot)
    {
        if (type == Type.Load)
        {
            buttonOK.SetActive(true);
        }

        saveGameImage.gameObject.SetActive(true);

        if (selectedSaveGameSlot == slot)
        {
            OnOKPressed();
        }
        else if (slot.info == null)
        {
            // The empty slot gets a suggested name, keyboard focus on the name field and a fresh
            // screenshot as its preview; Delete is hidden because there is no file yet.
            inputField.text                               = CreateSaveGameNameSuggestion();
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
            inputField.OnPointerClick(new PointerEventData(EventSystem.current));
            saveGameImage.texture = ScreenShotHelper.instance.GetScreenshot(CaptureMethod.RenderToTex_Synch);
            buttonDelete.SetActive(false);
        }
        else
        {
            inputField.text       = slot.info.header.name;
            saveGameImage.texture = slot.info.header.texture;
            buttonDelete.SetActive(true);
        }

        // Stored after the comparison above, so only the next click on this same slot counts as a
        // second click.
        selectedSaveGameSlot = slot;
    }

    /// <summary>
    /// Does nothing without a selection. In Save mode the empty slot writes a new file, while an
    /// existing slot first asks for confirmation; in Load mode the slot's file is loaded.
    /// </summary>
    public void OnOKPressed()
    {
        if (selectedSaveGameSlot == null)
        {
            return;
        }

        if (type == Type.Save)
        {
            if (selectedSaveGameSlot.info == null)
            {
                //New game
                string   saveGameFileName = "Hanse_" + Guid.NewGuid() + ".sav";
                // The new file name carries a fresh GUID, so it does not collide with existing
                // save files in the write path.
                string   writePath        = IOManager.instance.GetWritePath();
                string   filePath         = Path.Combine(writePath, saveGameFileName);
                IOManager.instance.SaveGame(filePath, inputField.text);
                Hide();
            }
            else
            {
                Debug.Assert(selectedSaveGameSlot.info != null);

                //Overwrite save game
                confirmationType = ConfirmationType.OverwriteGame;
                GameController.instance.ui.confirmationWindow.Show(LocalizationManager.instance.GetLocalizedValue("id_confirm_caption_overwrite_savegame"), LocalizationManager.instance.GetLocalizedValue("id_confirm_text_overwrite_savegame"), this);
            }
        }
        else
        {
            //Load save game
            IOManager.instance.LoadGame(selectedSaveGameSlot.info.fileName);
            Hide();
        }
    }

    private enum ConfirmationType
    {
        None,
        OverwriteGame,
        DeleteGame
    }

    /// <summary>
    /// Only saves that exist can be deleted; the empty slot and a missing selection are ignored.
    /// </summary>
    public void OnDeletePressed()
    {
        if (selectedSaveGameSlot != null)
        {
            if (selectedSaveGameSlot.info != null)
            {
                //Show confirmation window
                confirmationType = ConfirmationType.DeleteGame;
                GameController.instance.ui.confirmationWindow.Show(LocalizationManager.instance.GetLocalizedValue("id_confirm_caption_delete_savegame"), LocalizationManager.instance.GetLocalizedValue("id_confirm_text_delete_savegame"), this);
            }
        }
    }

    /// <summary>
    /// Callback from the confirmation window. Only Yes acts, overwriting the selected file with the
    /// current name or deleting it. confirmationType is reset for every button, so a later callback
    /// cannot repeat the action.
    /// </summary>
    public void OnConfirmWindowButtonPressed(ConfirmationWindow.ButtonType button)
    {
        if (button == ConfirmationWindow.ButtonType.Yes)
        {
            if (confirmationType == ConfirmationType.OverwriteGame)
            {
                IOManager.instance.SaveGame(selectedSaveGameSlot.info.fileName, inputField.text);
                Hide();
            }
            else if (confirmationType == ConfirmationType.DeleteGame)
            {
                // Unlike overwrite, delete leaves the window open and does not rebuild the slot
                // list here.
                IOManager.instance.DeleteSaveGame(selectedSaveGameSlot.info);
            }
        }

        confirmationType = ConfirmationType.None;
    }

    #endregion

    #region Utility

    /// <summary>
    /// Builds the default name from game time. gameMonths modulo 12 gives the month index and the
    /// quotient plus one gives a 1-based year; for example, gameMonths 14 gives "id_month_2" with
    /// [YEAR] "2". The result is the paterfamilias name, " - ", and the formatted month text.
    /// </summary>
    private string CreateSaveGameNameSuggestion()
    {
        int    months   = GameController.instance.gameMonths % 12;
        string year     = (GameController.instance.gameMonths / 12 + 1).ToString();
        int    day      = GameController.instance.dayInMonth;
        LocalizationDictionaryHelper formatter = new LocalizationDictionaryHelper();
        formatter.KeyValues["[DAY]"]  = day.ToString();
        formatter.KeyValues["[YEAR]"] = year;
        string localizedMonthKey = formatter.Replace("id_month_" + months);
        string saveGameName      = GameController.instance.playerFamily.paterfamilias.name + " - " + localizedMonthKey;
        return saveGameName;
    }

    /// <summary>
    /// Save mode shows the name field, and Load mode hides it, since loading needs no name; title
    /// key and OK label follow the mode.
    /// </summary>
    private void SetupType()
    {
        if (type == Type.Save)
        {
            inputField.gameObject.SetActive(true);
            windowTitle.GetComponent<LocalizedText>().SetNewKey("id_load_save_window_save_game");
            buttonOKText.text = LocalizationManager.instance.GetLocalizedValue("id_button_save_load_save");
        }
        else
        {
            inputField.gameObject.SetActive(false);
            windowTitle.GetComponent<LocalizedText>().SetNewKey("id_load_save_window_load_game");
            buttonOKText.text = LocalizationManager.instance.GetLocalizedValue("id_button_save_load_load");
        }
    }

    /// <summary>
    /// Rebinds slots to the sorted list by index and then restores the selection. Indexing stays in
    /// range only while saveGames has the length used by CreateSaveGameObjects.
    /// </summary>
    private void RefreshSaveGameList()
    {
        int nextIndex = 0;
        int newSelectedsavegameIndex = -1;

        if (type == Type.Save)
        {
            // A selected empty slot is always slot 0 in Save mode, so it needs no search.
            if (selectedSaveGameSlot != null)
            {
                if (selectedSaveGameSlot.info == null)
                    newSelectedsavegameIndex = 0;
            }
            GameObject instance = instantiatedSaveGames[nextIndex];
            instance.GetComponent<SaveGameSlot>().info = null;
            nextIndex++;
        }

        SaveGameInfo selectedSaveGameInfo = null;
        if (selectedSaveGameSlot != null)
            selectedSaveGameInfo = selectedSaveGameSlot.info;
            
        foreach (SaveGameInfo saveGame in saveGames)
        {
            GameObject instance = instantiatedSaveGames[nextIndex];
            instance.GetComponent<SaveGameSlot>().info = saveGame;
            nextIndex++;
        }
        // Otherwise the previously selected save is found by reference, at its new sorted
        // position.
        if (newSelectedsavegameIndex == -1)
        {
            //Bring the previously selected savegame back to 'selected' state
            if (selectedSaveGameInfo != null)
            {
                for (int i = 0; i <instantiatedSaveGames.Count; i++)
                {
                    if (instantiatedSaveGames[i].GetComponent<SaveGameSlot>().info == selectedSaveGameInfo)
                    {
                        newSelectedsavegameIndex = i;
                        break;
                    }
                }
            }
        }
        if(newSelectedsavegameIndex!= -1)
        {
            // Clearing the selection first keeps the programmatic click from matching it as a
            // second click, which OnSaveGameSlotClicked would treat as OK.
            selectedSaveGameSlot = null;
            StyledButton button = instantiatedSaveGames[newSelectedsavegameIndex].GetComponent<StyledButton>();
            // Sound is muted for the programmatic click and then restored, so reselection makes no
            // click sound.
            StyledButton.SoundBehavior backup = button.soundBehavior;
            button.soundBehavior = StyledButton.SoundBehavior.None;
            GetComponent<StyledButtonGroup>().ClickButton(button.lockableID);
            button.soundBehavior = backup;
        }
    }

    #endregion

    /// <summary>
    /// Runs after a yield, then sets the mode labels and, in Save mode, silently preselects slot 0,
    /// the empty new-save slot.
    /// </summary>
    private IEnumerator DeferredInit()
    {
        yield return new WaitForSeconds(0.0f);
        SetupType();

        if (type == Type.Save)
        {
            StyledButton button          = instantiatedSaveGames[0].GetComponent<StyledButton>();
            StyledButton.SoundBehavior backup = button.soundBehavior;
            button.soundBehavior = StyledButton.SoundBehavior.None;
            GetComponent<StyledButtonGroup>().ClickButton(button.lockableID);
            button.soundBehavior = backup;
        }
    }

    #endregion
}
