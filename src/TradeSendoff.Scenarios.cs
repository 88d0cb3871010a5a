/*
 * Bundles a ship, the individual who started a trade, its trade information list, and the sell and
 * total amounts into one value; copies share the same list.
 */
using System.Collections.Generic;
using UnityEngine;

public struct TradeInfoContainer
{
	public Ship ship;
	public Individual tradeInitiator;
	public List<TradeInformation> tradeInfos;
	public int sellAmount;
	public int totalAmount;

	public TradeInfoContainer(Ship ship_, Individual tradeInitiator_, List<TradeInformation> tradeInfos_, int sellAmount_, int totalAmount_)
	{
		ship = ship_;
		tradeInitiator = tradeInitiator_;
		tradeInfos = tradeInfos_;
		sellAmount = sellAmount_;
		totalAmount = totalAmount_;
	}
}
