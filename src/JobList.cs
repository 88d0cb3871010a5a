/*
 * Lists the places where a family member can take a job (flagships of the player's convoys for
 * captains, eligible towns for agents and mayor candidates) and assigns the job when a row is
 * clicked. IndividualDetailView opens it with the person and mode. After an assignment it closes
 * and re-inits that view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class JobList : WindowController
{
	public RectTransform listParent;

	public GameObject listItemPrefab;

	public Jobmode mode;

	public Individual individual;

	/// <summary>
	/// Detail view to refresh after a selection; ShowList sets it.
	/// </summary>
	private IndividualDetailView view;

	private List<JobListItem> allItems = new List<JobListItem>();

	public void ShowList(Individual _individual, Jobmode _mode, IndividualDetailView _view)
	{
		individual = _individual;
		mode = _mode;
		view = _view;
		ShowWindow();
	}

	/// <summary>
	/// Any current job is recalled before the new mode is set. For captains, the ship's current
	/// captain is recalled before being replaced, and town is null because convoy rows carry only a
	/// ship. Captains and agents get a random illness protection time only if none is left. The job
	/// event is sent after EndSelection re-inits the view.
	/// </summary>
	public void SelectLocation(Town town, Ship ship)
	{
		if (individual.jobMode != Jobmode.none)
		{
			individual.RecallFromJob();
		}
		individual.jobMode = mode;
		if (mode == Jobmode.commercialAgent)
		{
			town.SetTradeCommercialAgent(individual);
			individual.currentLocation = new Location(town);
		}
		else if (mode == Jobmode.mayorCandidate)
		{
			town.mayorCandidate = individual;
			individual.currentLocation = new Location(town);
		}
		else if (mode == Jobmode.captain)
		{
			ship.Captain.RecallFromJob();
			ship.Captain = individual;
			individual.currentLocation = new Location(ship);
			MissionManager.instance.OnMissionEvent(new MissionEventIndividualIsCaptain(individual, true));
			GameController.instance.ui.convoyMenu.UpdateCommander();
		}
		if (mode == Jobmode.captain || mode == Jobmode.commercialAgent)
		{
			if (individual.illnessProtectionTime <= 0)
			{
				individual.illnessProtectionTime = individual.family.familyConfig.illnessProtectionTime.GetRandom(true);
			}
		}
		EndSelection();
		MissionManager.instance.OnMissionEvent(new MissionEventIndividualGetsJob(individual, mode, town));
	}

	public void EndSelection()
	{
		CloseWindow();
		view.Init(individual);
	}

	protected override void OnInit()
	{
	}

	protected override void OnWindowOpened()
	{
		UpdateList();
	}

	protected override void OnUpdate()
	{
		UpdateList(scrollToBeginning: false);
	}

	protected override void OnWindowClosed()
	{
	}

	private void UpdateList(bool scrollToBeginning = true)
	{
		// The ScrollRect is looked up two levels above listParent. Its position is saved first so
		// updates can restore it; opening scrolls to the top instead.
		ScrollRect component = listParent.transform.parent.parent.gameObject.GetComponent<ScrollRect>();
		float verticalNormalizedPosition = component.verticalNormalizedPosition;
		foreach (JobListItem allItem in allItems)
		{
			UnityEngine.Object.Destroy(allItem.gameObject);
		}
		allItems.Clear();
		if (mode == Jobmode.captain)
		{
			foreach (Convoy item in GameController.instance.playerFleet)
			{
				JobListItem component2 = UnityEngine.Object.Instantiate(listItemPrefab, listParent).GetComponent<JobListItem>();
				component2.Init(this, item);
				allItems.Add(component2);
			}
		}
		else if (mode == Jobmode.commercialAgent)
		{
			foreach (Town value in TownManager.instance.townIDs.Values)
			{
				// Agent towns need a mayor of the controlled player's faction and no agent from
				// this person's family yet.
				if (value.mayor.faction == GameController.instance.ControlledPlayer.Data.Faction && value.commercialAgents[individual.family] == null)
				{
					JobListItem component3 = UnityEngine.Object.Instantiate(listItemPrefab, listParent).GetComponent<JobListItem>();
					component3.Init(this, value);
					allItems.Add(component3);
				}
			}
		}
		else if (mode == Jobmode.mayorCandidate)
		{
			foreach (Town value2 in TownManager.instance.townIDs.Values)
			{
				if (value2.Council.waitForPlayerAction > 0 && value2.mayorCandidate == null)
				{
					JobListItem component4 = UnityEngine.Object.Instantiate(listItemPrefab, listParent).GetComponent<JobListItem>();
					component4.Init(this, value2);
					allItems.Add(component4);
				}
			}
		}
		if (allItems.Count > 0)
		{
			// Height is items × (item height + 10 spacing); e.g. 4 items of 60 give 280. With no
			// items, the size and scroll position stay unchanged.
			listParent.sizeDelta = new Vector2(0f, (float)allItems.Count * (((RectTransform)allItems[0].transform).sizeDelta.y + 10f));
			if (scrollToBeginning)
			{
				component.verticalNormalizedPosition = 1f;
			}
			else
			{
				component.verticalNormalizedPosition = verticalNormalizedPosition;
			}
		}
	}
}
