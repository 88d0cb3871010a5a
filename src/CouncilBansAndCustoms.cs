/*
 * A council-screen slot for one trade ban or one customs duty on a good. Init picks ban or customs
 * mode. The add button opens the shared window to make a new entry, and a click on the slot opens
 * it to edit the current one. The window's callbacks store the good, the buy or sell direction and
 * the rate, then raise onSettingChanged. Remove resets the good to -1. Setting good or
 * elementEnabled rebuilds the icons, the buttons and the tooltip through UpdateGood.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CouncilBansAndCustoms : MonoBehaviour
{
	public StyledButton addGoodButton;
	public StyledButton removeGoodButton;
	public Image banImage;
	public Image customsImage;
	public Image goodImage;
	public Text customsText;
	public Image buyBanAndCustom;
	public Image sellBanAndCustom;
	public TooltipTrigger goodTooltip;

	public delegate void OnSettingChanged();
	public OnSettingChanged onSettingChanged;

	public CouncilBanAndCustomsWindow banAndCustomsWindow;
	/// <summary>
	/// Set only by Init. It chooses the ban or customs icon and the tooltip title.
	/// </summary>
	bool isBan;
	/// <summary>
	/// True means the entry applies to buying. It shows buyBanAndCustom and picks the buy tooltip
	/// title.
	/// </summary>
	public bool isBuyBanOrCustoms;

	public bool _enabled;
	private float _customs;
	public bool elementEnabled
	{
		get { return _enabled; } set { _enabled = value; UpdateGood(); }
	}

	public float customs
	{
		get { return _customs; }
		set { _customs = value;
			// Rate is a fraction. Example: 0.125 becomes Round(12.5, 2) and shows "12.5%".
			customsText.text = (System.Math.Round(100 * _customs, 2)).ToString() + "%";
		}
	}

	/// <summary>
	/// -1 is the "no good" value that every check compares against.
	/// </summary>
	goodId _good = (goodId)(-1);
	public goodId good
	{
		get { return _good; }
		set { _good = value; UpdateGood();
			// The slot can be clicked only while it is both active and enabled.
			GetComponent<StyledButton>().SetActive(_active && _enabled);
		}
	}

	bool _active;
	public bool elementActive
	{
		get { return _active; }
		// Turns the add and remove button components on or off. UpdateGood shows or hides their
		// GameObjects.
		set { _active = value; addGoodButton.SetActive(_active); removeGoodButton.SetActive(_active); GetComponent<StyledButton>().SetActive(_active && _enabled); }
	}

	public void Init(bool isBan)
	{
		this.isBan = isBan;
		UpdateIcons();
	}

	public void OnAddClicked()
	{
		banAndCustomsWindow.InitAndShow(isBan);
		banAndCustomsWindow.onCustomsDecided += OnCustomsDecided;
		banAndCustomsWindow.onBanDecided += OnBanDecided;
	}

	public void OnRemoveClicked()
	{
		good = (goodId)(-1);
		if (onSettingChanged != null)
		{
			onSettingChanged();
		}
    }

	public void OnBanDecided(goodId good, bool isBuyBan)
	{
		isBuyBanOrCustoms = isBuyBan;
		buyBanAndCustom.gameObject.SetActive(isBuyBan);
		sellBanAndCustom.gameObject.SetActive(!isBuyBan);
		// The direction must be stored first, because the good setter runs UpdateGood, which reads
		// isBuyBanOrCustoms for the tooltip and the buy/sell images.
		this.good = good;
		if(onSettingChanged != null)
		{
			onSettingChanged();
		}
    }

	public void OnClicked()
	{
		banAndCustomsWindow.InitAndShowForEdit(isBan, good, customs, isBuyBanOrCustoms);
		banAndCustomsWindow.onCustomsDecided += OnCustomsDecided;
		banAndCustomsWindow.onBanDecided += OnBanDecided;
    }

	public void OnCustomsDecided(goodId good, float value, bool isBuyCustom)
	{
		buyBanAndCustom.gameObject.SetActive(isBuyCustom);
		sellBanAndCustom.gameObject.SetActive(!isBuyCustom);
		isBuyBanOrCustoms = isBuyCustom;
		this.good = good;
		// The customs setter only updates the text, so it may come after the good.
		this.customs = value;
		if (onSettingChanged != null)
		{
			onSettingChanged();
		}
    }

	void UpdateIcons()
	{
		// Ban and customs icons appear only once a good is chosen.
		bool goodSelected = (good != (goodId)(-1));
		banImage.gameObject.SetActive(goodSelected && isBan);
		customsImage.gameObject.SetActive(goodSelected && !isBan);
		customsText.gameObject.SetActive(goodSelected && !isBan);
	}

	void UpdateGood()
	{
		bool goodSelected = false;
		if (good != (goodId)(-1))
		{
			goodImage.sprite = GameController.instance.GetIconFromGoodId(good);
			goodSelected = true;
		}
		goodImage.gameObject.SetActive(goodSelected);
		removeGoodButton.gameObject.SetActive(goodSelected && _enabled);
		addGoodButton.gameObject.SetActive(!goodSelected && _enabled);
		UpdateIcons();
		SetTooltip();
		// With no good, the tooltip text keeps its last value but is disabled.
		goodTooltip.enabled = goodSelected;
		buyBanAndCustom.gameObject.SetActive(isBuyBanOrCustoms && goodSelected);
		sellBanAndCustom.gameObject.SetActive(!isBuyBanOrCustoms && goodSelected);
	}

	void SetTooltip()
	{
		if (good != (goodId)(-1))
		{
			if (isBan)
			{
				if (isBuyBanOrCustoms)
				{
					goodTooltip.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_message_title_trade_ban_buy");
				}
				else
				{
					goodTooltip.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_message_title_trade_ban_sell");
				}
			}
			else
			{
				if (isBuyBanOrCustoms)
				{
					goodTooltip.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_message_title_custom_buy");
				}
				else
				{
					goodTooltip.tooltipText = LocalizationManager.instance.GetLocalizedValue("id_message_title_custom_sell");
				}
			}
			// The title is followed by the good's name, category, quality and volume, one per
			// line.
			goodTooltip.tooltipText += "\n" + LocalizationManager.instance.GetLocalizedValue("id_goodname_" + GameController.instance.mBaseGoods[good].mGoodNameID) + "\n";
			goodTooltip.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_ui_category") + ": " + LocalizationDictionaryHelper.LocalizeGoodCategory(good) + "\n";
			goodTooltip.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_ui_quality") + ": " + LocalizationDictionaryHelper.LocalizeGoodQuality(good) + "\n";
			goodTooltip.tooltipText += LocalizationManager.instance.GetLocalizedValue("id_tooltip_volume") + ": " + GameController.instance.mBaseGoods[good].volume + "\n";
		}
	}
}
