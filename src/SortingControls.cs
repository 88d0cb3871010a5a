/*
 * Keeps the sort column (count, price or volume) and direction for the market lists, and swaps the
 * button icons to match. A click builds a matching pair of sorters, one for MarketGood lists and
 * one for TradeGood lists, and then asks the market view to refresh through UpdateItemList. The
 * ApplySorting overloads apply the stored sorter to the list they are given and leave it as is
 * when no sort is chosen. Init must run first, since clicks use the stored view and ResetSorting
 * needs the button group.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SortingControls : MonoBehaviour
{
    [Header("Sort Buttons")]
    [SerializeField] Image sortCountImage;
    [SerializeField] Sprite countAscSprite;
    [SerializeField] Sprite countDescSprite;
    [SerializeField] Image sortCountHoverImage;
    [SerializeField] Sprite countAscHoverSprite;
    [SerializeField] Sprite countDescHoverSprite;

	[SerializeField] Image sortPriceImage;
    [SerializeField] Sprite priceAscSprite;
    [SerializeField] Sprite priceDescSprite;
    [SerializeField] Image sortPriceHoverImage;
    [SerializeField] Sprite priceAscHoverSprite;
    [SerializeField] Sprite priceDescHoverSprite;

	[SerializeField] Image sortVolumeImage;
    [SerializeField] Sprite volumeAscSprite;
    [SerializeField] Sprite volumeDescSprite;
    [SerializeField] Image sortVolumeHoverImage;
    [SerializeField] Sprite volumeAscHoverSprite;
    [SerializeField] Sprite volumeDescHoverSprite;

    /// <summary>
    /// The int values 0 to 3 are what OnSortButtonClick receives from the buttons, and None is the
    /// unsorted state.
    /// </summary>
    public enum SortType
    {
        Count,
        Price,
        Volume,
        None
    }

    /// <summary>
    /// Starting at None means no list is sorted until a button is clicked.
    /// </summary>
    SortType currentSortType = SortType.None;
    bool sortAsc = false;

    MarketItemView marketItemView;
    StyledButtonGroup buttonGroup;
    MarketGoodSorter marketSorter;
    TradeInfoSorter tradeSorter;

    #region Properties

    public SortType CurrentSortType
    {
        get
        {
            return currentSortType;
        }
    }

    public bool SortAsc
    {
        get
        {
            return sortAsc;
        }
    }

    #endregion

    /// <summary>
    /// The StyledButtonGroup is looked up on the same GameObject; ResetSorting does nothing until
    /// it is found.
    /// </summary>
    public void Init(MarketItemView marketView)
    {
        marketItemView = marketView;
        buttonGroup = GetComponent<StyledButtonGroup>();

        ResetSorting();
    }

    /// <summary>
    /// ResetSorting unlocks every button, sets all icons back to ascending, drops both sorters and
    /// returns to None. sortAsc is left as is, but the next click always starts ascending because
    /// no type equals None.
    /// </summary>
    public void ResetSorting()
    {
        if (buttonGroup == null)
            return;

        foreach(StyledButton button in buttonGroup.buttons)
            button.Unlock();

		sortCountImage.sprite = countAscSprite;
		sortCountHoverImage.sprite = countAscHoverSprite;
		sortPriceImage.sprite = priceAscSprite;
		sortPriceHoverImage.sprite = priceAscHoverSprite;
		sortVolumeImage.sprite = volumeAscSprite;
		sortVolumeHoverImage.sprite = volumeAscHoverSprite;

        marketSorter = null;
        tradeSorter = null;

        currentSortType = SortType.None;
    }

    /// <summary>
    /// Goods stay in their given order when no sort is chosen.
    /// </summary>
    public void ApplySorting(List<TradeGood> goods)
    {
        if (currentSortType == SortType.None || tradeSorter == null)
            return;

        tradeSorter.ApplySort(goods);
    }

    public void ApplySorting(List<MarketGood> goods)
    {
        if (currentSortType == SortType.None || marketSorter == null)
            return;

        marketSorter.ApplySort(goods);
    }

    /// <summary>
    /// A click on a new column starts ascending, and a repeated click on the same column flips
    /// direction. For example, Price from None gives ascending, a second Price click gives
    /// descending, and a third gives ascending again.
    /// </summary>
    public void OnSortButtonClick(int type)
    {
        SortType clickedType = (SortType)type;

        // Sorters take their direction in the constructor, so both are rebuilt on every click
        // instead of being changed.
        if (clickedType != currentSortType)
        {
            sortAsc = true;
            switch(clickedType)
            {
                case SortType.Count:
                    sortCountImage.sprite = countAscSprite;
                    sortCountHoverImage.sprite = countAscHoverSprite;
                    marketSorter = new MGCountSorter(sortAsc);
                    tradeSorter = new TICountSorter(sortAsc);
                    break;

                case SortType.Price:
                    sortPriceImage.sprite = priceAscSprite;
                    sortPriceHoverImage.sprite = priceAscHoverSprite;
                    marketSorter = new MGPriceSorter(sortAsc);
                    tradeSorter = new TIPriceSorter(sortAsc);
                    break;

                case SortType.Volume:
                    sortVolumeImage.sprite = volumeAscSprite;
                    sortVolumeHoverImage.sprite = volumeAscHoverSprite;
                    marketSorter = new MGVolumeSorter(sortAsc);
                    tradeSorter = new TIVolumeSorter(sortAsc);
                    break;
            }

            currentSortType = clickedType;
        }
        else
        {
            // The direction is flipped before the switch so the icons and new sorters reflect the
            // new direction.
            sortAsc = !sortAsc;
            switch (currentSortType)
            {
                case SortType.Count:                    
                    Sprite spriteToSet;
                    Sprite hoverspriteToSet;
                    if (sortAsc)
                    {
                        spriteToSet = countAscSprite;
                        hoverspriteToSet = countAscHoverSprite;
                    }
                    else
                    {
                        spriteToSet = countDescSprite;
                        hoverspriteToSet = countDescHoverSprite;
                    }

                    sortCountImage.sprite = spriteToSet;
                    sortCountHoverImage.sprite = hoverspriteToSet;

                    marketSorter = new MGCountSorter(sortAsc);
                    tradeSorter = new TICountSorter(sortAsc);
                    break;

                case SortType.Price:
                    if (sortAsc)
                    {
                        spriteToSet = priceAscSprite;
                        hoverspriteToSet = priceAscHoverSprite;
                    }
                    else
                    {
                        spriteToSet = priceDescSprite;
                        hoverspriteToSet = priceDescHoverSprite;
                    }
                    sortPriceImage.sprite = spriteToSet;
                    sortPriceHoverImage.sprite = hoverspriteToSet;
                    marketSorter = new MGPriceSorter(sortAsc);
                    tradeSorter = new TIPriceSorter(sortAsc);
                    break;

                case SortType.Volume:
                    if (sortAsc)
                    {
                        spriteToSet = volumeAscSprite;
                        hoverspriteToSet = volumeAscHoverSprite;
                    }
                    else
                    {
                        spriteToSet = volumeDescSprite;
                        hoverspriteToSet = volumeDescHoverSprite;
                    }
                    sortVolumeImage.sprite = spriteToSet;
                    sortVolumeHoverImage.sprite = hoverspriteToSet;
                    marketSorter = new MGVolumeSorter(sortAsc);
                    tradeSorter = new TIVolumeSorter(sortAsc);
                    break;                
            }
        }

        // Both branches end with a refresh, so the list reorders as soon as a button is clicked.
        marketItemView.UpdateItemList();
    }
}
