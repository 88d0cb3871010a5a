/*
 * Fills a row describing one good: its icon, localized name and volume, an optional count and
 * price, and a tooltip listing category, quality and volume. SetData treats -1 as no value for
 * count and price. SetDataItemOnly uses that to show only the good, with the numeric fields
 * hidden. Clicking the row reports the stored good id to OnSelectItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoodSelectionItem : MonoBehaviour
{
    [Header("Good Info Components")]
    [SerializeField]
    private Image goodIconImage;
    [SerializeField]
    private Text goodNameText;
    [SerializeField]
    private Text countText;
    [SerializeField]
    private Text priceText;
    [SerializeField]
    private GameObject informationNotAvailable;
    [SerializeField]
    private TooltipTrigger tooltipPrice;
    [SerializeField]
    private TooltipTrigger tooltipGood;
    [SerializeField]
    private Text volumeText;

    public delegate void ItemClick(goodId good);
    public ItemClick OnSelectItem;

    goodId good;

    public void SetDataItemOnly(goodId good)
    {
        SetData(good, -1, -1, string.Empty);
        tooltipPrice.enabled = false;
        informationNotAvailable.SetActive(false);
        countText.gameObject.SetActive(false);
        priceText.gameObject.SetActive(false);
        volumeText.gameObject.SetActive(false);
    }

    public void SetData(goodId good, float price, int count, string tooltipPriceKey)
    {
        this.good = good;
        goodIconImage.sprite = GameController.instance.GetIconFromGoodId(good);
        goodNameText.text = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[good].mGoodNameID);
        volumeText.text = GameController.instance.mBaseGoods[good].volume.ToString();
        // A count of -1 leaves the field blank; any other value, including other negatives, is
        // printed as it is.
        if (count == -1)
        {
            countText.text =  string.Empty;
        }
        else
        {
            countText.text = count.ToString();
        }
        // Prices of -1 and -2 both blank the field; any other price is rounded to two decimals, so
        // 3.456 shows as 3.46.
        if (price == -1)
        {
            priceText.text = string.Empty;
        }
        else if (price == -2)
        {
            priceText.text = string.Empty;
        }
        else
        {
            priceText.text = System.Math.Round(price, 2).ToString();
        }
        // The not-available marker appears whenever either value is negative, so SetDataItemOnly
        // switches it off again after calling SetData.
        informationNotAvailable.SetActive(count < 0 || price < 0);
        tooltipPrice.SetAndDisplayNewKey(tooltipPriceKey);
        SetTooltip();
    }

    public goodId GetGoodId()
    {
        return good;
    }

    private void SetTooltip()
    {
        // Each assignment adds one tooltip line; the first replaces any earlier text and the next
        // two append to it.
        tooltipGood.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_ui_category") + ": "
        + LocalizationDictionaryHelper.LocalizeGoodCategory(good) + "\n";

        tooltipGood.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_ui_quality") + ": "
        + LocalizationDictionaryHelper.LocalizeGoodQuality(good) + "\n";

        tooltipGood.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_tooltip_volume") + ": "
        + GameController.instance.mBaseGoods[good].volume + "\n";
    }

    public void OnItemClick()
    {
        if (OnSelectItem != null)
        {
            OnSelectItem(good);
        }
    }

}
