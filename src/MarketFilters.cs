/*
 * Turns the market's trade-amount controls and its category and quality checkboxes into the state
 * that the market page reads: an integer package amount and two lists of selected enum values.
 * Three preset toggles (1, 10 and 100) and a slider are kept in step. The blockToggles and
 * blockSlider flags stop one control's handler from reacting while the other control is being set
 * from code. Each handler ends by calling UpdatePage on the linked MarketMenuPage, if one is
 * assigned. The select-all toggle sets every quality and category toggle, and UpdateToggleAll
 * keeps its state and label matching whether all of them are on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MarketFilters : MonoBehaviour
{
    //References
    [Header("Trade Amount")]
    [SerializeField] private Toggle amount1Toggle;
    [SerializeField] private Toggle amount10Toggle;
    [SerializeField] private Toggle amount100Toggle;
    [SerializeField] private Slider amountSlider;
    [SerializeField] private Text amountText;

    [Header("Categories and Qualities")]
    [SerializeField] private Toggle[] categoryToggles;
    [SerializeField] private Toggle[] qualityToggles;
    [SerializeField] private Toggle selectAllToggle;
    [SerializeField] private TooltipTrigger selectAllText;

    //Public attributes
    public MarketMenuPage MarketMenu
    {
        get { return marketMenu; }
        set { marketMenu = value; }
    }
    public List<goodQuality> Qualities
    {
        get { return qualities; }
    }
    public List<goodCategory> Categories
    {
        get { return categories; }
    }
    public int Amount
    {
        get { return amount; }
    }

    //Private attributes
    private MarketMenuPage marketMenu;
    /// <summary>
    /// Raised while toggles are written from code, so that OnAmountTogglesValueChanged, OnToggleAll
    /// and UpdateToggleAll return at once instead of reacting to those writes.
    /// </summary>
    private bool blockToggles = false;
    /// <summary>
    /// Raised while OnAmountTogglesValueChanged moves the slider, so that
    /// OnAmountSliderValueChanged ignores that move.
    /// </summary>
    private bool blockSlider = false;
    /// <summary>
    /// Stays 0 until the slider or a preset toggle sets it.
    /// </summary>
    private int amount = 0;
    private List<goodQuality> qualities = new List<goodQuality>();
    private List<goodCategory> categories = new List<goodCategory>();


    public void OnAmountSliderValueChanged()
    {
        if(blockSlider)
            return;

        // The slider value is cut to an int. Values 1, 10 and 100 switch on the matching preset
        // toggle. Any other value clears all three presets and becomes the amount directly: for
        // example, 37 gives amount 37 and the text "37".
        switch((int)amountSlider.value)
        {
            case 0:
                // A slider value of 0 is pushed back to 1, so zero never becomes the amount. The
                // amount itself is set only when the slider reports the new value and the case for
                // 1 runs.
                amountSlider.value = 1;
                break;
            case 1:
                // The preset cases only switch a toggle on. The amount and its text are set by
                // OnAmountTogglesValueChanged when that toggle reports the change.
                amount1Toggle.isOn = true;
                break;
            case 10:
                amount10Toggle.isOn = true;
                break;
            case 100:
                amount100Toggle.isOn = true;
                break;
            default:
                // The presets are cleared under blockToggles, so the toggle handler cannot snap
                // the slider back to 1, 10 or 100.
                blockToggles = true;
                amount1Toggle.isOn = false;
                amount10Toggle.isOn = false;
                amount100Toggle.isOn = false;
                amount = (int)amountSlider.value;
                amountText.text = amount.ToString();
                blockToggles = false;
                break;
        }

        if (marketMenu != null)
            marketMenu.UpdatePage();
    }

    public void OnAmountTogglesValueChanged()
    {
        // The sound plays before the guard, so toggle writes that are blocked still play it.
        SoundManager.instance.PlaySound("UI_close_element");

        if(blockToggles)
            return;

        blockSlider = true;

        // The first toggle found on wins, checked in the order 1, 10, 100, and the other two are
        // switched off, so the presets stay mutually exclusive. If none is on, the amount and
        // slider keep their old values and only the text is rewritten.
        if(amount1Toggle.isOn)
        {
            amount = 1;
            amountSlider.value = 1;
            blockToggles = true;
            amount10Toggle.isOn = false;
            amount100Toggle.isOn = false;
            blockToggles = false;
        }
        else if(amount10Toggle.isOn)
        {
            amount = 10;
            amountSlider.value = 10;
            blockToggles = true;
            amount1Toggle.isOn = false;
            amount100Toggle.isOn = false;
            blockToggles = false;
        }
        else if(amount100Toggle.isOn)
        {
            amount = 100;
            amountSlider.value = 100;
            blockToggles = true;
            amount1Toggle.isOn = false;
            amount10Toggle.isOn = false;
            blockToggles = false;
        }

        blockSlider = false;
        amountText.text = amount.ToString();

        if(marketMenu != null)
            marketMenu.UpdatePage();
    }

    /// <summary>
    /// Both lists are rebuilt from scratch on every change. Each toggle array is read at indexes 0
    /// to 3, so each must hold at least four toggles.
    /// </summary>
    public void OnToggleValueChanged()
    {
        SoundManager.instance.PlaySound("UI_close_element");

        qualities.Clear();
        if(qualityToggles[0].isOn)
            qualities.Add(goodQuality.basic);
        if(qualityToggles[1].isOn)
            qualities.Add(goodQuality.plain);
        if(qualityToggles[2].isOn)
            qualities.Add(goodQuality.noble);
        if(qualityToggles[3].isOn)
            qualities.Add(goodQuality.luxury);


        categories.Clear();
        if(categoryToggles[0].isOn)
            categories.Add(goodCategory.clothing);
        if(categoryToggles[1].isOn)
            categories.Add(goodCategory.nutrition);
        if(categoryToggles[2].isOn)
            categories.Add(goodCategory.utility);
        if(categoryToggles[3].isOn)
            categories.Add(goodCategory.none);

        // Keeps the select-all toggle and its label in step after a single toggle changes.
        UpdateToggleAll();

        if(marketMenu != null)
            marketMenu.UpdatePage();
    }

    /// <summary>
    /// The guard skips this handler when UpdateToggleAll sets selectAllToggle.isOn. While the flag
    /// is up, any OnToggleValueChanged call from the toggles still rebuilds the lists, but its
    /// UpdateToggleAll returns early.
    /// </summary>
    public void OnToggleAll()
    {
        if(blockToggles)
            return;
        blockToggles = true;

        foreach(var toggle in qualityToggles)
            toggle.isOn = selectAllToggle.isOn;

        foreach(var toggle in categoryToggles)
            toggle.isOn = selectAllToggle.isOn;

        blockToggles = false;

        if (marketMenu != null)
            marketMenu.UpdatePage();

        // Runs after the flag is lowered, so the label is set once all toggles hold their final
        // state.
        UpdateToggleAll();
    }

    private void UpdateToggleAll()
    {
        if(blockToggles)
            return;

        int counter = 0;
        foreach(var toggle in qualityToggles)
        {
            if(toggle.isOn)
                counter++;
        }

        foreach (var toggle in categoryToggles)
        {
            if(toggle.isOn)
                counter++;
        }

        // The flag keeps the write to selectAllToggle.isOn below from calling OnToggleAll and
        // overwriting every toggle.
        blockToggles = true;
        // Counts the toggles that are on across both arrays. For example, with 4 qualities and 4
        // categories, 7 on gives "select all" with the toggle off, and 8 on gives "deselect all"
        // with it on.
        if(counter < (qualityToggles.Length + categoryToggles.Length))
        {
            selectAllText.SetAndDisplayNewKey("id_ui_select_all");
            selectAllToggle.isOn = false;
        }
        else
        {
            selectAllText.SetAndDisplayNewKey("id_ui_deselect_all");
            selectAllToggle.isOn = true;
        }
        blockToggles = false;
    }
}
