/*
 * Fills one row of the marriage list with a candidate's portrait, faction, name and age, and with
 * the standing change that marrying them would bring. That change is adjusted by a trait of the
 * individual currently selected in the UI. SetData must run before Select, because Select opens
 * the detail view for the individual that SetData stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class MarriageListItem : MonoBehaviour
{
    public RawImage portrait;
    public FactionCrestAndFamilyIcon factionCrest;

    public Text factionName;
    public Text nameText;
    public Text ageText;

    public StandingValueChange valueChange;

    public Text buffValue;
    public RawImage buffPortrait;
    public BuffTooltip buffTooltip;

    /// <summary>
    /// Set by SetData and read by Select.
    /// </summary>
    Individual individual;

    MarriageList marriageList;

    public void SetData(Individual _individual, MarriageList _marriageList)
    {
        individual = _individual;


        marriageList = _marriageList;

        portrait.texture = GameController.GetPortraitForIndividual(individual);

        factionCrest.InitForPerson(individual);
        factionName.text = LocalizationDictionaryHelper.LocalizeFaction(individual.faction);

        nameText.text = individual.CompleteName;

        // Age is kept in months, so dividing by 12 gives years; for example, 300 months shows as
        // 25.
        ageText.text = (individual.age / 12).ToString();

        // The buff widgets are hidden first so that a reused row does not keep an earlier trait
        // bonus.
        buffValue.gameObject.SetActive(false);
        buffPortrait.gameObject.SetActive(false);

        float marriageCost = individual.substandingChangeForMarriage;

        // The bonus depends on whoever is selected in the UI; with no selection, the base change
        // is shown unchanged.
        Individual playerCharacter = GameController.instance.ui.currentSelectedIndividual;

        if (playerCharacter != null)
        {
            buffPortrait.texture = GameController.GetPortraitForIndividual(playerCharacter);

            // Righteous is checked before Mendacious, so at most one multiplier applies. With a
            // multiplier of 1.25, a base change of 8 becomes 10 and the label reads "+ 25%".
            if (playerCharacter.HasTrait(Trait.Righteous))
            {
                buffValue.gameObject.SetActive(true);
                buffPortrait.gameObject.SetActive(true);

                marriageCost *= GameController.instance.familyConfig.righteousStandingMultiplier;
                buffValue.color = UIStyleConfig.instance.positiveAlertColor;
                buffValue.text = "+ " + Mathf.RoundToInt((GameController.instance.familyConfig.righteousStandingMultiplier - 1f) * 100f) + "%";

                buffTooltip.SetTrait(Trait.Righteous, playerCharacter);
            }
            else if (playerCharacter.HasTrait(Trait.Mendacious))
            {
                buffValue.gameObject.SetActive(true);
                buffPortrait.gameObject.SetActive(true);

                // The mendacious multiplier scales the change the same way, and the label takes
                // the negative alert colour.
                marriageCost *= GameController.instance.familyConfig.mendaciousStandingMultiplier;
                buffValue.color = UIStyleConfig.instance.negativeAlertColor;
                buffValue.text = "- " + Mathf.RoundToInt((GameController.instance.familyConfig.righteousStandingMultiplier - 1f) * 100f) + "%";

                buffTooltip.SetTrait(Trait.Mendacious, playerCharacter);
            }
        }

        // The row displays the final value, scaled or not, as the standing change.
        valueChange.SetChange(marriageCost);
    }

    public void Select()
    {
        GameController.instance.ui.individualView.Init(individual, true);
    }
}
