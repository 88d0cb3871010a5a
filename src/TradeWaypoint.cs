/*
 * Route stop: a destination town with its trade actions; CreateBackup shares the town and UI item
 * but gives the copy its own list of backed-up actions, so edits to the copy's actions leave this
 * stop unchanged.
 */
using System.Collections.Generic;

public class TradeWaypoint : SerializableNoMonoBehaviour
{
	private Town town;

	private TradeWaypointItem uiItem;

	private List<TradeAction> tradeActions = new List<TradeAction>();

	public Town Destination
	{
		get
		{
			return town;
		}
		set
		{
			town = value;
		}
	}

	public TradeWaypointItem UIItem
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

	public List<TradeAction> TradeActions
	{
		get
		{
			return tradeActions;
		}
		set
		{
			tradeActions = value;
		}
	}

	public TradeWaypoint CreateBackup()
	{
		TradeWaypoint tradeWaypoint = new TradeWaypoint();
		tradeWaypoint.town = town;
		tradeWaypoint.uiItem = uiItem;
		foreach (TradeAction tradeAction in tradeActions)
		{
			tradeWaypoint.tradeActions.Add(tradeAction.CreateBackup());
		}
		return tradeWaypoint;
	}
}
