/*
 * Central controller for the in-game UI. It registers itself on GameController and initializes the
 * child windows in a fixed order. Each frame it updates the tooltip, handles Escape, and shows or
 * hides town crests depending on whether they are on screen. It also runs inspector-defined
 * actions on left clicks that land outside the given transforms. ToggleUIState hides every
 * mode-specific element and then re-enables the set that matches the new GameLocation. It also
 * spawns town crests and convoy icons under the plate parents and opens the family tree and letter
 * windows.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// One rule for left clicks. leftClick runs on a left mouse press unless a UI raycast hit lies
/// under one of the exception transforms. When ignoreTowns is set, a hit on a Town or TownHexes
/// object also blocks it.
/// </summary>
[System.Serializable]
public class FunctionCallOnClick {
    public UnityEvent leftClick;
    public Transform[] exceptWhenClickOnChildOf;
    public bool ignoreTowns;
}

public class UiMain : MonoBehaviour {
    
    [Header("Window Controller references")]
    public FunctionCallOnClick[] callOnClick;
    [SerializeField] public TradingRoutesController tradingRoutesController;
    [SerializeField] public TownMenuController townMenuController;
    public HanseCouncil hanseCouncilController;
    public PleaseWaitScreen waitScreen;
    public ShipModelTextureDisplay shipModelTextureDisplayMenu;
    public ShipModelTextureDisplay shipModelTextureDisplayHarbor;

    [Header("Old references")]
    public ConvoyMenu convoyMenu;
    public DropDownList dropDownList;
    public StatusBar statusBar;
    public DeveloperUI developerMenu;
    public ShipMenu shipMenu;
    public BattleUI battleUI;
    public SaveLoadWindow saveLoadWindow;
    public GameObject letterWindow;
    public GameObject MissionWindow;
    public ConfirmationWindow confirmationWindow;
    public CharacterCreationMenu characterCreationMenu;
    public MessageSystem messageSystem;
    public GameObject menuFamilyMember;
    public GameObject townCrestPrefab;
    public GameObject convoyIconPrefab;
    public GameObject compass;
    public GameObject devMenuButton;
    public MayorElectionUI electionUI;
    public IndividualDetailView individualView;
    public FilterWindowController filterWindow;
    public GameOverScreen gameOverScreen;
    public ProductionBuildingWindowController productionBuildingWindowController;

    /// <summary>
    /// Every crest spawned by SpawnTownCrest.
    /// </summary>
    private List<TownCrestController> townCrests = new List<TownCrestController>();
    /// <summary>
    /// The crests from townCrests that are currently off screen and hidden. This is always a subset
    /// of townCrests.
    /// </summary>
    private List<TownCrestController> inactiveTownCrests = new List<TownCrestController>();
    private GameObject familymemberstatsgetchecked;
    public static Ship mCurrentSelectedShip = null;

    /// <summary>
    /// Returns false while any InputField has focus, so callers can suppress hotkeys while the
    /// player is typing.
    /// </summary>
    public bool KeyInputAllowed {
        get {
            foreach (UnityEngine.UI.Selectable selectable in UnityEngine.UI.Selectable.allSelectables) {
                if (selectable is InputField && ((InputField)selectable).isFocused) {
                    return false;
                }
            }
            return true;
        }
    }


    [HideInInspector] public Town currentTown = null;
    [HideInInspector] public BetterFamilyTree familyTree;
    public bool familyMenuOpen;
    public Canvas canvas;
    public Transform convoyPlateParent;
    public Transform convoyPlateParentPlayer;
    public Transform namePlateParent;
    public OutlineSystem selectionOutline;
    public OutlineSystem hoverOutline;
    public Individual currentSelectedIndividual;
    public MapFilter mapFilter = new MapFilter();
    public Tooltip tooltip;
    public RectTransform compassNeedle;
    public StyledButton compassResetButton;
	public GameObject buttonOptions;
    [SerializeField] private RawImage pigeonImage;
    [SerializeField] private StyledButton missionButton;
    [SerializeField] private TooltipTrigger missionTooltip;

    void Awake() {
        // Requires GameController.instance to exist already. Other code, such as UpdateFamily,
        // reaches this object through GameController.instance.ui.
        GameController.instance.ui = this;
    }
    
    private UIPersistentSceneController uiPersistentController;
    /// <summary>
    /// Caches the persistent UI scene controller, which ToggleEscapeMenu needs, so Init must run
    /// before Escape is handled. The static DeveloperUI and ShipMenu instances are set before the
    /// child Init calls. This lets those children and the code they call find them.
    /// </summary>
    public void Init() {
        SceneInfo sceneInfo = ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent);
        uiPersistentController = (UIPersistentSceneController)sceneInfo.controller;
        print("Load UI");

        DeveloperUI.instance = developerMenu;
        ShipMenu.instance = shipMenu;

        statusBar.Init();
        dropDownList.Init();
        tradingRoutesController.Init();
        townMenuController.Init();
        individualView.Init();
        convoyMenu.Init();
        shipMenu.Init();
        hanseCouncilController.Init();
        individualView.jobScreen.Init();
        individualView.marriageScreen.Init();

        // Runs after every Init, so the town menu starts closed.
        townMenuController.CloseWindow();

		// Replaces the inspector reference with whatever active object named "ButtonOptions" is
		// found in the scene. If none is found, the reference becomes null.
		buttonOptions = GameObject.Find ("ButtonOptions");
   }
    
    public  void UpdateFamily(){
        // Refreshes the drop-down list in family-member mode before it rebuilds the tree.
        GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);
        GameController.instance.ui.familyTree.UpdateFamilyTree();
    }

    public void EnableMissionButton(bool enable) {
        // The pigeon image, the tooltip and the button are switched together, so a hidden mission
        // button has no tooltip either.
        pigeonImage.gameObject.SetActive(enable);
        missionTooltip.enabled = enable;
        missionButton.enabled = enable;
    }

    void Update() {
        tooltip.DoUpdate();
        // Escape opens the menu only while neither the game-over screen nor the wait screen is
        // open.
        if (Input.GetKeyDown(KeyCode.Escape) && !gameOverScreen.IsOpen && !waitScreen.IsOpen) {
            ToggleEscapeMenu();
        }
        UpdateTownCrests();
        UpdateCloseByClick();
    }

    /// <summary>
    /// Raycasts all UI at the mouse position. It returns true for a hit under the persistent UI
    /// content. It also returns true for a hit under this object, unless that hit is under one of
    /// the three plate parents. For example, a mouse over only a convoy plate gives false, so
    /// plates do not count as blocking UI.
    /// </summary>
    public bool IsMouseOverUI() {
        var m_PointerEventData = new PointerEventData(EventSystem.current);
        m_PointerEventData.position = Input.mousePosition;
        List<RaycastResult> m_RaycastResultList = new List<RaycastResult>();
        EventSystem.current.RaycastAll(m_PointerEventData, m_RaycastResultList);

        foreach (RaycastResult r in m_RaycastResultList) {
            if (r.gameObject.transform.IsChildOf(((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).Content.transform)) {
                return true;
            }
            if (r.gameObject.transform.IsChildOf(this.transform)) {
                if (r.gameObject.transform.IsChildOf(convoyPlateParent)) {
                    continue;
                }
                else if (r.gameObject.transform.IsChildOf(convoyPlateParentPlayer)) {
                    continue;
                }
                else if (r.gameObject.transform.IsChildOf(namePlateParent)) {
                    continue;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For each rule, any raycast hit under any of its exception transforms blocks the action. Town
    /// hits are only tested inside the loop over exception transforms. A rule with no exception
    /// transforms therefore runs on every left click, and a click with no raycast hits runs every
    /// rule.
    /// </summary>
    private void UpdateCloseByClick() {
        if (Input.GetMouseButtonDown(0)) {
            var m_PointerEventData = new PointerEventData(EventSystem.current);
            m_PointerEventData.position = Input.mousePosition;
            List<RaycastResult> m_RaycastResultList = new List<RaycastResult>();
            EventSystem.current.RaycastAll(m_PointerEventData, m_RaycastResultList);

            // detect if click occurred on UI or outside
            foreach (FunctionCallOnClick onClick in callOnClick) {
                bool do_function = true;
                foreach (Transform exception in onClick.exceptWhenClickOnChildOf) {
                    if (m_RaycastResultList.Count > 0) {
                        foreach (RaycastResult r in m_RaycastResultList) {
                            if (r.gameObject.transform.IsChildOf(exception)) {
                                do_function = false;
                                break;
                            }
                            if (onClick.ignoreTowns) {
                                if (r.gameObject.GetComponentInParent<TownHexes>() != null || r.gameObject.GetComponentInParent<Town>() != null) {
                                    do_function = false;
                                    break;
                                }
                            }
                        }
                    }
                    // Ends the loop over exception transforms as soon as one hit has blocked the
                    // rule.
                    if (!do_function)
                        break;
                }

                if (do_function && onClick.leftClick != null) {
                    onClick.leftClick.Invoke();
                }
            }
        }
    }

    public void CheckTownMenuForTownDataChange(Town townWithChangedData) {
        // The town menu is updated only if it is open and showing the town whose data changed.
        if (townMenuController.IsOpen && townMenuController.CurrentTown == townWithChangedData) {
            townMenuController.UpdateWindow();
        }
    }

    public void ToggleEscapeMenu() {
        uiPersistentController.ToggleEscapeMenu();
    }

    /// <summary>
    /// First hides or closes every mode-dependent element. Then it turns back on only the elements
    /// that belong to the new mode, so a mode without its own branch leaves all of them hidden.
    /// LocationChange is called last in every case.
    /// </summary>
    public void ToggleUIState(GameLocation mode) {
		statusBar.gameObject.SetActive (false);
		namePlateParent.gameObject.SetActive (false);
		convoyPlateParent.gameObject.SetActive (false);
		convoyPlateParentPlayer.gameObject.SetActive (false);
		messageSystem.gameObject.SetActive (false);
		compass.GetComponent<StyledButton>().SetActive(false);
        statusBar.showFiltersButton.SetActive(false);
        filterWindow.CloseWindow();
        shipMenu.CloseWindow();
        convoyMenu.CloseWindow();
        developerMenu.gameObject.SetActive(false);
        
        battleUI.gameObject.SetActive(false);

		electionUI.gameObject.SetActive(false  );
        // Closing the election help text here makes sure a tutorial hint does not stay on screen
        // when the election UI is left.
        electionUI.helpText.CloseHelpText();

        townMenuController.CloseWindow();             
        
        StatusBar.instance.openFamilyTree.SetActive(false);
        StatusBar.instance.EnableTradeRoutesButton(false); 
        StatusBar.instance.openWorldmap.SetActive(false);
        
        // The world map restores the status bar, messages, name and convoy plates, filter, family
        // tree and trade route buttons, the drop-down list and the compass. It also closes the
        // individual detail view.
        if (mode == GameLocation.Worldmap) {
            statusBar.gameObject.SetActive(true);
            messageSystem.gameObject.SetActive(true);
            namePlateParent.gameObject.SetActive(true);
			convoyPlateParent.gameObject.SetActive (true);
			convoyPlateParentPlayer.gameObject.SetActive (true);
            statusBar.showFiltersButton.SetActive(true);
            StatusBar.instance.openFamilyTree.SetActive(true);
            StatusBar.instance.EnableTradeRoutesButton(true); 
            dropDownList.Enable(true);
			compass.GetComponent<StyledButton>().SetActive(true);
            GameController.instance.ui.individualView.CloseWindow();
        }
        else if (mode == GameLocation.ShipBattle) {
            // During a battle the drop-down list is disabled and the family member view is closed.
            // The battle UI is initialized each time it is entered.
            dropDownList.Enable(false);
            menuFamilyMember.GetComponent<IndividualDetailView>().CloseWindow();
            battleUI.gameObject.SetActive(true);
            battleUI.Init();
            battleUI.InitButtons();
        }
		else if (mode == GameLocation.Council) {
			dropDownList.Enable(false);
			menuFamilyMember.GetComponent<IndividualDetailView>().CloseWindow();
			electionUI.gameObject.SetActive(true);
			// The tutorial part of the election UI is activated only when the current scenario
			// asks for the election tutorial.
			if(ScenarioManager.instance.currentScenario.TutorialElection()){
				electionUI.ActivatTutorialUI();
			}
		}
		else if (mode == GameLocation.FamilyTree) {
            statusBar.gameObject.SetActive(true);
            messageSystem.gameObject.SetActive(true);
            dropDownList.Enable(true);
            StatusBar.instance.openWorldmap.SetActive(true);
            // If an individual view is open, it is updated when it shows a player family member.
            // For any other family it is closed, unless its marriage screen is open.
            if (GameController.instance.ui.individualView.IsOpen && GameController.instance.ui.currentSelectedIndividual != null) {
                if(GameController.instance.ui.currentSelectedIndividual.family != GameController.instance.playerFamily) {
                    if(!GameController.instance.ui.individualView.marriageScreen.IsOpen)
                    GameController.instance.ui.individualView.CloseWindow();
                }
                else {
                    GameController.instance.ui.individualView.UpdateWindow();
                }
            }
		}
        dropDownList.LocationChange(mode);
    }

    /// <summary>
    /// spawns a town crest for the given town below the name plate parent
    /// keeps the trade route number at its position
    /// updates the population slider on spawn
    /// </summary>
    public void SpawnTownCrest(Town town) {
        // The crest is spawned under namePlateParent. That parent is hidden outside the world map
        // and family tree modes and is ignored by IsMouseOverUI.
        GameObject crestObject = (GameObject)Instantiate(townCrestPrefab, namePlateParent);
        RectTransform crestRT = crestObject.GetComponent<RectTransform>();
        TownCrestController controller = crestObject.GetComponent<TownCrestController>();

        controller.SetTown(town);
        // Links the town and the crest both ways, so the town can reach its own crest.
        town.townCrest = controller;

        townCrests.Add(controller);

        // Moves the trade route number under the crest and then restores its saved world position.
        // The number therefore keeps its place on screen while changing parent.
        Vector3 pos = controller.tradeRouteNumberObject.transform.position;
        controller.tradeRouteNumberObject.transform.SetParent(crestObject.transform, false);
        controller.tradeRouteNumberObject.transform.position = pos;
        controller.UpdatePopulationSlider(true);
    }

    public void DeleteTownCrestControllers() {
        foreach(TownCrestController t in townCrests) {
            Destroy(t.gameObject);
        }
        foreach (TownCrestController t in inactiveTownCrests) {
            Destroy(t.gameObject);
        }
        // Both lists are cleared, so UpdateTownCrests has nothing to process until new crests are
        // spawned.
        townCrests.Clear();
        inactiveTownCrests.Clear();
    }

    /// <summary>
    /// First pass: a crest that leaves the screen is hidden, and one that returns is shown. Hide
    /// and Show are called only when the state changes, not on every frame. Second pass:
    /// UpdateCrest runs only for crests on screen.
    /// </summary>
    private void UpdateTownCrests() {
        foreach (TownCrestController crest in townCrests) {
            if (!crest.IsOnScreen()) {
                if (!inactiveTownCrests.Contains(crest)) {
                    inactiveTownCrests.Add(crest);
                    crest.Hide();
                }
            }
            else {
                if (inactiveTownCrests.Contains(crest)) {
                    inactiveTownCrests.Remove(crest);
                    crest.Show();
                }
            }            
        }
        foreach (TownCrestController crest in townCrests) {
            if (inactiveTownCrests.Contains(crest))
                continue;
            crest.UpdateCrest();
        }
    }
    
    public void SelectConvoy(Convoy convoy) {
        // The window is shown before the convoy is set, and the mission event is sent last.
        convoyMenu.ShowWindow(false);
        convoyMenu.SetConvoy(convoy);
        MissionManager.instance.OnMissionEvent(new MissionEventSelectConvoy(true));
    }

	public void DeselectConvoy() {
        // Clears the global selection even when there is no convoy menu to close.
        GameController.instance.currentlySelectedConvoy = null;
        if (convoyMenu != null) {
            convoyMenu.CloseWindow();
        }
	}
    public void DeselectShip() {
    }

	public void ToggleFamilyTree(){
        SoundManager.instance.PlaySound("UI_close_element");
        // Flips the open state. The scenario is notified only after the location has switched.
        SetFamilyTreeStatus(!familyMenuOpen);
        ScenarioManager.instance.currentScenario.OnToggleFamilyTree();
    }

    public void SetFamilyTreeStatus(bool open) {
        // The status bar's family tree button is shown when the tree is closed and hidden when it
        // is open.
        statusBar.ToggleFamilyTreeButton(!open);

        if (!open) {
            // Closing returns to the world map and notifies the scenario and the mission manager.
            // It also clears CameraManager.CurrentCamera before deactivating the tree.
            GameController.instance.SwitchToLocation(GameLocation.Worldmap);
            ScenarioManager.instance.currentScenario.OnOpenWorldMap();
            MissionManager.instance.OnMissionEvent(new MissionEventOpenWorldMap(true));
            CameraManager.CurrentCamera = null;
            familyMenuOpen = false;
            familyTree.DeactivateFamilyTree();
        }
        else {
            GameController.instance.SwitchToLocation(GameLocation.FamilyTree);
            familyMenuOpen = true;
            familyTree.ActivateFamilyTree();
            // Opening the tree deselects any convoy that is currently selected, through its
            // Selectable component.
            if (GameController.instance.currentlySelectedConvoy != null) {
                GameController.instance.currentlySelectedConvoy.gameObject.GetComponent<Selectable>().Deselect();
            }
        }
    }

    public void ShowTownInfo(Town town) {
        currentTown = town;
    }

    public void UpdateSelectedConvoy() {
        convoyMenu.UpdateConvoy();
    }

    public MutinyIconController SpawnConvoyIcon(Convoy _convoy) {
        // A convoy with no owner gets no icon, and the method returns null.
        if (_convoy.owner != null) {
            Sprite flag;
            // The controlled player gets the player flag. Pirates use entry 6 of factionFlags. Any
            // other faction uses the entry at its enum value.
            if (_convoy.owner == GameController.instance.ControlledPlayer)
                flag = SpriteManager.instance.playerFlag;
            else if (_convoy.owner.Data.Faction == factions.pirates)
                flag = SpriteManager.instance.factionFlags[6];
            else
                flag = SpriteManager.instance.factionFlags[(int)_convoy.owner.Data.Faction];
            GameObject icon = Instantiate(convoyIconPrefab);
            // Player icons go under the player plate parent and other convoys' icons under the
            // shared one. Only the player's icons get an enabled StyledButton.
            if (_convoy.owner == GameController.instance.ControlledPlayer)
                icon.transform.parent = convoyPlateParentPlayer;
            else
                icon.transform.parent = convoyPlateParent;
            icon.transform.localScale = Vector3.one;
            icon.GetComponent<TransformIconController>().SetData(_convoy.transform, flag, _convoy.GetComponent<EventTrigger>(), _convoy);
            icon.GetComponent<StyledButton>().enabled = _convoy.owner == GameController.instance.ControlledPlayer;

            return icon.GetComponent<MutinyIconController>();
        }
        return null;
    }

    /// <summary>
    /// Always activates the letter window and initializes it with the given ids and portraits.
    /// Calling it again does not close the window.
    /// </summary>
    public void ToggleLetter(string textID, string dateID, PortraitParents parents) {
        letterWindow.gameObject.SetActive(true);
        letterWindow.GetComponent<LetterWindow>().Init(textID, dateID,parents);
    }
}
