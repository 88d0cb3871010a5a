/*
 * Shows, for three good categories of the current town, how well each of four quality tiers is
 * supplied, and lists the known goods of each tier as icons. OnInit caches the image, text and
 * grid under each tier's slider and row, then SetupItems sorts the known goods into a 3-by-4 table
 * and spawns one icon per good. OnUpdatePage rebuilds that table and shows only tiers whose
 * consumption is above zero. It then splits the available height between tiers in proportion to
 * consumption while keeping a minimum row height, and fills sliders, icons and an explanatory text
 * from the town's fulfillment percentages. The per-category arrays and the goods table share the
 * same row and tier indexes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopulationMenuPage : TabPageController {

    [System.Serializable]
    public struct lsWrapper {
        public RectTransform[] transforms;
        public Slider[] sliders;
        public Image[] imagePerSlider;
        public Text[] textPerSlider;
        public Transform[] gridPerCategory;
        /// <summary>
        /// Key used to look up this row's fulfillment percentages in the town simulation.
        /// </summary>
        public goodCategory category;
        public Image[] positiveIcon;
        public Image[] negativeIcon;
        public Image[] satisfiedIcon;
        public Image[] notSatisfiedIcon;
    }

    [SerializeField]
    Text header;
    [SerializeField]
    lsWrapper[] elementsAndSliders;
    [SerializeField]
    RectTransform totalHeight;
    [SerializeField]
    RectTransform dividerLinesHeight;
    [SerializeField]
    GameObject[] dividerImage;
    [SerializeField]
    RectTransform minHeightCategory;
    [SerializeField]
    RectTransform minHeightCategorySmall;
    [Header("Colors")]
    [SerializeField]
    Color inProgressColor;
    [SerializeField]
    Color doneColor;
    [SerializeField]
    Color positiveTextColor;
    [SerializeField]
    Color negativeTextColor;
    /// <summary>
    /// Indexed by category row, one banner and one text per row.
    /// </summary>
    [SerializeField]
    GameObject[] explanatoryTextBG;
    [SerializeField]
    Text[] explanatoryText;
    TownMenuController townMenuController;
    /// <summary>
    /// Rows are categories (0 clothing, 1 nutrition, 2 utility) and columns are quality tiers. A
    /// cell stays null when no known good falls into it. Rebuilt by every SetupItems call.
    /// </summary>
    List<Good>[,] goodsByTypeAndCategory;
    /// <summary>
    /// Icons spawned by SetupItems. They are destroyed and replaced on each call.
    /// </summary>
    List<GameObject> visibleGoods = new List<GameObject>();
    protected override void OnInit()
    {
        townMenuController = (TownMenuController)WindowController;

        // Exactly three rows and four tiers are assumed, so elementsAndSliders needs at least
        // three entries with at least four sliders and transforms each. The three per-tier arrays
        // are replaced here with new four-slot arrays filled from the scene, so inspector values
        // for them are not used.
        for (int i = 0; i < 3; i++)
        {
            elementsAndSliders[i].imagePerSlider = new Image[4];
            elementsAndSliders[i].textPerSlider = new Text[4];
            elementsAndSliders[i].gridPerCategory = new Transform[4];
            for (int j = 0; j < 4; j++)
            {
                elementsAndSliders[i].imagePerSlider[j] = elementsAndSliders[i].sliders[j].GetComponentInChildren<Image>();
                elementsAndSliders[i].textPerSlider[j] = elementsAndSliders[i].sliders[j].GetComponentInChildren<Text>();
                // The grid is the first GridLayoutGroup found on the row or its children.
                // SetupItems parents the good icons under it.
                elementsAndSliders[i].gridPerCategory[j] = elementsAndSliders[i].transforms[j].gameObject.GetComponentInChildren<GridLayoutGroup>().transform;
            }
        }

        SetupItems();
    }

    protected override void OnShowPage()
    {
        // Refreshes the content before reporting that the consumption page of the current town was
        // opened.
        OnUpdatePage();
        MissionManager.instance.OnMissionEvent(new MissionEventOpenTownConsumption(true, this.townMenuController.CurrentTown));
    }

    protected override void OnUpdatePage()
    {
        // Goods are re-sorted on every update, so goods that become known in the town show up
        // without reopening the page.
        SetupItems();

        //Percentage
        TownSimulation sim = townMenuController.CurrentTown.townSimulation;
        header.text = sim.GetConsumptionPeriodText();

        // Profiles are looked up by market level and indexed by the same row number i as
        // elementsAndSliders, so their order must match the category order used in SetupItems.
        GoodCategoryProfile[] profiles = GameController.instance.levelProfilesPerGood[townMenuController.CurrentMarket.level];

        // Records which tiers of the current row have consumption. It is overwritten for each row
        // and only read within the same iteration, for the satisfied and not-satisfied icons.
        bool[] consumptionExists = new bool[4];
        for (int i = 0; i < 3; i++)
        {
            float overallConsumption = 0f;
            int percentages = 0;
            // Each of the four tiers is shown only when its consumption is above zero, and
            // percentages counts the shown tiers.
            if (profiles[i].basicConsumption > 0f)
            {
                percentages++;
                elementsAndSliders[i].textPerSlider[0].gameObject.SetActive(true);
                elementsAndSliders[i].gridPerCategory[0].gameObject.SetActive(true);
                consumptionExists[0] = true;
            } else
            {
                elementsAndSliders[i].textPerSlider[0].gameObject.SetActive(false);
                elementsAndSliders[i].gridPerCategory[0].gameObject.SetActive(false);
                consumptionExists[0] = false;
            }
            if (profiles[i].plainConsumption > 0f)
            {
                percentages++;
                dividerImage[i * 3 + 2].SetActive(true);
                elementsAndSliders[i].textPerSlider[1].gameObject.SetActive(true);
                elementsAndSliders[i].gridPerCategory[1].gameObject.SetActive(true);
                consumptionExists[1] = true;
            } else
            {
                dividerImage[i * 3 + 2].SetActive(false);
                elementsAndSliders[i].textPerSlider[1].gameObject.SetActive(false);
                elementsAndSliders[i].gridPerCategory[1].gameObject.SetActive(false);
                consumptionExists[1] = false;
            }
            if (profiles[i].nobleConsumption > 0f)
            {
                percentages++;
                dividerImage[i * 3 + 1].SetActive(true);
                elementsAndSliders[i].textPerSlider[2].gameObject.SetActive(true);
                elementsAndSliders[i].gridPerCategory[2].gameObject.SetActive(true);
                consumptionExists[2] = true;
            } else
            {
                dividerImage[i * 3 + 1].SetActive(false);
                elementsAndSliders[i].textPerSlider[2].gameObject.SetActive(false);
                elementsAndSliders[i].gridPerCategory[2].gameObject.SetActive(false);
                consumptionExists[2] = false;
            }
            if (profiles[i].luxuryConsumption > 0f)
            {
                percentages++;
                dividerImage[i * 3 + 0].SetActive(true);
                elementsAndSliders[i].textPerSlider[3].gameObject.SetActive(true);
                elementsAndSliders[i].gridPerCategory[3].gameObject.SetActive(true);
                consumptionExists[3] = true;
            } else
            {
                dividerImage[i * 3 + 0].SetActive(false);
                elementsAndSliders[i].textPerSlider[3].gameObject.SetActive(false);
                elementsAndSliders[i].gridPerCategory[3].gameObject.SetActive(false);
                consumptionExists[3] = false;
            }

            overallConsumption += profiles[i].basicConsumption;
            overallConsumption += profiles[i].plainConsumption;
            overallConsumption += profiles[i].nobleConsumption;
            overallConsumption += profiles[i].luxuryConsumption;
            // Each shown tier reserves one divider height. For example, a total of 400 with
            // dividers of 10 and three shown tiers leaves 370 for the rows.
            float heightForContent = totalHeight.rect.height - percentages * dividerLinesHeight.rect.height;

            // All positive and negative icons are hidden, then the first ones are turned back on,
            // one per shown tier, so these arrays need at least that many entries.
            for (int j = 0; j < elementsAndSliders[i].positiveIcon.Length; j++)
            {
                elementsAndSliders[i].positiveIcon[j].gameObject.SetActive(false);
                elementsAndSliders[i].negativeIcon[j].gameObject.SetActive(false);
            }
            for (int j = 0; j < percentages; j++)
            {
                elementsAndSliders[i].positiveIcon[j].gameObject.SetActive(true);
                elementsAndSliders[i].negativeIcon[j].gameObject.SetActive(true);
            }
      
            // Rows get height in proportion to consumption. With consumptions 1, 1, 2 and 0 and
            // 370 available, the factor is 92.5 and the heights are 92.5, 92.5, 185 and 0.
            float factor = heightForContent / overallConsumption;

            float[] contentHeights = {
                factor * profiles[i].basicConsumption,
                factor * profiles[i].plainConsumption,
                factor * profiles[i].nobleConsumption,
                factor * profiles[i].luxuryConsumption
            };

            // Only shown tiers (height above zero) are raised to their minimum. Hidden tiers keep
            // zero height and can never give height away, since zero is not above a minimum.
            for(int j = 0; j < contentHeights.Length; j++)
            {
                if(contentHeights[j] > 0)
                {
                    float minHeight = minHeightCategory.rect.height;
                    // Tiers with no goods or at most four goods use the smaller minimum, matching
                    // the smaller grid cell size chosen in SetupItems.
                    if (goodsByTypeAndCategory[i, j] == null || goodsByTypeAndCategory[i, j].Count <= 4)
                    {
                        minHeight = minHeightCategorySmall.rect.height;
                    }
                    if(contentHeights[j] < minHeight)
                    {
                        // Steals the missing height one pixel at a time from other rows still
                        // above the minimum, cycling through them in order. The loop stops
                        // early when a full pass finds no other row that can give height.
                        int heightMissing = Mathf.CeilToInt(minHeight - contentHeights[j]);
                        // For example, heights 40, 200, 150 and 0 with a minimum of 60 leave 20
                        // pixels missing for row 0. Rows 1 and 2 give in turn, ten each, ending at
                        // 60, 190, 140 and 0.
                        int l = 0;
                        int stepsWithoutDonor = 0;
                        while(heightMissing > 0 && stepsWithoutDonor < contentHeights.Length)
                        {
                            if(l != j)
                            {
                                float minHeight2 = minHeightCategory.rect.height;
                                if (goodsByTypeAndCategory[i, j] == null || goodsByTypeAndCategory[i, j].Count <= 4)
                                {
                                    minHeight2 = minHeightCategorySmall.rect.height;
                                }
                                if (contentHeights[l] > minHeight2)
                                {
                                    contentHeights[l]--;
                                    contentHeights[j]++;
                                    heightMissing--;
                                    // Set to -1 so the increment below brings it back to zero
                                    // after a donation.
                                    stepsWithoutDonor = -1;
                                }
                            }
                            stepsWithoutDonor++;
                            l++;
                            // Wraps back to row 0 after the last row.
                            l %= contentHeights.Length;
                        }
                    }                  
                }
            }

            // Only the height changes, and each row keeps its current width.
            elementsAndSliders[i].transforms[0].sizeDelta = new Vector2(elementsAndSliders[i].transforms[0].sizeDelta.x, contentHeights[0]);
            elementsAndSliders[i].transforms[1].sizeDelta = new Vector2(elementsAndSliders[i].transforms[1].sizeDelta.x, contentHeights[1]);
            elementsAndSliders[i].transforms[2].sizeDelta = new Vector2(elementsAndSliders[i].transforms[2].sizeDelta.x, contentHeights[2]);
            elementsAndSliders[i].transforms[3].sizeDelta = new Vector2(elementsAndSliders[i].transforms[3].sizeDelta.x, contentHeights[3]);

            Dictionary<goodCategory, GoodCategoryPercentage> fulfillments;
            // When the current and previous fulfillment references differ, the previous
            // percentages are displayed. Otherwise the current ones are.
            if (sim.needFulfillmentPercentages != sim.needFulfillmentPercentagesPrevious)
            {
                fulfillments = sim.needFulfillmentPercentagesPrevious;
            } else
            {
                fulfillments = sim.needFulfillmentPercentages;
            }

            bool someResourceNotCovered = false;
            bool someResourceCovered = false;
            for(int j = 0; j < 4; j++)
            {
                // percentage is indexed by tier in the same order as the sliders. The dictionary
                // indexer throws KeyNotFoundException when the row's category has no entry.
                elementsAndSliders[i].sliders[j].value = fulfillments[elementsAndSliders[i].category].percentage[j];

                elementsAndSliders[i].notSatisfiedIcon[j].gameObject.SetActive(false);
                elementsAndSliders[i].satisfiedIcon[j].gameObject.SetActive(false);
                // A tier at 100 or more counts as covered and shows the covered-until text.
                // Otherwise the rounded percentage is shown, for example 57.6 as 58%. The
                // satisfied or not-satisfied icon appears only for tiers with consumption.
                if (fulfillments[elementsAndSliders[i].category].percentage[j] >= 100f)
                {
                    elementsAndSliders[i].imagePerSlider[j].color = doneColor;
                    elementsAndSliders[i].textPerSlider[j].enabled = true;
                    elementsAndSliders[i].textPerSlider[j].text = sim.GetCoveredUntilText(elementsAndSliders[i].category);
                    elementsAndSliders[i].satisfiedIcon[j].gameObject.SetActive(consumptionExists[j]);
                    someResourceCovered = true;
                } else
                {
                    elementsAndSliders[i].textPerSlider[j].enabled = true;
                    elementsAndSliders[i].textPerSlider[j].text = Mathf.RoundToInt(fulfillments[elementsAndSliders[i].category].percentage[j]).ToString() + "%";
                    elementsAndSliders[i].imagePerSlider[j].color = inProgressColor;
                    elementsAndSliders[i].notSatisfiedIcon[j].gameObject.SetActive(consumptionExists[j]);
                    someResourceNotCovered = true;
                }
            }


            // All four tiers count here, including hidden ones. A mix of covered and uncovered
            // tiers hides the banner, all covered shows the growth text, and none covered shows
            // the shrink text.
            explanatoryTextBG[i].SetActive(true);
            if (someResourceCovered)
            {
                if (someResourceNotCovered)
                {
                    explanatoryTextBG[i].SetActive(false);
                } else
                {
                    explanatoryText[i].text = LocalizationManager.instance.GetLocalizedValue("id_ui_population_grow_waiting");
                }
            } else
            {
                // The number shown is 36 minus noLockDuration. For example, 30 gives 6, which is
                // inserted as placeholder 0 of the plural text, while exactly 1 uses the singular
                // text.
                if ((36 - fulfillments[elementsAndSliders[i].category].noLockDuration) != 1)
                {
                    LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
                    dict.AddKeyForValue((36 - fulfillments[elementsAndSliders[i].category].noLockDuration), 0);
                    explanatoryText[i].text = dict.Replace("id_ui_population_shrink_duration");
                } else
                {
                    explanatoryText[i].text = LocalizationManager.instance.GetLocalizedValue("id_ui_population_shrink_duration_singular");
                }
            }
        }
    }

    void SetupItems()
    {
        //Filter items and put them in categories
        goodsByTypeAndCategory = new List<Good>[3, 4];
        // Every grid is switched back on here, and OnUpdatePage then hides the ones whose tier has
        // no consumption.
        for (int i = 0; i < 3; i++)
        {
            foreach(Transform t in elementsAndSliders[i].gridPerCategory)
            {
                t.gameObject.SetActive(true);
            }
        }

        // Goods not known in the current town, or whose category or quality has no row or column,
        // are left out. Category maps clothing to row 0, nutrition to 1 and utility to 2. Quality
        // maps basic to column 0 through luxury to 3.
        foreach(KeyValuePair<goodId, Good> pair in GameController.instance.mBaseGoods)
        {
            int categoryIndex = -1;
            if(!GameController.instance.IsGoodKnownInTown(pair.Key, townMenuController.CurrentTown))
            {
                continue;
            }
            if (pair.Value.category == goodCategory.nutrition)
            {
                categoryIndex = 1;
            } else if (pair.Value.category == goodCategory.clothing)
            {
                categoryIndex = 0;
            } else if (pair.Value.category == goodCategory.utility)
            {
                categoryIndex = 2;
            }


            int typeIndex = -1;
            if(pair.Value.mQuality == goodQuality.basic)
            {
                typeIndex = 0;
            } else if (pair.Value.mQuality == goodQuality.plain)
            {
                typeIndex = 1;
            } else if (pair.Value.mQuality == goodQuality.noble)
            {
                typeIndex = 2;
            } else if (pair.Value.mQuality == goodQuality.luxury)
            {
                typeIndex = 3;
            }

            if(categoryIndex != -1 && typeIndex != -1)
            {
                // Cells are created lazily, so a null cell means there are no known goods of that
                // kind.
                if(goodsByTypeAndCategory[categoryIndex, typeIndex] == null)
                {
                    goodsByTypeAndCategory[categoryIndex, typeIndex] = new List<Good>();
                }
                goodsByTypeAndCategory[categoryIndex, typeIndex].Add(pair.Value);
            }
        }

        // Icons from the previous call are destroyed before new ones are spawned, so repeated
        // calls do not stack duplicates.
        foreach(GameObject go in visibleGoods)
        {
            Destroy(go);
        }
        visibleGoods.Clear();

        //Visualize
        for(int i = 0; i < 3; i++)
        {
            for(int j = 0; j < 4; j++)
            {
                if(goodsByTypeAndCategory[i,j] != null)
                {
                    if(goodsByTypeAndCategory[i,j].Count <= 4)
                    {
                        // Tiers with at most four goods copy the cell size of the small template
                        // grid, and larger tiers copy that of the regular template.
                        elementsAndSliders[i].gridPerCategory[j].GetComponent<GridLayoutGroup>().cellSize = minHeightCategorySmall.GetComponentInChildren<GridLayoutGroup>().cellSize;
                    } else
                    {
                        elementsAndSliders[i].gridPerCategory[j].GetComponent<GridLayoutGroup>().cellSize = minHeightCategory.GetComponentInChildren<GridLayoutGroup>().cellSize;
                    }
                    foreach (Good g in goodsByTypeAndCategory[i, j])
                    {
                        // Each good gets a plain GameObject holding its icon and a tooltip keyed
                        // by its name id.
                        GameObject go = new GameObject();
                        Image icon = go.AddComponent<Image>();

                        icon.sprite = GameController.instance.GetIconFromGoodId((goodId)g.mID);
                        TooltipTrigger tooltipTrigger = go.AddComponent<TooltipTrigger>();
                        tooltipTrigger.SetAndDisplayNewKey("id_goodname_" + g.mGoodNameID);
                        tooltipTrigger.enabled = true;

                        // worldPositionStays is false so the icon is placed by the grid's layout
                        // instead of keeping a world position.
                        go.transform.SetParent(elementsAndSliders[i].gridPerCategory[j],false);

                        visibleGoods.Add(go);
                    }
                }
            }
        }
    }
}
