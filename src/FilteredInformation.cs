/*
 * Groups trade reports for one good and sums them into a total count and a count-weighted average
 * price.
 */
using System;
using System.Collections.Generic;

public struct FilteredInformation
{
    public List<TradeInformation> informations;
    public TradeGood tradeGood;

    public int TotalCount
    {
        get
        {
            int total = 0;
            foreach (TradeInformation information in informations)
            {
                total += information.count;
            }
            return total;
        }
    }

    public float AveragePrice
    {
        get
        {
            // An empty list returns 0 here instead of dividing.
            if (informations.Count == 0)
            {
                return 0f;
            }

            float totalPrice = 0f;
            int totalCount = 0;
            foreach (TradeInformation information in informations)
            {
                // Each price is weighted by its count: 2 units at 10 and 1 unit at 40 give 60 / 3
                // = 20.
                totalPrice += information.price * information.count;
                totalCount += information.count;
            }
            return (float)Math.Round(totalPrice / totalCount, 2);
        }
    }
}
