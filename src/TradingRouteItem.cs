/*
 * Shows one trading route as a row with an editable name field and reports clicks and delete
 * requests to the owning list. Renaming writes the field's text back to the route. A blocker
 * object shows selection: it is hidden when the row is selected, and its StyledButton switches to
 * the matching style.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

public class TradingRouteItem : MonoBehaviour
{
    [SerializeField]
    TradingRoute route;

	[Header("UI References")]
	[SerializeField]
	InputField routeNameText;

	public delegate void OnClick(TradingRouteItem item);
	public OnClick OnSelectItem;

	public delegate void OnDeleteClick(TradingRouteItem item);
	public OnDeleteClick OnDeleteItem;

	public GameObject blocker;

	public Image background;

	public TradingRoute Route
    {
        get { return route; }
        set
        {
            route = value;
            // Setting null, as the list does before destroying a row, leaves the name text
            // unchanged.
            if (value != null)
                routeNameText.text = value.RouteName;
        }
    }

	public void OnItemClick()
	{
		if (OnSelectItem != null)
		{
			OnSelectItem(this);
		}
	}

	public void OnDeleteButtonClick()
	{
		if (OnDeleteItem != null)
		{
			OnDeleteItem(this);
		}
	}

	public void OnRename()
	{
		route.RouteName = routeNameText.text;
	}

	public void SetSelected(bool selected)
    {
		blocker.SetActive(!selected);

		if(selected)
		{
			blocker.GetComponent<StyledButton>().StateTransition(StyledButton.Style.Selected);
		}
        else
        {
			blocker.GetComponent<StyledButton>().StateTransition(StyledButton.Style.Normal);
		}
			
    }
}
