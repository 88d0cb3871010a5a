/*
 * A list row for one TradingRoute that reports clicks and delete requests to its handlers and lets
 * the user rename the route in place. The first click marks the row selected; any later click
 * swaps the name label for a prefilled input field. Ending the edit writes a non-empty name back
 * to both the label and the route, while an empty name shows a warning and keeps the field open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TradingRouteListItem : MonoBehaviour {
    
    [Header("Route Info")]
    [SerializeField] private Text routeNameText = null;
    [SerializeField] private InputField routeNameInputField = null;
    [SerializeField] private GameObject warningFrame = null;
    [SerializeField] private StyledButton deleteButton = null;
    [SerializeField] private StyledButton confirmButton = null;

    public delegate void ItemClick(TradingRoute route);
    public ItemClick OnItemClickHandler;

    public delegate void ItemDelete(TradingRoute route);
    public ItemDelete OnItemDeleteHandler;

    /// <summary>
    /// Set by SetRoute; passed unchanged to both handlers and renamed by OnInputEndEdit.
    /// </summary>
    private TradingRoute route = null;

    private bool selected = false;

    public void UpdateItem()
    {

    }

    public void SetRoute(TradingRoute route)
    {
        this.route = route;
    }

    public void OnItemClick(BaseEventData data)
    {
        if (OnItemClickHandler != null)
        {
            OnItemClickHandler.Invoke(route);
        }

        // The click handler fires on every click, including the one that opens rename mode.
        if (!selected)
        {
            selected = true;
        }
        else
        {
            // The input starts from the current label text so the user edits the existing name.
            routeNameInputField.text = routeNameText.text;
            routeNameText.gameObject.SetActive(false);
            routeNameInputField.gameObject.SetActive(true);
        }
    }

    public void OnDeleteButtonClick()
    {
        if(OnItemDeleteHandler != null)
        {
            OnItemDeleteHandler.Invoke(route);
        }
    }

    public void OnInputEndEdit(string s)
    {
        // An empty name is rejected: the warning frame shows and the input field stays visible so
        // the user can try again.
        if(routeNameInputField.text == string.Empty)
        {
            warningFrame.SetActive(true);
        }
        else
        {
            // A valid name hides any earlier warning before saving.
            warningFrame.SetActive(false);
            routeNameText.text = routeNameInputField.text;
            route.RouteName = routeNameInputField.text;
            routeNameInputField.gameObject.SetActive(false);
            routeNameText.gameObject.SetActive(true);
        }
    }

    private void RenameMode()
    {
        routeNameText.gameObject.SetActive(false);
        routeNameInputField.gameObject.SetActive(true);
    }
}
