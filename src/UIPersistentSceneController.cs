/*
 * Scene controller that loads the main menu, initializes and hides the menu windows, and provides
 * entry points for those windows and for the popup, info, loading and transition screens. It also
 * keeps a stack of blocking windows. SetBeforeBlockingOverlay moves a window under the blocking
 * overlay image, remembers its old parent and sibling index, and queues any window that was
 * already there. RemoveFromBlockingOverlay puts a window back and brings up the one queued most
 * recently. ToggleEscapeMenu uses the current blocking window to choose what Escape closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPersistentSceneController : SceneController
{
    [Header("Window Controller References")]
    [SerializeField]
    private EscapeMenuController escapeMenuController = null;
    [SerializeField]
    private LoadController loadWindowController = null;
    [SerializeField]
    private SaveController saveWindowController = null;
    [SerializeField]
    private OptionsMenuController optionsMenuController = null;
    [SerializeField]
    private CreditsWindowController creditsWindowController = null;
    [SerializeField]
    private PopupController popupController = null;
    [SerializeField]
    private InfoController infoController = null;
    [SerializeField]
    private SpriteManager spriteManager = null;
    [SerializeField]
    private GameObject ingameLoadingScreen = null;
    [SerializeField]
    private SingleSplashScreen transitionScreen = null;
    [SerializeField]
    private GameObject saveOverlay = null;
    [SerializeField]
    private Image blockingOverlay = null;
    [SerializeField]
    private NoQuicksaveOverlay noQuickSave = null;

    /// <summary>
    /// The window now parented to the blocking overlay, or null. With its saved parent and sibling
    /// index it can be put back in its old place.
    /// </summary>
    private GameObject currentlyBlockingWindowController;
    private Transform parentOfCurrentlyBlockingWindowController;
    private int siblingIndexOfCurrentlyBlockingWindowController;

    /// <summary>
    /// Earlier blocking windows pushed aside by a newer one. The last entry is restored first.
    /// </summary>
    List<GameObject> queuedBlockingWindows = new List<GameObject>();

    // initialize this scene
    protected override void OnInit()
    {
        ApplicationManager.instance.LoadScene(Scenes.MainMenu);
        spriteManager.Init();
        escapeMenuController.Init();
        loadWindowController.Init();
        saveWindowController.Init();
        optionsMenuController.Init();
        creditsWindowController.Init();

        // hide everything at first
        loadWindowController.CloseWindow();
        saveWindowController.CloseWindow();
        optionsMenuController.CloseWindow();
        creditsWindowController.CloseWindow();
    }

    // called each frame if this scene is the active scene; use this to update view routines
    protected override void OnSceneUpdate()
    {
    }

    // this gets called when the scene is about to be unloaded
    protected override void OnUnload() { }

    // handle UI button click commands

    public void ShowNoQuickSaveAvailable()
    {
        noQuickSave.Display(LocalizationManager.instance.GetLocalizedValue("id_ui_no_quicksave"));
    }

    public void ShowNoQuickSaveAllowed()
    {
        noQuickSave.Display(LocalizationManager.instance.GetLocalizedValue("id_ui_quicksave_not_possible"));
    }

    public void SetBeforeBlockingOverlay(GameObject controller)
    {
        // A window that is already in front is put back in its old place and queued, so only one
        // window sits over the overlay at a time.
        if (currentlyBlockingWindowController != null)
        {
            // The position is read before reparenting and written back afterwards, so the window
            // stays where it was on screen.
            Vector3 position = currentlyBlockingWindowController.transform.position;
            currentlyBlockingWindowController.transform.parent = parentOfCurrentlyBlockingWindowController;
            currentlyBlockingWindowController.transform.position = position;
            currentlyBlockingWindowController.transform.SetSiblingIndex(siblingIndexOfCurrentlyBlockingWindowController);
            queuedBlockingWindows.Add(currentlyBlockingWindowController);
        }
        currentlyBlockingWindowController = controller;
        Vector3 newPosition = currentlyBlockingWindowController.transform.position;
        parentOfCurrentlyBlockingWindowController = currentlyBlockingWindowController.transform.parent;
        // Parent and sibling index are stored before the move so that RemoveFromBlockingOverlay
        // can restore the exact place in the hierarchy.
        siblingIndexOfCurrentlyBlockingWindowController = currentlyBlockingWindowController.transform.GetSiblingIndex();
        // As a child of the overlay image the window is drawn after it, which puts it in front.
        currentlyBlockingWindowController.transform.parent = blockingOverlay.transform;
        currentlyBlockingWindowController.transform.position = newPosition;
        blockingOverlay.gameObject.SetActive(true);
    }

    public void RemoveFromBlockingOverlay(GameObject controller)
    {
        // A queued window is only dropped from the queue. Only the current window triggers a
        // restore.
        queuedBlockingWindows.Remove(controller);
        if (controller == currentlyBlockingWindowController)
        {
            Vector3 positionBeforeMove = currentlyBlockingWindowController.transform.position;
            currentlyBlockingWindowController.transform.parent = parentOfCurrentlyBlockingWindowController;
            currentlyBlockingWindowController.transform.position = positionBeforeMove;
            currentlyBlockingWindowController.transform.SetSiblingIndex(siblingIndexOfCurrentlyBlockingWindowController);
            currentlyBlockingWindowController = null;
            parentOfCurrentlyBlockingWindowController = null;
            // The most recently queued window becomes current again. It is taken off the queue
            // after SetBeforeBlockingOverlay, which queues nothing because current is null by
            // then.
            if (queuedBlockingWindows.Count > 0)
            {
                SetBeforeBlockingOverlay(queuedBlockingWindows[queuedBlockingWindows.Count - 1]);
                queuedBlockingWindows.Remove(queuedBlockingWindows[queuedBlockingWindows.Count - 1]);
            }
            else
            {
                blockingOverlay.gameObject.SetActive(false);
            }
        }
    }

    public void CloseEscapeMenu()
    {
        if (escapeMenuController.IsOpen)
        {
            escapeMenuController.CloseWindow();
        }
    }

    public void ToggleEscapeMenu()
    {
        if (escapeMenuController.IsOpen)
        {
            // While the escape menu is open, Escape closes whichever window is blocking, and an
            // open popup counts as cancelled.
            if (currentlyBlockingWindowController == escapeMenuController.gameObject)
            {
                escapeMenuController.CloseWindow();
            }
            else if (currentlyBlockingWindowController == loadWindowController.gameObject)
            {
                loadWindowController.CloseWindow();
            }
            else if (currentlyBlockingWindowController == saveWindowController.gameObject)
            {
                saveWindowController.CloseWindow();
            }
            else if (currentlyBlockingWindowController == optionsMenuController.gameObject)
            {
                optionsMenuController.CloseWindow();
            }
            else if (currentlyBlockingWindowController == creditsWindowController.gameObject)
            {
                creditsWindowController.CloseWindow();
            }
            else if (currentlyBlockingWindowController == popupController.gameObject)
            {
                popupController.OnCancelClick();
            }
        }
        else if (currentlyBlockingWindowController == null)
        {
            escapeMenuController.ShowWindow(false);
        }
    }

    public void ShowOptionsMenu()
    {
        optionsMenuController.ShowWindow(false);
    }

    public void ShowCredits()
    {
        creditsWindowController.ShowWindow(false);
    }

    public void ShowLoadWindow()
    {
        loadWindowController.ShowWindow(false);
        // The load and save windows both reload their list from IOManager each time they open.
        loadWindowController.UpdateSaveGameList(IOManager.instance.GetAllSaveGames());
    }

    public void ShowSaveWindow()
    {
        saveWindowController.ShowWindow(false);
        saveWindowController.UpdateSaveGameList(IOManager.instance.GetAllSaveGames());
    }

    public void ShowInfoWindow(string text, InfoController.PopupResult closeCallback)
    {
        infoController.Init(text);
        // The callback is set after Init has opened the window, which works because it is read
        // only when OK is clicked.
        infoController.OnOK = closeCallback;
    }

    public void ShowPopup(string text, PopupController.PopupResult confirmCallback, PopupController.PopupResult cancelCallback = null)
    {
        popupController.Init(text);
        popupController.OnConfirm = confirmCallback;
        // cancelCallback defaults to null, and then cancelling only closes the popup.
        popupController.OnCancel = cancelCallback;
    }

    public bool IsPopupOpen()
    {
        // activeInHierarchy also checks parent objects, so a popup under an inactive parent reads
        // as closed.
        return popupController.gameObject.activeInHierarchy;
    }

    public void ShowIngameLoadingScreen(bool show)
    {
        if (show)
        {
            // Saving is forbidden under the key loading_screen while the screen is shown, and
            // allowed again with the same key when it is hidden.
            IOManager.instance.ForbidSave("loading_screen");
        }
        else
        {
            IOManager.instance.AllowSave("loading_screen");
        }
        if (show)
        {
            MakeIngameLoadingScreenVisible();
        }
        else
        {
            // Hiding goes through the transition screen, and the loading screen is switched off in
            // its fade-in callback.
            transitionScreen.onFadedIn = MakeIngameLoadingScreenInvisible;
            transitionScreen.Show(null);
        }
    }

    public void ShowSaveOverlay(bool show)
    {
        saveOverlay.SetActive(show);
    }

    public void EnableSaveGameButton(bool enable)
    {
        escapeMenuController.EnableSaveButton(enable);
    }

    public void ShowTransitionScreen(SingleSplashScreen.OnFadedIn fadeIn, SingleSplashScreenBase.OnFinished finished = null)
    {
        // The fade-in callback is stored on the shared transition screen and replaces any earlier
        // one, such as the one ShowIngameLoadingScreen sets.
        transitionScreen.onFadedIn = fadeIn;
        transitionScreen.Show(finished);
    }

    private void MakeIngameLoadingScreenVisible()
    {
        ingameLoadingScreen.SetActive(true);
    }

    private void MakeIngameLoadingScreenInvisible()
    {
        ingameLoadingScreen.SetActive(false);
    }
}
