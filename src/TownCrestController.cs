/*
 * Drives a town's crest on the world map UI. Each update it places the crest over the town's crest
 * point and shows the town name, the guild crest, trade-ban or customs icons, fire or plague
 * icons, the most-needed good and a population slider coloured by trend. SetTown must run first:
 * it caches the town, council references and the UI canvas, sets initialized and registers the
 * crest as town.townCrest. Visibility combines isShown and isShownInFilter, and the object is
 * active only when both are true. UpdateCrest moves the crest on every call and refreshes the
 * icons every third frame. UpdatePopulationSlider also writes the town's growth state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TownCrestController : MonoBehaviour, IPointerClickHandler
{
    [Header("UI Components")]
    public Text townNameText;
    public Image townGuildImage;
    public Image goodIcon;
    public Image eventIconLeft;
    public Image eventIconRight;
    public Image sliderFill;
    public Slider populationSlider;
    public TooltipTrigger tooltipGoodIcon;
    public TooltipTrigger tooltipEventIconLeft;
    public TooltipTrigger tooltipEventIconRight;
    public GameObject hightlight;
    public GameObject tradeRouteNumberObject;
    public Text tradeRouteNumber;

    private Canvas canvas;
    private RectTransform rect;
    private Town town;
    private FactionCouncil factionCouncil;
    private StrategyTrading trading;
    private GameObject crestObj;
    private RectTransform uiTransform;

    private bool isShown = true;
    public bool isShownInFilter = true;
    private bool initialized = false;
    private int population;
    private int lastPopulation;
    private bool hadFireOrPlague;

    void Awake()
    {
        rect = this.GetComponent<RectTransform>();
        // Needs the crest object to have at least one child.
        crestObj = this.transform.GetChild(0).gameObject;
    }

    public void SetTown(Town town)
    {
        // A null town is ignored and initialized stays false, so UpdatePosition keeps returning
        // early.
        if(town == null)
            return;
        
        this.town = town;
        string localizedTown = town.market.mNameID;
        townNameText.text = LocalizationManager.instance.GetLocalizedValue(localizedTown);
        townGuildImage.sprite = SpriteManager.instance.guildCrestsForWorldmapCrests[(int)town.mayor.faction];

        // The trading strategy is fetched only for towns whose council has a faction.
        if(town.Council.GetFaction() != factions.none)
            trading = CouncilManager.instance.TownCouncils[town.townID].GetComponent<StrategyTrading>();
        // The cast with "as" leaves factionCouncil null for any other council type, and
        // UpdateEvents checks for that null.
        factionCouncil = CouncilManager.instance.GetCouncil(town.Council.GetFaction()) as FactionCouncil;
        canvas = GameController.instance.ui.GetComponent<Canvas>();
        uiTransform = GameController.instance.ui.GetComponent<RectTransform>();

        initialized = true;

        town.townCrest = this;

        // Applied last, once the crest is fully set up and linked to the town.
        GameController.instance.ui.mapFilter.ApplyFilterOnTown(town);
    }
    public void ShowTradeRouteWaypointNumber(bool show)
    {
        tradeRouteNumberObject.SetActive(show);
    }
    public void SetTradeRouteWaypointNumberText(string text)
    {
        tradeRouteNumber.text = text;
    }

    public bool IsOnScreen()
    {
        if (Camera.main == null)
            return false;

        Vector2 screenpos = Camera.main.WorldToScreenPoint(town.crestPosition);
        // The visible area extends past the screen edges: x from -100 to width+150, y from -200 to
        // height+150. With a width of 1920, a screen x of 2000 counts as visible and 2100 does
        // not.
        if (screenpos.x > Screen.width + 150 || screenpos.x < -100)
            return false;

        if (screenpos.y > Screen.height + 150 || screenpos.y < -200)
            return false;
       
        return true;
    }

    public void UpdateCrest()
    {
        UpdatePosition();

        // Runs when the frame count is divisible by 3, so the icons refresh every third frame
        // while the position updates on every call.
        if (Time.frameCount % 3 == 0)
        {
            UpdateEvents();
        }
    }

    public void Hide()
    {
        isShown = false;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Show and ShowInFilter activate the object only when both flags are true. The two hide
    /// methods deactivate it at once.
    /// </summary>
    public void Show()
    {
        isShown = true;
        this.gameObject.SetActive(isShown && isShownInFilter);
    }

    public void ShowInFilter()
    {
        isShownInFilter = true;
        this.gameObject.SetActive(isShown && isShownInFilter);
    }

    public void HideInFilter()
    {
        isShownInFilter = false;
        this.gameObject.SetActive(false);
    }

    public void UpdatePosition()
    {
        if (!initialized || town == null)
            return;
       
        Vector3 pos = town.transform.position;
        Vector3 crest = pos;
        crest.x += town.crestPosition.x;
        crest.y += town.crestPosition.y;
        crest.z += town.crestPosition.z;

        // Converts the crest point to screen pixels, subtracts the UI root's anchored position and
        // divides by the canvas scale factor to get canvas units. For example, screen (960, 540)
        // with offset (0, 0) and scale 2 gives (480, 270).
        Vector2 viewportPosition = Camera.main.WorldToScreenPoint(town.crestPosition);
        viewportPosition -= uiTransform.anchoredPosition;
        viewportPosition /= canvas.scaleFactor;
        rect.anchoredPosition = viewportPosition;
    }

    public void UpdateEvents()
    {
        // Becomes false only when a ban or customs action is found, and the left icon is hidden
        // otherwise.
        bool tradeIconHidden = true;

        if (town == null)
            return;

        if (factionCouncil != null && factionCouncil.CouncilFactionData.tradeEvents.Count == 0)
            tradeIconHidden = true;

        //Handle trade events
        if (factionCouncil != null)
        foreach (CCouncilAction CA in factionCouncil.CouncilFactionData.tradeEvents.Values)
        {
            // Only trade-ban and customs actions are handled, and each match overwrites the left
            // icon and tooltip, so the last matching action enumerated is the one shown. Other
            // action types are skipped.
            if (CA is TradeBanBuy || CA is TradeBanSell)
            {
                eventIconLeft.sprite = SpriteManager.instance.goodBanIcons[(int)CA.TargetFaction];

                if (CA is TradeBanBuy)
                {
                    LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
                    helper.AddKeyForFaction(CA.InitiatingFaction, 0);
                    helper.AddKeyForFaction(CA.TargetFaction, 1);
                    helper.AddKeyForGood(GameController.instance.mBaseGoods[((TradeBanBuy)CA).GoodId].mGoodNameID, 0);
                    tooltipEventIconLeft.tooltipText = helper.Replace("id_message_description_trade_ban_buy");
                }
                else
                {
                    LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
                    helper.AddKeyForFaction(CA.InitiatingFaction, 0);
                    helper.AddKeyForFaction(CA.TargetFaction, 1);
                    helper.AddKeyForGood(GameController.instance.mBaseGoods[((TradeBanSell)CA).GoodId].mGoodNameID, 0);
                    tooltipEventIconLeft.tooltipText = helper.Replace("id_message_description_trade_ban_sell");
                }

                eventIconLeft.gameObject.SetActive(true);
                tradeIconHidden = false;
                continue;
            }
            else if (CA is CustomBuy || CA is CustomSell)
            {
                eventIconLeft.sprite = SpriteManager.instance.customsIcons[(int)CA.TargetFaction];

                if (CA is CustomBuy)
                {
                    LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
                    helper.AddKeyForFaction(CA.InitiatingFaction, 0);
                    helper.AddKeyForFaction(CA.TargetFaction, 1);
                    helper.AddKeyForGood(GameController.instance.mBaseGoods[((CustomBuy)CA).GoodId].mGoodNameID, 0);
                    // The customs value is multiplied by 100 before going into the text: 0.15
                    // becomes 15.
                    helper.AddKeyForValue(((CustomBuy)CA).CustomValue * 100, 0);
                    tooltipEventIconLeft.tooltipText = helper.Replace("id_message_description_custom_buy");
                }
                else
                {
                    LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
                    helper.AddKeyForFaction(CA.InitiatingFaction, 0);
                    helper.AddKeyForFaction(CA.TargetFaction, 1);
                    helper.AddKeyForGood(GameController.instance.mBaseGoods[((CustomSell)CA).GoodId].mGoodNameID, 0);
                    helper.AddKeyForValue(((CustomSell)CA).CustomValue * 100, 0);
                    tooltipEventIconLeft.tooltipText = helper.Replace("id_message_description_custom_sell");
                }

                eventIconLeft.gameObject.SetActive(true);
                tradeIconHidden = false;
                continue;
            }
        }

        if(tradeIconHidden)
            eventIconLeft.gameObject.SetActive(false);

        //Handle town events
        if(EventController.instance.IsEventRunning(town, EventController.EventType.ET_FIRE))
        {
            // Fire is checked before plague, so a town with both shows only the fire icon.
            eventIconRight.gameObject.SetActive(true);
            tooltipEventIconRight.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_message_event_townfire_tooltip");
            eventIconRight.sprite = SpriteManager.instance.fireIcon;
        }
        else if(EventController.instance.IsEventRunning(town, EventController.EventType.ET_PLAGUE))
        {
            eventIconRight.gameObject.SetActive(true);
            LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
            helper.AddKeyForString(LocalizationManager.instance.GetLocalizedValue(town.name), 0);
            // Expects the town to hold a Plague quest while the plague event runs, since its count
            // and requested good fill the tooltip.
            helper.AddKeyForValue(town.allQuests.Find(x => x.type == QuestPrototype.QuestType.Plague).count, 0);
            helper.AddKeyForGood(GameController.instance.mBaseGoods[town.allQuests.Find(x => x.type == QuestPrototype.QuestType.Plague).requestedGoods].mGoodNameID, 0);
            tooltipEventIconRight.tooltipText = helper.Replace("id_message_event_plague_tooltip");
            eventIconRight.sprite = SpriteManager.instance.plagueIcon;
        }
        else
        {
            eventIconRight.gameObject.SetActive(false);
        }

        // A mostNeededGood of 0 means no good, and the icon is hidden.
        if(town.townSimulation.mostNeededGood != 0)
        {
            string goodName = GameController.instance.mBaseGoods[town.townSimulation.mostNeededGood].mGoodNameID;
            goodIcon.sprite = GameController.instance.goodIcons[goodName];
            this.goodIcon.gameObject.SetActive(true);
            LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
            helper.AddKeyForGood(GameController.instance.mBaseGoods[town.townSimulation.mostNeededGood].mGoodNameID, 0);
            tooltipGoodIcon.tooltipText = helper.Replace("id_ui_tooltip_most_wanted_to_buy");
        }
        else
        {
            this.goodIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Compares the population with the value stored on the last call. initAfterSpawn sets both to
    /// the same value, so the first call shows a stable town.
    /// </summary>
    public void UpdatePopulationSlider(bool initAfterSpawn = false)
    {
        population = town.market.population;
        if(initAfterSpawn)
            lastPopulation = population;

        // For example, last 500 and now 520 gives Growing with the positive colour, and 480 gives
        // Shrinking.
        if(population > lastPopulation)
        {
            town.growth = TownGrowth.Growing;
            sliderFill.color = UIStyleConfig.instance.positiveAlertColor;
        }
        else if(population < lastPopulation)
        {
            town.growth = TownGrowth.Shrinking;
            sliderFill.color = UIStyleConfig.instance.negativeAlertColor;
        }
        else
        {
            town.growth = TownGrowth.Stable;
            sliderFill.color = UIStyleConfig.instance.stagnantColor;
        }

        // A running fire or plague forces Shrinking whatever the trend. On the first call after it
        // ends, the state is forced to Stable once, and later calls compare populations normally.
        if (EventController.instance.IsEventRunning(town, EventController.EventType.ET_FIRE) 
            || EventController.instance.IsEventRunning(town, EventController.EventType.ET_PLAGUE))
        {
            town.growth = TownGrowth.Shrinking;
            sliderFill.color = UIStyleConfig.instance.negativeAlertColor;
            hadFireOrPlague = true;
        }
        else if(hadFireOrPlague)
        {
            hadFireOrPlague = false;
            town.growth = TownGrowth.Stable;
            sliderFill.color = UIStyleConfig.instance.stagnantColor;
        }

        populationSlider.minValue = 0;
        // Every town uses the same scale, the maximum population of townLevel entry 3.
        populationSlider.maxValue = GameController.instance.townLevel[3].maximumPopulation;
        populationSlider.value = population;

        // Stored for the comparison on the next call.
        lastPopulation = population;

        GameController.instance.ui.CheckTownMenuForTownDataChange(town);
    }

    public void OnPointerClick(PointerEventData data)
    {
        // A click on the crest is forwarded to the town's selectable, so it acts like a click on
        // the town itself.
        town.selectable.OnClick(data);
    }

    public void SetHighlight(bool active)
    {
        hightlight.SetActive(active);
    }
}
