/*
 * Lets the player buy provisions for one convoy. It shows stored and maximum supplies, how long
 * they last, and a slider bounded by what the owner can afford and what still fits. Assigning
 * currentConvoy refreshes everything through UpdateValues. The slider's change handler keeps the
 * chosen amount and price text in step, and OnSupplyBought charges the owner, adds the supplies
 * and refreshes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class TownShipyardSupplies : MonoBehaviour
{
    public Text currentAmount;
    public Text lastingDuration;
    public Text amountToBuy;
    public Slider slider;
    public StyledButton buyButton;
    public TooltipTrigger tooltipBuySupplies;
    int minAmountToBuy;
    int maxAmountToBuy;
    int currentAmountToBuy;

    Convoy _currentConvoy;
    public Convoy currentConvoy
    {
        get { return _currentConvoy; }
        set
        {
            // A null assignment always refreshes, so the panel returns to its empty state even
            // when it already held null.
            if (_currentConvoy != value || value == null)
            {
                _currentConvoy = value;
                UpdateValues();
            }
        }
    }

    public void Init()
    {
        UpdateValues();
    }

    public void OnSliderValueChanged()
    {
        currentAmountToBuy = Mathf.RoundToInt(slider.value);
        UpdatePriceText();
    }

    public void OnSupplyBought()
    {
        float price = currentAmountToBuy * GameController.instance.generalConfig.pricePerSupply;
        if (price > currentConvoy.owner.Data.Money)
        {
            // If the amount costs more than the owner has, it is cut to what the money covers. For
            // example, money 100 at price 3 for 40 units gives 33 units for 99.
            currentAmountToBuy = Mathf.FloorToInt(currentConvoy.owner.Data.Money / GameController.instance.generalConfig.pricePerSupply);
            price = currentAmountToBuy * GameController.instance.generalConfig.pricePerSupply;

        }
        currentConvoy.AddSupplies(currentAmountToBuy);
        currentConvoy.owner.Money -= price;
        UpdateValues();
    }

    private void UpdatePriceText()
    {
		LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper ();
		dict.AddKeyForValue (currentAmountToBuy, DictionaryValueIndex.First);
		dict.AddKeyForValue ((float)System.Math.Round((currentAmountToBuy * GameController.instance.generalConfig.pricePerSupply), 2), DictionaryValueIndex.Second);
		amountToBuy.text = dict.Replace ("id_ui_amount_for_price");
    }

    public void UpdateValues()
    {
        if (currentConvoy != null)
        {
            currentAmount.text = currentConvoy.SuppliesTotal.ToString() + "/" + currentConvoy.TotalSupplySpace.ToString();
            Color color = new Color();
            color.r = 0.17254902f;
            color.g = 0.12156863f;
            color.b = 0.105882354f;
            color.a = 1f;
            currentAmount.GetComponent<TooltipTrigger>().enabled = false;
            // Empty stores turn the amount text red and enable its tooltip.
            if (currentConvoy.SuppliesTotal == 0)
            {
                color.r = 1f;
                color.g = 0.2784314f;
                color.b = 0.2784314f;

                currentAmount.GetComponent<TooltipTrigger>().enabled = true;
            }

            currentAmount.color = color;
            LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper ();
            dict.AddKeyForString (currentConvoy.NumDaysSupplySufficient.ToString(), DictionaryValueIndex.First);
            lastingDuration.text = dict.Replace ("id_ui_provisionslast");
            // The maximum is the smaller of the affordable count and the free space rounded up.
            // For example, money 50 at price 2 allows 25, and space 40 with 30.5 stored allows 10,
            // so the maximum is 10.
            maxAmountToBuy = Mathf.Min(Mathf.FloorToInt(currentConvoy.owner.Data.Money / GameController.instance.generalConfig.pricePerSupply),Mathf.CeilToInt(currentConvoy.TotalSupplySpace - currentConvoy.SuppliesTotal));
            // With nothing to buy, the slider is disabled and its minimum is set to 0.
            if (maxAmountToBuy<=0)
            {
                slider.enabled = false;
                minAmountToBuy = 0;
            }
            else
            {
                slider.enabled = true;
                minAmountToBuy = 1;
            }
            // The slider is reset to its minimum only when its range changes, so an unchanged
            // range keeps the player's chosen amount across refreshes.
            if (slider.minValue != minAmountToBuy || slider.maxValue != maxAmountToBuy)
            {
                slider.minValue = minAmountToBuy;
                slider.maxValue = maxAmountToBuy;
                slider.value = minAmountToBuy;
                currentAmountToBuy = minAmountToBuy;
            }
            UpdatePriceText();
            buyButton.SetActive(slider.enabled);
            if (slider.enabled)
            {
                tooltipBuySupplies.SetAndDisplayNewKey("id_ui_tooltip_buy_supplies");
            }
            else if (currentConvoy.TotalSupplySpace == currentConvoy.SuppliesTotal)
            {
                tooltipBuySupplies.SetAndDisplayNewKey("id_ui_tooltip_max_supplies");
                amountToBuy.text = LocalizationManager.instance.GetLocalizedValue("id_ui_tooltip_max_supplies");
            }
            else
            {
                tooltipBuySupplies.SetAndDisplayNewKey("id_ui_not_enough_money");
            }

        }
        else
        {
            currentAmount.text = "-/-";
            lastingDuration.text = string.Empty;
            amountToBuy.text = string.Empty;
            slider.enabled = false;
            buyButton.SetActive(false);
        }
    }
}
