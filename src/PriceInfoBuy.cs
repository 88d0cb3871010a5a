/// <summary>
/// Buy price of one good at one town for one trader, filled in by Town.GetBuyPriceFor.
/// custom is a fraction, so finalPrice = basicPrice * (1 + custom).
/// councilCosts is the customs part, finalPrice - basicPrice, which the town's council gets.
/// </summary>
[System.Serializable]
public class PriceInfoBuy
{
    public float basicPrice;
    public float custom;
    public float finalPrice;
    public bool banned;
    public float councilCosts;
}
