/*
 * Holds the scene references of one reward or penalty slot: seven type icons, two tooltip
 * triggers, a value text and a standing change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward or penalty slot; DisableAll hides every type so the filling code can show just one.
/// </summary>
public class QuestBonusAndMalus : MonoBehaviour
{
    public GameObject typeMoney;
    public GameObject typeFamilyStanding;
    public GameObject typeHanseReputation;
    public GameObject typeCaptainPoints;
    public GameObject typeProvisions;
    /// <summary>
    /// Unlike the other type fields this is an Image, so DisableAll reaches its object through
    /// gameObject.
    /// </summary>
    public Image typeGoods;
    public GameObject typeDiplomaticPoints;

    public TooltipTrigger tooltipGoods;
    public TooltipTrigger tooltipValue;
    public Text value;

    public StandingValueChange standingValueChange;
    public void DisableAll()
    {
        typeMoney.gameObject.SetActive(false);
        typeFamilyStanding.gameObject.SetActive(false);
        typeHanseReputation.gameObject.SetActive(false);
        typeCaptainPoints.gameObject.SetActive(false);
        typeProvisions.gameObject.SetActive(false);
        typeGoods.gameObject.SetActive(false);
        typeDiplomaticPoints.gameObject.SetActive(false);
        // Only the value tooltip is switched off here; tooltipGoods and standingValueChange stay
        // as they are.
        tooltipValue.enabled = false;
        // Emptying the text means a refilled slot shows no earlier value.
        value.text = string.Empty;
    }
}
