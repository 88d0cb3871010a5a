/*
 * Builds a drop-down list of clickable convoy rows from a prefab and wires each row's click to a
 * callback supplied by the caller. The panel opens and closes through the DropDownPanel on the
 * same object. Init fetches that component, so it must run before OpenDropDown or CloseDropDown.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConvoySelectionList : MonoBehaviour
{
    [SerializeField]
    GameObject convoyListItemSmall;
    [SerializeField]
    Transform convoyListContainer;

    DropDownPanel dropDownPanel;

    List<ConvoyListItemSmall> convoyItemList = new List<ConvoyListItemSmall>();

    public void Init ()
    {
        dropDownPanel = GetComponent<DropDownPanel>();
	}

    public void OpenDropDown()
    {
        dropDownPanel.OpenPanel();
    }

    public void CloseDropDown()
    {
        dropDownPanel.ClosePanel();
    }

    public void AddConvoy(Convoy convoy, ConvoyListItemSmall.OnItemClick clickCallback)
    {
        GameObject itemObj = Instantiate(convoyListItemSmall, convoyListContainer);
        ConvoyListItemSmall item = itemObj.GetComponent<ConvoyListItemSmall>();
        item.SetConvoy(convoy);
        item.onClick += clickCallback;
        convoyItemList.Add(item);
    }

    public void Clear()
    {
        foreach(ConvoyListItemSmall item in convoyItemList)
        {
            Destroy(item.gameObject);
        }
        // Emptying the list after destroying the rows keeps it from holding references to
        // destroyed rows.
        convoyItemList.Clear();
    }

}
