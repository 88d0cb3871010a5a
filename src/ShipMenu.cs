/*
 * Fills the ship window from one selected ship: header, hull, sails and morale bars, captain trait
 * buffs on attack and speed, supply use, cargo fill, ammo mix and one row per cargo good. Awake
 * caches the ammo rows that SelectShip needs. SelectShip stores the ship and the model choice, so
 * OnUpdate can redraw everything by calling it again. Each SelectShip also destroys and rebuilds
 * the cargo rows through the good filter, while tooltip refreshes asked for through
 * RefreshItemTooltips are only flagged and run once in InternalUpdate. Tab 1 stays unavailable
 * while the ship's convoy belongs to anyone but the controlled player.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Logic used by the ship menu window; class contains the logic necessary to manage the various UI components of the ship menu.
/// </summary>
public class ShipMenu : WindowController {

    public static ShipMenu instance;

    //Menu header
    [Header("Menu Header")]
    [SerializeField]
    private RawImage captainPortraitHeader;
    [SerializeField]
    private Text shipNameText;
    [SerializeField]
    private Text shipClassText;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private Text suppliesText;
    [SerializeField]
    private GameObject[] shipTypeHelperObjects;
    //Tab selection
    [Header("Tab selection")]
    public GameObject[] tabSelected;
    /// <summary>
    /// tabSelected, tabDeselected and content are parallel arrays indexed by tab number. SelectTab
    /// uses one index into all three, so they need the same length and order, and tab 1 must exist
    /// for the ownership checks.
    /// </summary>
    public GameObject[] tabDeselected;
    public GameObject[] content;
    //Tab Schiff
    [Header("Tab Schiff")]
    [SerializeField]
    private Slider hullSlider;
    [SerializeField]
    private Text hullSliderValue;
    [SerializeField]
    private Image hullSliderFill;
    [SerializeField]
    private Slider sailsSlider;
    [SerializeField]
    private Text sailsSliderValue;
    [SerializeField]
    private Image sailsSliderFill;
    [SerializeField]
    private Slider moralSlider;
    [SerializeField]
    private Text moralSliderValue;
    [SerializeField]
    private Image moralSliderFill;
    [SerializeField]
    private Text attackValue;
    [SerializeField]
    private Text atkFormulaText;
    [SerializeField]
    private Text attackBuffValue;
    [SerializeField]
    private RawImage captainPortraitAttackBuff;
    [SerializeField]
    private BuffTooltip buffTooltipAttack;
    [SerializeField]
    private Text speedValue;
    [SerializeField]
    private Text speedBuffValue;
    [SerializeField]
    private RawImage captainPortraitSpeedBuff;
    [SerializeField]
    private BuffTooltip buffTooltipSpeed;

    /// <summary>
    /// These are the parents of the three ammo labels, cached in InitializeMenu. SelectShip shows
    /// or hides the chain and shrapnel rows, while the cannonball row is never hidden.
    /// </summary>
    private GameObject cannonballObj, chainObj, shrapnelObj;
    /// <summary>
    /// Local positions are taken before anything moves. SelectShip places the shrapnel row at
    /// chainPos when shrapnel is the ammo type, so it fills the slot of the hidden chain row.
    /// </summary>
    private Vector3 cannonballPos, chainPos, shrapnelPos;


    // NEW ICON SYSTEM
    public GameObject[] normalShips;
    public GameObject[] boardShips;


    //Tab Laderaum
    [Header("Tab Laderaum")]
    [SerializeField]
    private GameObject storageGoodItemPrefab;
    /// <summary>
    /// Each cargo row is an instance of storageGoodItemPrefab parented to storageContainer.
    /// ShipStorageItem is fetched from every instance, so the prefab must carry that component.
    /// </summary>
    [SerializeField]
    private Transform storageContainer;
    [SerializeField]
    private Slider weightSlider;
    [SerializeField]
    private Slider volumeSlider;
    [SerializeField]
    private Text weightValue;
    [SerializeField]
    private Text volumeValue;
    [SerializeField]
    private Image weightIcon;
    [SerializeField]
    private Image volumeIcon;
    [SerializeField]
    private Text suppliesValueText;
    [SerializeField]
    private Text cannonsText;
    [SerializeField]
    private Text cannonballValue;
    [SerializeField]
    private Text cannonballText;
    [SerializeField]
    private Text chainsValue;
    [SerializeField]
    private Text chainText;
    [SerializeField]
    private Text shrapnelValue;
    [SerializeField]
    private Text shrapnelText;

    [SerializeField]
    private FactionCrestAndFamilyIcon factionCrestAndFamilyCaptain;
    [SerializeField]
    private Text supplyConsumptionPerMonth;

    /// <summary>
    /// This is null until the first SelectShip. ShowHelpText, ShowCaptainInfos, RebuildFilters and
    /// RebuildStorageList dereference it without a check, so a ship must be selected first.
    /// </summary>
    private Ship selectedShip;
    /// <summary>
    /// The model choice is remembered so OnUpdate redraws the same model.
    /// </summary>
    private bool isShowingShipBattleModels;

    /// <summary>
    /// These are the row objects this menu created and owns. RebuildStorageList destroys all of
    /// them before making new ones, and InternalUpdate walks them for tooltip refreshes.
    /// </summary>
    private List<GameObject> goodItems = new List<GameObject>();


    /// <summary>
    /// RefreshItemTooltips sets this flag and InternalUpdate consumes it; OnUpdate clears it too.
    /// </summary>
    private bool tooltipUpdatePending;

    /// <summary>
    /// FilterTradeGood returns null for a good that should not be listed, and otherwise returns the
    /// good the row is built from.
    /// </summary>
    public GoodFilter goodFilter;

    public Text noGoodsAvailableText;

    public Ship SelectedShip {
        get {
            return selectedShip;
        }
    }

    private void Awake()
    {
        // This caches the ammo rows before any SelectShip call, which reads chainObj and
        // shrapnelObj.
        InitializeMenu();
    }

    private void Start()
    {
        // The window opens on tab 0, which the ownership check never blocks.
        SelectTab(0);
    }

    public void ShowHelpText()
    {
        // The help key is picked from the selected ship's type and handed to the string overload.
        ShowHelpText(LocalizationDictionaryHelper.GetShipTypeHelpKey(selectedShip.shipData.type));
    }

    public void SelectTab(int i)
    {
        // A ship owned by someone other than the controlled player can't open tab 1. The method
        // returns before touching any tab, so the current tab stays. With no ship selected, every
        // tab is allowed.
        if (selectedShip != null && selectedShip.realConvoy.owner != GameController.instance.ControlledPlayer && i == 1)
        {
            return;
        }

        // All tabs are reset to their deselected look and all content is hidden, then only tab i
        // is turned on. For example, SelectTab(2) leaves tabSelected[2] and content[2] on and
        // tabDeselected[2] off. An index outside the arrays throws.
        foreach (GameObject obj in tabSelected)
        {
            obj.SetActive(false);
        }

        foreach (GameObject obj in tabDeselected)
        {
            obj.SetActive(true);
        }

        foreach (GameObject obj in content)
        {
            obj.SetActive(false);
        }

        tabSelected[i].SetActive(true);
        tabDeselected[i].SetActive(false);
        content[i].SetActive(true);

        // For a foreign ship, the deselected object of tab 1 is hidden as well, so it doesn't
        // appear as a choice.
        if (selectedShip != null && selectedShip.realConvoy.owner != GameController.instance.ControlledPlayer)
        {
            tabDeselected[1].SetActive(false);
        }
    }

    public void SelectShip(Ship ship, bool showBattleShipModel)
    {
        // Buffs come from the captain of the convoy's flagship, who can be a different person from
        // this ship's own Captain shown in the header.
        Individual captain = ship.realConvoy.FlagShip.Captain;

        this.selectedShip = ship;
        isShowingShipBattleModels = showBattleShipModel;
        // A portrait path joins the sex folder and prefix with the portrait ID; a male with ID 7
        // gives Portraits/male/m7. Resources.Load returns null when no asset is found there.
        string captainResourcesPath = "Portraits/" + (ship.Captain.male ? "male/m" : "female/w") + ship.Captain.portraitID;
        Texture shipCrewSpecialistTexture = Resources.Load(captainResourcesPath) as Texture;

        string captainPortraitResourcesPath = "Portraits/" + (captain.male ? "male/m" : "female/w") + captain.portraitID;
        Texture captainPortraitTexture = Resources.Load(captainPortraitResourcesPath) as Texture;

        // NEW ICON SYSTEM

        factionCrestAndFamilyCaptain.InitForPerson(ship.Captain);

        captainPortraitHeader.texture = shipCrewSpecialistTexture;
        shipNameText.text = ship.mName;
        shipClassText.text = LocalizationDictionaryHelper.LocalizeShipType(ship.shipData.type) + " | " + LocalizationDictionaryHelper.LocalizeBattleShipType(ship.battleShip.Type); 
        priceText.text = Town.GetSellPriceForShip(selectedShip).ToString();
        // The convoy's supply distribution runs before this ship's shareOfSupplies is read and
        // rounded to whole units.
        ship.realConvoy.DistributeSupplies();
        suppliesText.text = Math.Round(ship.shareOfSupplies, 0).ToString() + " / " + ship.shipData.supplySpace.ToString();
        float effectMultiplier = GameController.instance.GetSupplyConsumptionMultiplierFor(ship.realConvoy.FlagShip.Captain);
        // Monthly use is multiplier × daily need × 30, rounded to one decimal. With a multiplier
        // of 1.2 and a need of 0.5 a day, the label reads (-18/ followed by the localized month
        // word and a closing parenthesis.
        string supplyConsumptionValue = "(-" + Math.Round(effectMultiplier * ship.shipData.numSupplyNeededPerDay * 30, 1);//30.0 => days per month
        supplyConsumptionValue += "/" + LocalizationManager.instance.GetLocalizedValue("id_month") + ")";
        supplyConsumptionPerMonth.text = supplyConsumptionValue;

        // Each bar gets its maximum before its value, so the slider does not clamp the value
        // against the old maximum.
        sailsSlider.maxValue = ship.shipData.maxSails;
        sailsSlider.value = ship.shipData.sails;
        sailsSliderValue.text = ship.shipData.sails.ToString() + " / " + ship.shipData.maxSails.ToString();

        hullSlider.maxValue = ship.shipData.maxHull;
        hullSlider.value = ship.shipData.hull;
        hullSliderValue.text = ship.shipData.hull.ToString() + " / " + ship.shipData.maxHull.ToString();

        moralSlider.maxValue = ship.shipData.maxMoral;
        moralSlider.value = ship.shipData.moral;
        moralSliderValue.text = ship.shipData.moral.ToString() + " / " + ship.shipData.maxMoral.ToString();

        // A bar turns alert red when its value drops below a tenth of its maximum. With a maximum
        // of 100, a value of 9 is red and 10 keeps the bar's own normal color.
        if (ship.shipData.maxMoral / 10 > ship.shipData.moral)
        {
            moralSliderFill.color = new Color32(255, 71, 71, 255);
        }
        else
        {
            moralSliderFill.color = new Color32(105, 160, 0, 255);
        }

        if (ship.shipData.maxSails / 10 > ship.shipData.sails)
        {
            sailsSliderFill.color = new Color32(255, 71, 71, 255);
        }
        else
        {
            sailsSliderFill.color = new Color32(139, 67, 55, 255);
        }

        if (ship.shipData.maxHull / 10 > ship.shipData.hull)
        {
            hullSliderFill.color = new Color32(255, 71, 71, 255);
        }
        else
        {
            hullSliderFill.color = new Color32(58, 60, 58, 255);
        }

        // Both buff icons show the flagship captain's portrait. Each icon is enabled only when its
        // multiplier differs from 1.
        captainPortraitAttackBuff.texture = captainPortraitTexture;
        captainPortraitSpeedBuff.texture = captainPortraitTexture;

        float attackMultiplier = 1.0f;
        float speedMultiplier = 1.0f;

        // If a captain has both traits of a pair, Bold wins over Hesitant and Efficient wins over
        // Sluggish. With neither, the multiplier stays 1 and that tooltip is left as it is.
        if (captain.HasTrait(Trait.Bold))
        {
            attackMultiplier = GameController.instance.familyConfig.boldMultiplier;
            buffTooltipAttack.SetTrait(Trait.Bold, captain);
        } else if (captain.HasTrait(Trait.Hesitant))
        {
            attackMultiplier = GameController.instance.familyConfig.hesitantMultiplier;
            buffTooltipAttack.SetTrait(Trait.Hesitant, captain);
        }

        if (captain.HasTrait(Trait.Efficient))
        {
            speedMultiplier = GameController.instance.familyConfig.efficientMultiplier;
            buffTooltipSpeed.SetTrait(Trait.Efficient, captain);
        } else if (captain.HasTrait(Trait.Sluggish))
        {
            speedMultiplier = GameController.instance.familyConfig.sluggishMultiplier;
            buffTooltipSpeed.SetTrait(Trait.Sluggish, captain);
        }

        string attackStringBuff = string.Empty;
        string speedStringBuff = string.Empty;

        // The buff text colors start as negative, but the buff text stays empty unless a
        // multiplier differs from 1, and in that case the branch below picks the color.
        Color attackTextColor = UIStyleConfig.instance.negativeAlertColor;
        Color speedTextColor = UIStyleConfig.instance.negativeAlertColor;

        Color attackValueColor = UIStyleConfig.instance.defaultTextColor;
        Color speedValueColor = UIStyleConfig.instance.defaultTextColor;

        // The buff reads as a signed percent: 0.85 gives -15% in the negative color, and 1.1 gives
        // +10% in the positive color. The attack number itself takes the same color. Rounding to
        // one decimal removes float noise left by the subtraction. Speed below follows the same
        // rules.
        if (attackMultiplier != 1.0f)
        {
            float buffValue = 0.0f;
            if (attackMultiplier < 1.0f)
            {
                buffValue = (float)Math.Round((1.0f - attackMultiplier) * 100.0f, 1);
                attackStringBuff = "-" + buffValue + "%";
                attackTextColor = UIStyleConfig.instance.negativeAlertColor;
                attackValueColor = attackTextColor;
            }
            else
            {
                buffValue = (float)Math.Round((attackMultiplier - 1.0f) * 100.0f, 1);
                attackStringBuff = "+" + buffValue + "%";
                attackTextColor = UIStyleConfig.instance.positiveAlertColor;
                attackValueColor = attackTextColor;
            }

            captainPortraitAttackBuff.enabled = true;
        }
        else
        {
            captainPortraitAttackBuff.enabled = false;
        }

        if (speedMultiplier != 1.0f)
        {
            float buffValue = 0.0f;
            if (speedMultiplier < 1.0f)
            {
                buffValue = (float)Math.Round((1.0f - speedMultiplier) * 100.0f, 1);
                speedStringBuff = "-" + buffValue + "%";
                speedTextColor = UIStyleConfig.instance.negativeAlertColor;
                speedValueColor = speedTextColor;
            }
            else
            {
                buffValue = (float)Math.Round((speedMultiplier - 1.0f) * 100.0f, 1);
                speedStringBuff = "+" + buffValue + "%";
                speedTextColor = UIStyleConfig.instance.positiveAlertColor;
                speedValueColor = speedTextColor;
            }

            captainPortraitSpeedBuff.enabled = true;
        }
        else
        {
            captainPortraitSpeedBuff.enabled = false;
        }

        // Attack is cannons × base attack × trait multiplier, shown unrounded. For example, 20
        // cannons at 3 with a 1.1 multiplier show about 66.
        attackValue.text = (ship.shipData.cannons * ship.shipData.attack * attackMultiplier).ToString();
        string attackFormula = "(" + LocalizationManager.instance.GetLocalizedValue("id_ui_baseattack") + " " + 
            ship.shipData.attack.ToString() + " x " + ship.shipData.cannons.ToString();
        atkFormulaText.text = attackFormula;

        speedValue.text = (ship.shipData.speed * speedMultiplier).ToString();

        attackBuffValue.text = attackStringBuff;
        attackBuffValue.color = attackTextColor;

        speedBuffValue.text = speedStringBuff;
        speedBuffValue.color = speedTextColor;

        attackValue.color = attackValueColor;
        speedValue.color = speedValueColor;

        // Labels read current/max, and each slider gets its maximum before its value.
        volumeValue.text = ship.storage.TotalVolume + "/" + ship.shipData.maxStorageVolume;
        volumeSlider.maxValue = ship.shipData.maxStorageVolume;
        volumeSlider.value = ship.storage.TotalVolume;

        weightValue.text = ship.storage.TotalWeight + "/" + ship.shipData.maxStorageWeight;
        weightSlider.maxValue = ship.shipData.maxStorageWeight;
        weightSlider.value = ship.storage.TotalWeight;

        float currentVolume = ship.storage.TotalVolume;
        float maxStorageVolume = ship.shipData.maxStorageVolume;

        float currentWeight = ship.storage.TotalWeight;
        float maxStorageWeight = ship.shipData.maxStorageWeight;

        // Only a load exactly equal to the maximum turns the label and icon alert red. The label
        // gets a rich-text color tag in the same red as the icon.
        if (currentVolume == maxStorageVolume)
        {
            volumeValue.text = "<color=#FF4747FF>" + volumeValue.text + "</color>";
            volumeIcon.color = new Color32(255, 71, 71, 255);
        }
        else
        {
            volumeIcon.color = UIStyleConfig.instance.defaultTextColor;
        }

        if (currentWeight == maxStorageWeight)
        {
            weightValue.text = "<color=#FF4747FF>" + weightValue.text + "</color>";
            weightIcon.color = new Color32(255, 71, 71, 255);
        }
        else
        {
            weightIcon.color = UIStyleConfig.instance.defaultTextColor;
        }

        //Calculate ammo distribution & visualisation
        string cannonballString = "0", chainString = "0", shrapnelString = "0";
        // With cannonballs alone the mix is 100%. Chains or shrapnel split 50/50 with cannonballs,
        // and the unused row is hidden. The strings start at 0, so a row not set by the chosen
        // case reads 0%.
        switch (ship.shipData.ammoType)
        {
            case AmmoType.Cannonball:
                cannonballString = "100";
                chainObj.SetActive(false);
                shrapnelObj.SetActive(false);
                break;
            case AmmoType.Chains:
                cannonballString = chainString = "50";

                chainObj.SetActive(true);
                shrapnelObj.SetActive(false);
                break;
            case AmmoType.Shrapnel:
                cannonballString = shrapnelString = "50";
                // The shrapnel row moves onto the chain row's position, so it sits where the
                // hidden chain row would be.
                shrapnelObj.transform.localPosition = chainPos;

                shrapnelObj.SetActive(true);
                chainObj.SetActive(false);
                break;
        }

        cannonballValue.text = cannonballString + "%";
        chainsValue.text = chainString + "%";
        shrapnelValue.text = shrapnelString + "%";

        ///Localize names
        cannonballText.text = LocalizationManager.instance.GetLocalizedValue("id_ammo_cannonballs");
        chainText.text = LocalizationManager.instance.GetLocalizedValue("id_ammo_chains");
        shrapnelText.text = LocalizationManager.instance.GetLocalizedValue("id_ammo_shrapnel");

        cannonsText.text = ship.shipData.cannons + "/" + ship.shipData.maxCannons;

        // Cargo rows are rebuilt on every SelectShip, and so on every OnUpdate redraw.
        RebuildStorageList();

        if (selectedShip != null)
        {
            // The same ownership rule as in SelectTab applies. Tab 1's deselected object is hidden
            // for a foreign ship, and for an owned ship it shows only when tab 1 isn't the
            // selected tab.
            if (selectedShip.realConvoy.owner != GameController.instance.ControlledPlayer)
            {
                tabDeselected[1].SetActive(false);
            }
            else
            {
                tabDeselected[1].SetActive(!tabSelected[1].activeSelf);
            }

            // The ship and the model choice are passed to the menu's ship model display.
            GameController.instance.ui.shipModelTextureDisplayMenu.DisplayShipTexture(selectedShip, showBattleShipModel);
        }
    }

    public void RebuildFilters()
    {
        // Filters are rebuilt first so the new rows use the updated filter.
        goodFilter.RebuildFiltersTradeInfo();
        RebuildStorageList();
    }

    public void RefreshItemTooltips()
    {
        // This only flags the request, so several calls before the next InternalUpdate lead to one
        // refresh of every row.
        tooltipUpdatePending = true;
    }

    private void RebuildStorageList()
    {
        // clear existing
        for (int i = 0; i < goodItems.Count; i++)
        {
            // Destroy takes effect later in the frame, but the list is cleared at once so no old
            // row is touched again.
            Destroy(goodItems[i]);
        }
        goodItems.Clear();

        // Goods that pass the filter are split into fresh and spoiled lists. The spoiled list
        // shrinks as spoiled goods are paired with fresh ones.
        List<TradeGood> validGoods = new List<TradeGood>();
        List<TradeGood> validSpoiledGoods = new List<TradeGood>();

        //- Handle spoiling!
        foreach (TradeGood tg in selectedShip.storage.storageRoom.Values)
        {
            TradeGood updatedGood = goodFilter.FilterTradeGood(tg);
            if (updatedGood == null)
            {
                continue;
            }
            validGoods.Add(updatedGood);
        }
        foreach (TradeGood tg in selectedShip.storage.storageRoomSpoiled.Values)
        {
            TradeGood updatedGood = goodFilter.FilterTradeGood(tg);
            if (updatedGood == null)
            {
                continue;
            }
            validSpoiledGoods.Add(updatedGood);
        }

        // Each fresh good gets a row, followed directly by the row of its spoiled counterpart with
        // the same goodID, if there is one. For example, fresh A and B with spoiled B and C give
        // rows A, B, spoiled B, spoiled C. Otherwise the order follows the storage collections.
        foreach (TradeGood g in validGoods)
        {
            GameObject newGood = Instantiate(storageGoodItemPrefab, storageContainer) as GameObject;
            // perished must be set before SetData, because SetData and RefreshTooltip read
            // perished.activeInHierarchy to choose the tooltip, and that also needs the row's
            // parents to be active.
            newGood.GetComponent<ShipStorageItem>().perished.SetActive(false);
            newGood.GetComponent<ShipStorageItem>().SetData(g);
            goodItems.Add(newGood);

            TradeGood foundSpoiledGood = null;
            foreach (TradeGood sg in validSpoiledGoods)
            {
                // Only the first spoiled entry with a matching goodID is paired.
                if (sg.goodID == g.goodID)
                {
                    //- Can safely assume that if a good is not null here that
                    //   it should also be spoiled, as the process of moving 
                    //   good data to the spoiled portion of the inventory does
                    //   not otherwise change it
                    newGood = Instantiate(storageGoodItemPrefab, storageContainer) as GameObject;
                    newGood.GetComponent<ShipStorageItem>().perished.SetActive(true);
                    newGood.GetComponent<ShipStorageItem>().SetData(sg);
                    goodItems.Add(newGood);

                    foundSpoiledGood = sg;
                    break;
                }
            }
            if (foundSpoiledGood != null)
            {
                // Removing the paired good leaves only unpaired spoiled goods for the final loop,
                // so no good gets two spoiled rows.
                validSpoiledGoods.Remove(foundSpoiledGood);
            }
        }

        //- Add any lingering spoiled goods which did not
        //   match up with non-spoiled goods
        foreach (TradeGood sg in validSpoiledGoods)
        {
            GameObject newGood = Instantiate(storageGoodItemPrefab, storageContainer) as GameObject;
            newGood.GetComponent<ShipStorageItem>().perished.SetActive(true);
            newGood.GetComponent<ShipStorageItem>().SetData(sg);
            goodItems.Add(newGood);
        }
        // The empty note shows when the filter left no rows.
        noGoodsAvailableText.gameObject.SetActive(goodItems.Count == 0);
    }

    private void InitializeMenu()
    {
        // Each ammo row is the parent of its label, so the labels must be assigned before Awake
        // runs this.
        cannonballObj = cannonballText.transform.parent.gameObject;
        chainObj = chainText.transform.parent.gameObject;
        shrapnelObj = shrapnelText.transform.parent.gameObject;
        //Save original transform position to reset transform both visualized & logic order
        cannonballPos = cannonballObj.transform.localPosition;
        chainPos = chainObj.transform.localPosition;
        shrapnelPos = shrapnelObj.transform.localPosition;
    }

    /// <summary>
    /// Called by base class win UIController Init() method; 
    /// </summary>
    protected override void OnInit()
    {

    }

    protected override void OnWindowOpened()
    {
        // Both buff tooltips are cleared on opening. SelectShip sets a trait only when the captain
        // has one, so a captain without one would otherwise keep what was shown before.
        buffTooltipAttack.SetTrait(Trait.None, null);
        buffTooltipSpeed.SetTrait(Trait.None, null);
    }

    protected override void OnUpdate()
    {
        // The whole window is redrawn from the stored ship with the same model choice.
        if (selectedShip != null)
        {
            SelectShip(selectedShip, isShowingShipBattleModels);
        }

        // The flag is cleared in both cases. When a ship is selected, the rows were just rebuilt
        // and each SetData already refreshed its tooltip.
        tooltipUpdatePending = false;
    }

    /// <summary>
    /// Called by base class win UIController Close method before cleanup of UI gameObjects.  
    /// </summary>
    protected override void OnWindowClosed()
    {
    }

    protected override void InternalUpdate() {
        // The base update runs first. Then a pending request refreshes every current row once and
        // clears the flag.
        base.InternalUpdate();

        if (tooltipUpdatePending) {
            foreach (GameObject item in goodItems) {
                item.GetComponent<ShipStorageItem>().RefreshTooltip();
            }
            tooltipUpdatePending = false;
        }
    }

    public void ShowCaptainInfos()
    {
        // This opens the person view for this ship's own Captain, not the flagship captain used
        // for the buffs.
        GameController.instance.ui.individualView.Init(selectedShip.Captain, false, false, false);
    }

  
}
