/*
 * Scenario logic that starts a plague in a random town once a configured number of months has
 * passed, then restarts the count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DefaultPlagueLogic : ScenarioStep
{
	[SerializeField]
	private int monthsUntilPlague;

	private int monthsWithoutPlague;

	public override void OnNextMonth()
	{
		base.OnNextMonth();
		monthsWithoutPlague++;
		if (monthsWithoutPlague >= monthsUntilPlague)
		{
			Town town = SelectTownForPlague();
			// If every town already has an event running, the counter is not reset, so another
			// town is tried next month.
			if (town != null)
			{
				monthsWithoutPlague = 0;
				EventController.instance.StartEvent(town, EventController.EventType.ET_PLAGUE, false);
			}
		}
	}

	protected virtual Town SelectTownForPlague()
	{
		Town result = null;
		List<Town> list = TownManager.instance.townIDs.Values.ToList();
		// Busy towns are removed from the list, so the loop ends within one pass per town and
		// returns null if none is free.
		while (result == null && list.Count > 0)
		{
			int index = Random.Range(0, list.Count);
			if (EventController.instance.IsEventRunning(list[index]))
			{
				list.RemoveAt(index);
			}
			else
			{
				result = list[index];
			}
		}
		return result;
	}
}
