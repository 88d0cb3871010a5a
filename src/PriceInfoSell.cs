/// <summary>
/// Sell price of one good at one town for one trader, filled in by Town.GetSellPriceFor.
/// custom is a fraction, so finalPrice = basicPrice * (1 - custom).
/// councilCosts is finalPrice - basicPrice, the customs as a negative amount: SellGood subtracts it
/// from the council's money, so the council gains the customs.
/// </summary>
[System.Serializable]
public class PriceInfoSell
{
    public float basicPrice;
    public float custom;
    public float finalPrice;
    public bool banned;
    public float councilCosts;
}
