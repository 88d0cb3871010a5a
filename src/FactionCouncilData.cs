/*
 * Keeps a faction council's saved state: one council action per traded good, a FamilyDiplomacy
 * object, and a list of towns that is not saved. Init must run before any query, because it
 * creates the trade map and the town list and initialises the inherited CouncilDiplomacy, and the
 * queries use tradeEvents without a null check. HasTradeBan and HasTradeCustoms look at a single
 * good and check the action type, the target faction and, for customs, the exact value.
 * HasAnyTradeBan and HasAnyTradeCustoms scan every good for any ban or customs entry against one
 * faction. Since each good maps to one action, a good carries either a ban or a customs entry,
 * never both.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class FactionCouncilData : BaseCouncilData
{
	/// <summary>
	/// NonSerialized keeps this list out of the saved data; Init sets it to a new empty list.
	/// </summary>
	[NonSerialized]
	public List<Town> TownsWithFactionMayor;

	/// <summary>
	/// The runtime type of each value decides which query matches it: TradeBanBuy or TradeBanSell
	/// for bans, CustomBuy or CustomSell for customs.
	/// </summary>
	public Dictionary<goodId, CCouncilAction> tradeEvents;
	public FamilyDiplomacy familyDiplomacy;

	public FactionCouncilData()
	{
	}

	/// <summary>
	/// Must be called before any query, because the Has methods read tradeEvents without checking
	/// it for null.
	/// </summary>
	public void Init()
	{
		this.tradeEvents = new Dictionary<goodId, CCouncilAction>();
		this.CouncilDiplomacy.Init();
		this.TownsWithFactionMayor = new List<Town>();
	}

	public bool HasTradeBan(goodId good, factions faction, bool isBuyBan)
	{
		// Checking the key first means the indexer below cannot throw for a good that has no
		// action.
		if (!this.tradeEvents.ContainsKey(good))
		{
			return false;
		}
		CCouncilAction cCouncilAction = this.tradeEvents[good];
		if (isBuyBan)
		{
			// The is test comes before the as cast, so the cast never yields null in the line
			// after it.
			if (!(cCouncilAction is TradeBanBuy))
			{
				return false;
			}
			TradeBanBuy tradeBanBuy = cCouncilAction as TradeBanBuy;
			if (tradeBanBuy.TargetFaction != faction)
			{
				return false;
			}
		}
		else
		{
			if (!(cCouncilAction is TradeBanSell))
			{
				return false;
			}
			TradeBanSell tradeBanSell = cCouncilAction as TradeBanSell;
			if (tradeBanSell.TargetFaction != faction)
			{
				return false;
			}
		}
		return true;
	}

	public bool HasTradeCustoms(goodId good, factions faction, float value, bool isBuyCustoms)
	{
		if (!this.tradeEvents.ContainsKey(good))
		{
			return false;
		}
		CCouncilAction cCouncilAction = this.tradeEvents[good];
		if (isBuyCustoms)
		{
			if (!(cCouncilAction is CustomBuy))
			{
				return false;
			}
			CustomBuy customBuy = cCouncilAction as CustomBuy;
			if (customBuy.TargetFaction != faction)
			{
				return false;
			}
			// Floats are compared exactly, so a stored 0.1f does not match a caller value of
			// 0.10000001f and the method returns false.
			if (customBuy.CustomValue != value)
			{
				return false;
			}
		}
		else
		{
			if (!(cCouncilAction is CustomSell))
			{
				return false;
			}
			CustomSell customSell = cCouncilAction as CustomSell;
			if (customSell.TargetFaction != faction)
			{
				return false;
			}
			if (customSell.CustomValue != value)
			{
				return false;
			}
		}
		return true;
	}

	public bool HasAnyTradeBan(factions faction)
	{
		// Returns on the first match, so the order in which goods are visited does not change the
		// result; an empty map returns false.
		foreach (KeyValuePair<goodId, CCouncilAction> current in this.tradeEvents)
		{
			if (current.Value is TradeBanBuy)
			{
				TradeBanBuy tradeBanBuy = current.Value as TradeBanBuy;
				if (tradeBanBuy.TargetFaction == faction)
				{
					return true;
				}
			}
			else if (current.Value is TradeBanSell)
			{
				TradeBanSell tradeBanSell = current.Value as TradeBanSell;
				if (tradeBanSell.TargetFaction == faction)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool HasAnyTradeCustoms(factions faction)
	{
		// Same scan as HasAnyTradeBan but for customs actions. Bans and any other action types are
		// skipped without being counted.
		foreach (KeyValuePair<goodId, CCouncilAction> current in this.tradeEvents)
		{
			if (current.Value is CustomBuy)
			{
				CustomBuy customBuy = current.Value as CustomBuy;
				if (customBuy.TargetFaction == faction)
				{
					return true;
				}
			}
			else if (current.Value is CustomSell)
			{
				CustomSell customSell = current.Value as CustomSell;
				if (customSell.TargetFaction == faction)
				{
					return true;
				}
			}
		}
		return false;
	}
}
