/// <summary>
/// Buy and sell price of a good.
/// </summary>
public interface IPriceCalculation
{
    void CalculatePrice(float goodBasePrice, out float buyPrice_, out float sellPrice_);

    void CalculatePrice(Town town, MarketGood good, out float buyPrice_, out float sellPrice_);
}
