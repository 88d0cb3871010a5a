/*
 * Fills a population needs panel for three good categories, each split into four consumption
 * tiers. Init first caches the Image and Text inside every slider. It then sizes each category's
 * four tier bars in proportion to the market level's consumption profile and sets each slider to
 * the tier's fulfilment percentage. Full tiers show how long they stay locked. Last it shows
 * whether the category grows or shrinks the population, with the related duration text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TownMenuPopulation : MonoBehaviour
{
    [HideInInspector]
    public TownMenu townMenu;

    /// <summary>
    /// One entry per category; transforms are sized in basic, plain, noble, luxury order and need
    /// four elements, as do sliders, while Init replaces imagePerSlider and textPerSlider.
    /// </summary>
    [System.Serializable]
    public struct lsWrapper
    {
        public RectTransform[] transforms;
        public Slider[] sliders;
        public Image[] imagePerSlider;
        public Text[] textPerSlider;
        public goodCategory category;
        public Text numberText;
        public Text durationAndLockedText;
    }

    public lsWrapper[] elementsAndSliders;

    public int totalHeight;

    public Color inProgressColor;
    public Color doneColor;

    public Color positiveTextColor;
    public Color negativeTextColor;

    public void Init()
    {
        // Only the first three entries are used; GetComponentInChildren also searches the slider's
        // own object, returning the first Image or Text found there or below.
        for (int i = 0; i < 3; i++)
        {
            elementsAndSliders[i].imagePerSlider = new Image[4];
            elementsAndSliders[i].textPerSlider = new Text[4];
            for (int ii = 0; ii < 4; ii++)
            {
                elementsAndSliders[i].imagePerSlider[ii] = elementsAndSliders[i].sliders[ii].GetComponentInChildren<Image>();
                elementsAndSliders[i].textPerSlider[ii] = elementsAndSliders[i].sliders[ii].GetComponentInChildren<Text>();
            }
        }
        TownSimulation townSimulation = townMenu.currentTown.townSimulation;
        // Profiles are looked up by the market's level and indexed by i, so entry i of
        // elementsAndSliders must match profile i.
        GoodCategoryProfile[] consumptionProfile = GameController.instance.levelProfilesPerGood[townMenu.currentMarket.level];
        for (int i = 0; i < 3; i++)
        {
            float totalWidth = 0f;
            totalWidth += consumptionProfile[i].basicConsumption;
            totalWidth += consumptionProfile[i].plainConsumption;
            totalWidth += consumptionProfile[i].nobleConsumption;
            totalWidth += consumptionProfile[i].luxuryConsumption;
            // Bars share totalHeight by consumption: with totalHeight 400 and consumptions 2, 1, 1
            // and 0 the factor is 100, giving heights 200, 100, 100 and 0.
            float factor = totalHeight / totalWidth;

            elementsAndSliders[i].transforms[0].sizeDelta = new Vector2(elementsAndSliders[i].transforms[0].sizeDelta.x, factor * consumptionProfile[i].basicConsumption);
            elementsAndSliders[i].transforms[1].sizeDelta = new Vector2(elementsAndSliders[i].transforms[1].sizeDelta.x, factor * consumptionProfile[i].plainConsumption);
            elementsAndSliders[i].transforms[2].sizeDelta = new Vector2(elementsAndSliders[i].transforms[2].sizeDelta.x, factor * consumptionProfile[i].nobleConsumption);
            elementsAndSliders[i].transforms[3].sizeDelta = new Vector2(elementsAndSliders[i].transforms[3].sizeDelta.x, factor * consumptionProfile[i].luxuryConsumption);
            for (int ii = 0; ii < 4; ii++)
            {
                elementsAndSliders[i].sliders[ii].value = townSimulation.needFulfillmentPercentages[elementsAndSliders[i].category].percentage[ii];

                // Only an exact 100 counts as done; the text then shows the tier's lockedDuration,
                // using the singular key when it is 1.
                if (townSimulation.needFulfillmentPercentages[elementsAndSliders[i].category].percentage[ii] == 100)
                {
                    elementsAndSliders[i].imagePerSlider[ii].color = doneColor;
                    elementsAndSliders[i].textPerSlider[ii].enabled = true;
                    if (townSimulation.needFulfillmentPercentages[elementsAndSliders[i].category].lockedDuration[ii] != 1)
                    {
                        LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();
                        helper.AddKeyForValue(townSimulation.needFulfillmentPercentages[elementsAndSliders[i].category].lockedDuration[ii]);
                        elementsAndSliders[i].textPerSlider[ii].text = helper.Replace("id_ui_population_remaining_months");
                    }
                    else
                    {
                        elementsAndSliders[i].textPerSlider[ii].text = LocalizationManager.instance.GetLocalizedValue("id_ui_population_remaining_months_singular");
                    }
                }
                else
                {
                    elementsAndSliders[i].textPerSlider[ii].enabled = false;
                    elementsAndSliders[i].imagePerSlider[ii].color = inProgressColor;
                }
            }

            elementsAndSliders[i].numberText.color = UIStyleConfig.instance.defaultTextColor;
            elementsAndSliders[i].durationAndLockedText.enabled = true;
            // A completed category shows +1000 with a waiting message; otherwise it shows -1000
            // and the time until shrinking.
            if (townSimulation.needFulfillmentPercentages[elementsAndSliders[i].category].completed)
            {
                elementsAndSliders[i].numberText.text = "+1000";
                elementsAndSliders[i].durationAndLockedText.text = LocalizationManager.instance.GetLocalizedValue("id_ui_population_grow_waiting");
                elementsAndSliders[i].durationAndLockedText.color = positiveTextColor;
            }
            else
            {
                // At 1000 or fewer people the figure is greyed out and its duration hidden, though
                // both texts are still filled below.
                if (townMenu.currentMarket.population <= 1000)
                {
                    elementsAndSliders[i].numberText.color = UIStyleConfig.instance.disabledTextColor;
                    elementsAndSliders[i].durationAndLockedText.enabled = false;
                }

                elementsAndSliders[i].numberText.text = "-1000";
                LocalizationDictionaryHelper helper = new LocalizationDictionaryHelper();

                // The value shown is 36 minus noLockDuration; for example noLockDuration 10 shows
                // 26.
                helper.AddKeyForValue(36 - townSimulation.needFulfillmentPercentages[elementsAndSliders[i].category].noLockDuration);
                elementsAndSliders[i].durationAndLockedText.text = helper.Replace("id_ui_population_shrink_duration");
                elementsAndSliders[i].durationAndLockedText.color = negativeTextColor;
            }
        }
    }
}
