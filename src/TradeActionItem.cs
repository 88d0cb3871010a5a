/*
 * Renders one trade action as an icon with a signed amount and a marker showing whether the goods
 * go to the market or the kontor. Buy and RetrieveFromKontor count as incoming and show a plus in
 * the positive color. Every other type shows a minus in the negative color. Pointer clicks are
 * split by button into left and right callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TradeActionItem : MonoBehaviour {

    [SerializeField]
    Image imageMarket;
    [SerializeField]
    Image imageKontor;
    [SerializeField]
    Image goodIconImage;

    [SerializeField]
    Text actionText;

    public delegate void ItemClick(TradeActionItem item);
    public ItemClick OnItemLeftClick;
    public ItemClick OnItemRightClick;

    public TradeAction action;

    public void SetData(TradeAction action)
    {
        Sprite icon = GameController.instance.GetIconFromGoodId(action.good);
        string count;
        bool kontor = false;
        // For example, a Buy of 20 reads "+ 20" with the market image, while StoreInKontor of 5
        // reads "- 5" with the kontor image.
        if (action.actionType == TradeAction.ActionType.Buy || action.actionType == TradeAction.ActionType.RetrieveFromKontor)
        {
            count = "+";
            actionText.color = UIStyleConfig.instance.positiveAlertColor;
            if (action.actionType == TradeAction.ActionType.RetrieveFromKontor)
            {
                kontor = true;
            }
        }
        else
        {
            count = "-";
            actionText.color = UIStyleConfig.instance.negativeAlertColor;
            if (action.actionType == TradeAction.ActionType.StoreInKontor)
            {
                kontor = true;
            }
        }
        imageKontor.gameObject.SetActive(kontor);
        imageMarket.gameObject.SetActive(!kontor);

        count += " ";
        count += action.amount;
        actionText.text = count;
        goodIconImage.sprite = icon;
        this.action = action;
    }

    public void OnItemClick(BaseEventData data)
    {
        // The cast requires the event data to be pointer data; the middle button and any other
        // button are ignored.
        PointerEventData ped = (PointerEventData)data;
        switch (ped.button)
        {
            case PointerEventData.InputButton.Left:
                if (OnItemLeftClick != null)
                {
                    OnItemLeftClick(this);
                }
                break;
            case PointerEventData.InputButton.Middle:
                break;
            case PointerEventData.InputButton.Right:
                if (OnItemRightClick != null)
                {
                    OnItemRightClick(this);
                }
                break;
            default:
                break;
        }
    }
}
