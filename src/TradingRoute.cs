/*
 * Trading route with skip and refill options, a name, its stops and the convoys assigned to it;
 * CreateBackup returns a copy whose lists can be changed without touching this route's lists.
 */
using System.Collections.Generic;

public class TradingRoute : SerializableNoMonoBehaviour
{
	public bool skipWhenBurning;

	/// <summary>
	/// Plague skipping defaults to on, while the other options default to off.
	/// </summary>
	public bool skipWhenPlague = true;

	public bool skipBanns;

	public bool refillProvisions;

	private List<TradeWaypoint> waypoints = new List<TradeWaypoint>();

	private List<Convoy> convoys = new List<Convoy>();

	private string routeName;

	private TradingRouteItem uiItem;

	public string RouteName
	{
		get
		{
			return routeName;
		}
		set
		{
			routeName = value;
		}
	}

	public TradingRouteItem UIItem
	{
		get
		{
			return uiItem;
		}
		set
		{
			uiItem = value;
		}
	}

	public List<TradeWaypoint> Waypoints
	{
		get
		{
			return waypoints;
		}
		set
		{
			waypoints = value;
		}
	}

	public List<Convoy> Convoys
	{
		get
		{
			return convoys;
		}
		set
		{
			convoys = value;
		}
	}

	public TradingRoute CreateBackup()
	{
		TradingRoute tradingRoute = new TradingRoute();
		tradingRoute.skipWhenBurning = skipWhenBurning;
		tradingRoute.skipBanns = skipBanns;
		tradingRoute.skipWhenPlague = skipWhenPlague;
		tradingRoute.refillProvisions = refillProvisions;
		tradingRoute.routeName = routeName;
		tradingRoute.uiItem = uiItem;
		// The convoy list is new but holds the same convoy objects.
		foreach (Convoy convoy in convoys)
		{
			tradingRoute.convoys.Add(convoy);
		}
		// Waypoints are backed up one by one, so their action lists are copies too.
		foreach (TradeWaypoint waypoint in waypoints)
		{
			tradingRoute.waypoints.Add(waypoint.CreateBackup());
		}
		return tradingRoute;
	}
}
