/*
 * Passes a click on the add-buy or add-sell button to the OnAddAction handler as the matching
 * action type; with no handler set, the click does nothing.
 */
using UnityEngine;

public class AddActionItem : MonoBehaviour
{
    public delegate void OnItemClick(TradeAction.ActionType type);
    public OnItemClick OnAddAction;

    public void OnAddBuyAction()
    {
        if (OnAddAction != null)
        {
            OnAddAction(TradeAction.ActionType.Buy);
        }
    }

    public void OnAddSellAction()
    {
        if (OnAddAction != null)
        {
            OnAddAction(TradeAction.ActionType.Sell);
        }
    }
}
