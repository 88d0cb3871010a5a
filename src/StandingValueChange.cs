/*
 * Shows a reputation change as one to three plus or minus signs, in the positive or negative
 * color, and swaps the tooltip to the matching localized key.
 */
using UnityEngine;
using UnityEngine.UI;

public class StandingValueChange : MonoBehaviour
{
    public Text valueText;
    public TooltipTrigger tooltip;

    public void SetChange (float change)
    {
        string text = string.Empty;
        string tooltipKey = string.Empty;
        Color col;
        // Zero counts as positive. Each side has three bands set by GameController thresholds,
        // checked from the smallest magnitude outward. With thresholds of 5 and 15, a change of 10
        // gives "++" and 20 gives "+++".
        if (change >= 0)
        {
            col = UIStyleConfig.instance.positiveReputationChangeColor;
            if (change <= GameController.instance.maxSlightlyPositiveStandingChange)
            {
                text = "+";
                tooltipKey = "id_tooltip_slightly_positive";
            }
            else if (change <= GameController.instance.maxPositiveStandingChange)
            {
                text = "++";
                tooltipKey = "id_tooltip_positive";
            }
            else
            {
                text = "+++";
                tooltipKey = "id_tooltip_very_positive";
            }
        }
        else
        {
            col = UIStyleConfig.instance.negativeReputationChangeColor;
            // Negative bands compare with >= against the minimum thresholds, so a change equal to
            // a minimum stays in the milder band.
            if (change >= GameController.instance.minSlightlyNegativeStandingChange)
            {
                text = "-";
                tooltipKey = "id_tooltip_slightly_negative";
            }
            else if (change >= GameController.instance.minNegativeStandingChange)
            {
                text = "--";
                tooltipKey = "id_tooltip_negative";
            }
            else
            {
                text = "---";
                tooltipKey = "id_tooltip_very_negative";
            }
        }

        valueText.color = col;
        valueText.text = text;
        tooltip.SetAndDisplayNewKey(tooltipKey);
    }
}
