/*
 * Builds a drop-down of clickable town rows from a prefab, each wired to a callback supplied by
 * the caller. It opens and closes through the DropDownPanel on the same object, which Init must
 * fetch first. Clear destroys every spawned row and empties the tracking list.
 */
using System.Collections.Generic;
using UnityEngine;

public class TownSelectionList : MonoBehaviour
{
    [SerializeField]
    GameObject townListItemSmall;
    [SerializeField]
    Transform townListContainer;

    DropDownPanel dropDownPanel;

    List<TownListItemSmall> townItemList = new List<TownListItemSmall>();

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

    public void AddTown(Town town, TownListItemSmall.OnItemClick clickCallback)
    {
        GameObject itemObj = Instantiate(townListItemSmall, townListContainer);
        TownListItemSmall item = itemObj.GetComponent<TownListItemSmall>();
        item.SetTown(town);
        item.onClick += clickCallback;
        townItemList.Add(item);
    }

    public void Clear()
    {
        foreach(TownListItemSmall item in townItemList)
        {
            Destroy(item.gameObject);
        }
        townItemList.Clear();
    }

}
