/*
 * A council window for picking a good and setting either a trade ban or a customs rate on buying
 * or selling it, then handing the choice to the callback the opener assigned. InitAndShow or
 * InitAndShowForEdit sets the mode and fields and shows the window. Opening rebuilds the list of
 * goods, and clicking an item selects that good and shows the detail element. OK calls
 * onBanDecided or onCustomsDecided according to the mode, then clears both callbacks and closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CouncilBanAndCustomsWindow : WindowController
{
	public Text title;
	public Text banOrCustomElementTitle;
	public GameObject banOrCustomsElement;
	public GameObject goodItemPrefab;
	public GameObject objectContainer;
	public StyledButton buttonOk;
	public StyledButton buttonCancel;
	public Slider customsSlider;
	public Text customsValue;
	public Text customsText;
	public Toggle sellToggle;
	public Text sellText;
	public Toggle buyToggle;
	public Text buyText;
	public Image goodImage;
	public Text goodName;

	public delegate void OnBanDecided(goodId good, bool isBuyBan);
	public delegate void OnCustomsDecided(goodId good, float value, bool isBuyCustom);
	public OnBanDecided onBanDecided;
	public OnCustomsDecided onCustomsDecided;

	private bool isBan;
	List<GameObject> objectsInList = new List<GameObject>();
	/// <summary>
	/// A value of -1 marks that no good is chosen yet.
	/// </summary>
	goodId selectedGood = (goodId)(-1);
	/// <summary>
	/// Raised while the code itself sets the toggles, so the click handlers ignore those changes.
	/// </summary>
	private bool ignoreToggleValueChange = false;

    public void InitAndShow(bool isBan)
	{
		InitAndShowForEdit(isBan, (goodId)(-1), 0, true);
		// InitAndShowForEdit shows the detail element, so it is hidden again until the player
		// clicks a good.
		banOrCustomsElement.SetActive(false);
	}

	public void InitAndShowForEdit(bool isBan, goodId good, float customs, bool isBuyBan)
	{
		customsSlider.gameObject.SetActive(!isBan);
		customsValue.gameObject.SetActive(!isBan);
		customsText.gameObject.SetActive(!isBan);
		this.isBan = isBan;

		ignoreToggleValueChange = true;
		sellToggle.isOn = !isBuyBan;
		buyToggle.isOn = isBuyBan;
		ignoreToggleValueChange = false;

		selectedGood = good;
		banOrCustomsElement.SetActive(true);
		// The icon and name are shown only for a real good, not for the -1 placeholder.
		if (good != (goodId)(-1))
		{
			OnSelectItem(good);
		}
		// The slider holds percent and OK divides by 100: customs 0.125 gives slider 12.5 and the
		// text "12.5%".
		customsValue.text = (System.Math.Round(100 * customs, 2)).ToString() + "%";
		customsSlider.value = 100 * customs;
		if (isBan)
		{
			sellText.text = LocalizationManager.instance.GetLocalizedValue("id_message_title_trade_ban_sell");
			buyText.text = LocalizationManager.instance.GetLocalizedValue("id_message_title_trade_ban_buy");
			title.text = LocalizationManager.instance.GetLocalizedValue("id_title_trade_ban");
			banOrCustomElementTitle.text = LocalizationManager.instance.GetLocalizedValue("id_title_trade_ban");
		}
		else
		{
			sellText.text = LocalizationManager.instance.GetLocalizedValue("id_message_title_custom_sell");
			buyText.text = LocalizationManager.instance.GetLocalizedValue("id_message_title_custom_buy");
			title.text = LocalizationManager.instance.GetLocalizedValue("id_title_custom");
			banOrCustomElementTitle.text = LocalizationManager.instance.GetLocalizedValue("id_title_custom");
		}
		ShowWindow(false);
	}

	public void OnBuyToggleClicked()
	{
		// The two toggles work as a pair: clicking one turns it on and the other off.
		if (!ignoreToggleValueChange)
		{
			ignoreToggleValueChange = true;
			sellToggle.isOn = false;
			buyToggle.isOn = true;
			ignoreToggleValueChange = false;
		}
    }

	public void OnSellToggleClicked()
	{
		if (!ignoreToggleValueChange)
		{
			ignoreToggleValueChange = true;
			buyToggle.isOn = false;
			sellToggle.isOn = true;
			ignoreToggleValueChange = false;
		}
    }

	protected override void OnInit()
	{

	}

	protected override void OnWindowOpened()
	{
		// Items from an earlier opening are destroyed first, so reopening does not list the goods
		// twice.
		foreach (GameObject obj in objectsInList)
		{
			Destroy(obj);
		}
		objectsInList.Clear();
		foreach (KeyValuePair<goodId, Good> kvp in GameController.instance.mBaseGoods)
		{
			// American goods are listed only after America is discovered.
			if (GameController.instance.americaDiscovered || !GameController.instance.IsAmericanGood(kvp.Key))
			{
				GameObject newElement = Instantiate(goodItemPrefab, objectContainer.transform);
				objectsInList.Add(newElement);
				GoodSelectionItem item = newElement.GetComponent<GoodSelectionItem>();
				item.SetDataItemOnly(kvp.Key);
				item.OnSelectItem += OnSelectItem;
			}
		}
	}

	protected override void OnUpdate()
	{

	}

	protected override void OnWindowClosed()
	{
		banOrCustomsElement.SetActive(false);
		onCustomsDecided = null;
		onBanDecided = null;
	}

	public void OnCustomsSliderChanged()
	{
		// The text rounds the slider's percent value to two decimals.
		customsValue.text = (System.Math.Round(customsSlider.value, 2)).ToString() + "%";
	}

	void OnSelectItem(goodId id)
	{
		selectedGood = id;
		goodImage.sprite = GameController.instance.GetIconFromGoodId(id);
		goodName.text = LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[id].mGoodNameID);
		banOrCustomsElement.SetActive(true);
	}

	public void OnOkClicked()
	{
		if (isBan)
		{
			if (onBanDecided != null)
			{
				// The buy flag is the opposite of the sell toggle.
				onBanDecided(selectedGood, !sellToggle.isOn);
			}
		}
		else
		{
			if (onCustomsDecided != null)
			{
				onCustomsDecided(selectedGood, customsSlider.value / 100f, !sellToggle.isOn);
			}
		}
		// Both callbacks are cleared, so a later opening reaches only the callback assigned for
		// it.
		onCustomsDecided = null;
		onBanDecided = null;
		CloseWindow();
	}
}
