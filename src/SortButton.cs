/*
 * Cycles a column's sort indicator through None, Ascending and Descending on each NextSortState
 * call and reports every change through onSorterClickedDelegate. A click first sets every button
 * in otherSortOptions to None, and those buttons fire their own delegates with None. When the
 * buttons list each other, only the clicked one keeps a sort direction. Reset returns to None
 * without touching the others.
 */
using UnityEngine;
using UnityEngine.UI;

public class SortButton : MonoBehaviour
{
    public enum SortState
    {
        None,
        Ascending,
        Descending
    }

    public SortButton[] otherSortOptions;

    public Sprite sortSpriteNone;
    public Sprite sortSpriteAscending;
    public Sprite sortSpriteDescending;

    public Image sortImage;

    SortState currentState;

    public void NextSortState()
    {
        if (currentState == SortState.None)
        {
            SetSortState(SortState.Ascending, true);
        }
        else if (currentState == SortState.Ascending)
        {
            SetSortState(SortState.Descending, true);
        }
        else if (currentState == SortState.Descending)
        {
            SetSortState(SortState.None, true);
        }

    }

    public void Reset()
    {
        SetSortState(SortState.None, false);
    }

    void SetSortState(SortState state,bool resetOthers)
    {
        if (resetOthers)
        {

            foreach (var item in otherSortOptions)
            {
                // The other buttons are set with resetOthers false, so they neither reset this
                // button back nor recurse through the group.
                item.SetSortState(SortState.None, false);
            }
        }
        currentState = state;
        switch (state)
        {
            case SortState.None:
                sortImage.sprite = sortSpriteNone;
                break;
            case SortState.Ascending:
                sortImage.sprite = sortSpriteAscending;
                break;
            case SortState.Descending:
                sortImage.sprite = sortSpriteDescending;
                break;
            default:
                break;
        }

        if (onSorterClickedDelegate!=null)
        {
            onSorterClickedDelegate(currentState);
        }
    }

    public delegate void OnSorterClicked(SortState newState);

    public OnSorterClicked onSorterClickedDelegate;
}
