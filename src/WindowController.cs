/*
 * Opens and closes a window's GameObject and applies side effects set in the inspector: camera and
 * save locks tagged with windowID, deselecting the town or convoy, closing other windows, hiding
 * the drop-down, modal overlay placement and pausing the game. Init gives each child window its
 * parent and initializes it recursively, then initializes any TabController before the subclass's
 * OnInit. CloseWindow releases the locks, overlay and pause that ShowWindow applied. UpdateWindow
 * only sets a flag, which the next Update of an open window consumes by calling OnUpdate.
 * InternalUpdate runs every frame while the window is open.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class WindowController : MonoBehaviour
{

    [SerializeField]
    private string windowID;

    [Header("Input Settings")]
    [SerializeField]
    private bool blockCameraKeyInput;
    [SerializeField]
    private bool blockCameraZoom;
    [SerializeField]
    private bool blockMousePan;
    [SerializeField]
    private bool blockSave;
    [SerializeField]
    private bool isModal;
    [SerializeField]
    private bool pauseGame;

    [Header("Tab Settings")]
    [SerializeField]
    public TabPageController.TabBlockedType[] tabBlockedTypes;

    [Header("Child Windows")]
    [SerializeField]
    private WindowController[] children;

    [Header("Help")]
    [SerializeField]
    private TutorialHelpText helpText;

    [Header("Environment")]
    [SerializeField]
    private WindowController[] windowsToCloseWhenOpened;
    [SerializeField]
    private bool deselectTown;
    [SerializeField]
    private bool deselectConvoy;
    [SerializeField]
    public bool closeDropDown;

    private int gameSpeedBeforePaused;

    private bool updatePending;
    /// <summary>
    /// Records whether ShowWindow actually pushed a pause, so CloseWindow pops the speed only after
    /// a matching push.
    /// </summary>
    private bool couldPauseGame;
    protected WindowController parent;
    protected TabPageController currentTab;
    protected TabController tabController;
    private bool isOpen;

    protected abstract void OnInit();
    protected abstract void OnWindowOpened();
    protected abstract void OnUpdate();
    protected abstract void OnWindowClosed();

    public TabPageController CurrentTab
    {
        get { return currentTab; }
        // The previous page is hidden before the new value is stored, and the new page is not
        // shown here. Assigning the current tab again hides it.
        set
        {
            if (currentTab != null)
                currentTab.HidePage();
            currentTab = value;
        }
    }

    public WindowController ParentWindow
    {
        get { return parent; }
        set { parent = value; }
    }

    public bool IsOpen
    {
        get { return isOpen; }
    }

    public void Init()
    {

        // Each child gets its parent before its own Init runs, so its OnInit can already use
        // ParentWindow. The recursion reaches grandchildren the same way.
        if (children != null)
        {
            foreach (WindowController child in children)
            {
                child.ParentWindow = this;
                child.Init();
            }
        }

        tabController = GetComponent<TabController>();
        if (tabController != null)
        {
            tabController.Init();
        }

        if (helpText != null)
        {
            // Help text starts hidden and appears only through ShowHelpText.
            helpText.gameObject.SetActive(false);
        }

        OnInit();
    }

    public void ToggleWindow()
    {
        SoundManager.instance.PlaySound("UI_click_button", false);
        if (IsOpen)
            CloseWindow();
        else
            ShowWindow();
    }

    /// <summary>
    /// ignoreCloseDropDown lets a caller open this window without hiding the drop-down list, even
    /// when closeDropDown is set.
    /// </summary>
    public void ShowWindow(bool ignoreCloseDropDown = false)
    {
        gameObject.SetActive(true);
        isOpen = true;

        // Every lock is tagged with windowID, and CloseWindow releases each one under the same ID.
        if (blockCameraKeyInput)
            CameraManager.instance.LockKeyInput(windowID);
        if (blockCameraZoom)
            CameraManager.instance.LockZoom(windowID);
        if (blockMousePan)
            CameraManager.instance.LockMousePan(windowID);
        if (blockSave)
            IOManager.instance.ForbidSave(windowID);
        if (deselectConvoy && GameController.instance.currentlySelectedConvoy != null)
            GameController.instance.currentlySelectedConvoy.gameObject.GetComponent<Selectable>().Deselect();
        if (deselectTown && GameController.instance.ui.currentTown != null)
            GameController.instance.ui.currentTown.gameObject.GetComponent<Selectable>().Deselect();

        // Listed windows are closed after this one's own locks are taken. CloseWindow on a window
        // that is already closed and inactive does nothing.
        if (windowsToCloseWhenOpened != null)
        {
            foreach (WindowController wc in windowsToCloseWhenOpened)
                wc.CloseWindow();
        }

        if (closeDropDown && !ignoreCloseDropDown)
            GameController.instance.ui.dropDownList.HideDropDown();

        // A modal window also locks mouse pan under windowID and is placed before the blocking
        // overlay. CloseWindow reverses both whenever isModal is still set.
        if (isModal)
        {
            CameraManager.instance.LockMousePan(windowID);
            ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).SetBeforeBlockingOverlay(gameObject);
        }

        // The flag is reset on each opening so that a value left from an earlier opening cannot
        // trigger a pop.
        couldPauseGame = false;
        // Without a StatusBar no pause is pushed, and the flag stays false.
        if (pauseGame && StatusBar.instance != null)
        {

            StatusBar.instance.PauseAndPushSpeed();
            couldPauseGame = true;
        }

        // The subclass hook runs last, after every side effect has been applied.
        OnWindowOpened();
    }

    public void MakeModal()
    {
        // Because CloseWindow checks isModal, a window made modal while it is open is unlocked and
        // removed from the overlay when it closes.
        isModal = true;
        CameraManager.instance.LockMousePan(windowID);
        ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).SetBeforeBlockingOverlay(gameObject);
    }

    public void UnmakeModal()
    {
        isModal = false;
        CameraManager.instance.UnlockMousePan(windowID);
        ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).RemoveFromBlockingOverlay(gameObject);
    }

    public void ShowChildWindow(int index)
    {
        // The child is shown before this object is deactivated. CloseWindow is not called, so this
        // window keeps isOpen true and keeps its locks and pause.
        children[index].ShowWindow();
        gameObject.SetActive(false);
    }

    public void ShowHelpText(string locaKey)
    {
        SoundManager.instance.PlaySound("UI_click_button", false);
        // helpText must be assigned here, unlike in Init and CloseWindow, which check for null.
        helpText.SetKey(locaKey, gameObject);
        helpText.gameObject.SetActive(true);
    }

    public void UpdateWindow()
    {
        // Requests made while the window is closed are dropped, not queued, so opening it later
        // does not run OnUpdate.
        if (!isOpen)
            return;

        updatePending = true;
    }

    public void CloseWindow()
    {
        // The close path also runs when isOpen is false but the object is active in the hierarchy,
        // such as a window left active in the scene.
        if (isOpen || gameObject.activeInHierarchy)
        {
            if (helpText != null)
                helpText.NotifyWindowClosed(gameObject);

            gameObject.SetActive(false);
            isOpen = false;

            if (blockCameraKeyInput)
                CameraManager.instance.UnlockKeyInput(windowID);
            if (blockCameraZoom)
                CameraManager.instance.UnlockZoom(windowID);
            if (blockMousePan)
                CameraManager.instance.UnlockMousePan(windowID);
            if (blockSave)
                IOManager.instance.AllowSave(windowID);

            if (isModal)
            {
                CameraManager.instance.UnlockMousePan(windowID);
                ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).RemoveFromBlockingOverlay(gameObject);
            }

            // The speed is popped only if this opening actually pushed it.
            if (pauseGame && couldPauseGame && StatusBar.instance != null)
                StatusBar.instance.PopSpeed();

            OnWindowClosed();
        }
    }

    protected void Update()
    {
        if (!IsOpen)
            return;

        // OnUpdate runs at most once per frame, however many UpdateWindow calls arrived. The flag
        // is cleared after OnUpdate, so a request made inside OnUpdate is absorbed.
        if (updatePending)
        {
            OnUpdate();
            updatePending = false;
        }

        InternalUpdate();
    }

    /// <summary>
    /// Per-frame hook for subclasses, called only while the window is open.
    /// </summary>
    protected virtual void InternalUpdate() { }
}
