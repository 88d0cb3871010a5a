/*
 * Sorts a list of trade goods in place by count, by base-good volume, by the first trade entry's
 * sell price or by that entry's price. The sort order is fixed when the sorter is built. For
 * descending order, the lambda's parameters are named in reverse, so the same comparison
 * expression compares y with x.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class TradeInfoSorter {
  /// <summary>
  /// Set by each subclass constructor, it picks which of the two comparisons ApplySort uses.
  /// </summary>
  protected bool ascending;
  public abstract void ApplySort(List<TradeGood> unsorted);
}

public class TICountSorter : TradeInfoSorter {

  public TICountSorter(bool _ascending) {
    ascending = _ascending;
  }

  public override void ApplySort(List<TradeGood> unsorted) {
    // In the descending branch, naming the parameters (y, x) reverses the order: counts 3 and 5
    // come out as 5 then 3.
    if (ascending)
      unsorted.Sort((TradeGood x, TradeGood y) => x.count.CompareTo(y.count));
    else
      unsorted.Sort((TradeGood y, TradeGood x) => x.count.CompareTo(y.count));
  }
}

public class TIVolumeSorter : TradeInfoSorter {

  public TIVolumeSorter(bool _ascending) {
    ascending = _ascending;
  }

  public override void ApplySort(List<TradeGood> unsorted) {
    // Volume is read from the shared base-good table on every comparison.
    if (ascending)
      unsorted.Sort((TradeGood x, TradeGood y) => GameController.instance.mBaseGoods[(uint)x.goodID].volume.CompareTo(GameController.instance.mBaseGoods[(uint)y.goodID].volume));
    else
      unsorted.Sort((TradeGood y, TradeGood x) => GameController.instance.mBaseGoods[(uint)x.goodID].volume.CompareTo(GameController.instance.mBaseGoods[(uint)y.goodID].volume));
    
  }

}

public class TIPriceSorter : TradeInfoSorter {

  public TIPriceSorter(bool _ascending) {
    ascending = _ascending;
  }

  public override void ApplySort(List<TradeGood> unsorted) {
    // Only the first trade-information entry is compared, so each good must have at least one.
    if (ascending)
      unsorted.Sort((TradeGood x, TradeGood y) => x.tradeInformations[0].currentSellPrice.CompareTo(y.tradeInformations[0].currentSellPrice));
    else
      unsorted.Sort((TradeGood y, TradeGood x) => x.tradeInformations[0].currentSellPrice.CompareTo(y.tradeInformations[0].currentSellPrice));
  }
}

public class TIAveragePriceSorter : TradeInfoSorter {

  public TIAveragePriceSorter(bool _ascending) {
    ascending = _ascending;
  }

  public override void ApplySort(List<TradeGood> unsorted) {
    if (ascending)
      unsorted.Sort((TradeGood x, TradeGood y) => x.tradeInformations[0].price.CompareTo(y.tradeInformations[0].price));
    else
      unsorted.Sort((TradeGood y, TradeGood x) => x.tradeInformations[0].price.CompareTo(y.tradeInformations[0].price));
  }
}
