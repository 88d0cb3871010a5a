/*
 * Keeps a trade good unchanged when its base good's category is one of the given categories, and
 * otherwise returns null.
 */
using UnityEngine;

public class TICategoryFilter : TradeInfoFilter {

  goodCategory[] categories;

  public TICategoryFilter(goodCategory[] _categories) {
    categories = _categories;
  }

  public override TradeGood ApplyFilter(TradeGood inputFilter) {
    // The category is looked up in the shared base-good table by the good's id.
    goodCategory f_goodCat = GameController.instance.mBaseGoods[(uint)inputFilter.goodID].category;

    foreach (goodCategory f_cAT in categories) {
      if (f_cAT == f_goodCat) {
        return inputFilter;
      }
    }

    return null;
  }

}
