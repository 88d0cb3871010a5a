using System.Collections.Generic;
using System;

//Used to store data about trading goods.
[System.Serializable]
public class TradeGood : SerializableNoMonoBehaviour
{
	public goodId goodID;

	private float averagePrice;
    public int count;
	//Future property in case we want to randomize this later.
	public goodWeakness weakness;
	public int resistance = -1;

    //The individual trade informations
    public List<TradeInformation> tradeInformations = new List<TradeInformation>();

    //Emtpy CTOR for serialization
    public TradeGood() { }

	//normal ctor
	public TradeGood(goodId goodID, float price, int _count)
	{
        this.goodID = goodID;
		this.AveragePrice = price;
		this.count = _count;
		// Weakness and resistance are copied from the base good table when the good is created, so
		// GameController.instance must already exist.
		this.weakness = GameController.instance.mBaseGoods[goodID].mWeakness;
        this.resistance = GameController.instance.mBaseGoods[goodID].resistance;
    }

    //Convenience ctor
    public TradeGood(TradeInformation info) : this(info.id, info.price, info.count)
    {
        tradeInformations.Add(info);
    }

    /// <summary>
    /// Gets or sets the average price of the goods on this convoy.
    /// </summary>
    /// <value>The average price.</value>
    public float AveragePrice
    {
        get
        {
            return averagePrice;
        }

        set
        {
            // The value is stored rounded to two decimals, so 3.456 becomes 3.46.
            averagePrice = (float)Math.Round(value, 2);
        }
    }

	/// <summary>
	/// Simpla function that adds the amount and recalculates the average price.
	/// </summary>
    public void AddAmount(TradeInformation info)
    {
        tradeInformations.Add(info);
        UpdateValues();
    }

	/// <summary>
	///  Recalculates price + sell price for all information
	/// </summary>
	public void UpdateValues()
	{
		float totalPrice = 0f;
		this.count = 0;
		foreach (var tinfo in tradeInformations)
		{
			totalPrice += tinfo.price * (float)tinfo.count;
			this.count += tinfo.count;
		}
		// This is a weighted average. For example, 10 units at 2.00 and 30 units at 4.00 give 140
		// / 40 = 3.50.
		this.AveragePrice = totalPrice / (float)this.count;

        foreach(var tinfo in tradeInformations)
        {
            // Every entry is then set to the average, so the separate purchase prices are gone
            // after this call.
            tinfo.price = this.AveragePrice;
        }
	}


    /// <summary>
    /// Finds the batches that spoil soonest. It gives the days left, which never go below 0, and
    /// the total units that spoil on that day. It starts from resistance days and zero units, and
    /// skips entries that have no purchase date.
    /// </summary>
    public void GetNextSpoiledInformation(DateTime now, out int amount, out int days)
    {
        amount = 0;
        days = resistance;
        foreach (var trade in tradeInformations)
        {
            if (trade.dateBought == DateTime.MinValue)
                continue;

            var timeToSpoil = trade.dateBought.AddDays(resistance) - now;
            var daysLeft = timeToSpoil.Days < 0 ? 0 : timeToSpoil.Days;
            // Batches that spoil on the same day add their counts together, and a sooner day
            // replaces the amount. For example, with resistance 10 and two batches of 5 and 2
            // bought 3 days ago, the result is 7 days and 7 units.
            if (daysLeft <= days)
            {
                if (daysLeft < days)
                {
                    amount = trade.count;
                    days = daysLeft;
                }
                else
                {
                    amount += trade.count;
                }
            }
        }
    }
}

/// <summary>
/// Subclass containing information about amount of
/// good, price currently and where it is from.
/// </summary>
public class TradeInformation: SerializableNoMonoBehaviour
{
    public goodId id;
    public int count;
    public float price;
	public float currentSellPrice;

	public PriceInfoSell priceInfo;

    public Town origin;

    public DateTime dateBought;

    //Emtpy CTOR for serialization
    public TradeInformation()
    {
        UnityEngine.Debug.Log("New trade info");
    }

    public TradeInformation(goodId _id, int _count, float _price, DateTime _dateBought, Town _origin = null)
    {
        id = _id;
        count = _count;
        price = _price;
        origin = _origin;
        dateBought = _dateBought;
        currentSellPrice = -1;
    }

    public TradeInformation Clone()
    {
        // This is a shallow copy, so the clone shares the origin and priceInfo references.
        return (TradeInformation)MemberwiseClone();
    }
}
