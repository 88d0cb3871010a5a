/*
 * Scenario step that waits a number of in-game days, then sets a money mission whose target is the
 * controlled player's current money plus 1000. OnStepStarted or InitAfterLoad subscribes OnNextDay
 * to the daily handler, and once the mission is triggered, FinishAfterLoad unsubscribes it and
 * enables the mission button. When that mission is accomplished, a new cog convoy owned by the
 * player is spawned at the pier of the town named id_name_luebeck, parented under the scene
 * content and docked there, and the step ends.
 */
using System.Linq;
using UnityEngine;

public class CarrotMissionMoney : ScenarioStep
{
	private Mission _mission;

	private bool stepActive;

	private VersionedMember<int> daysToWait = new VersionedMember<int>(5, 13);

	private VersionedMember<int> dayCounter = new VersionedMember<int>(0, 13);

	public override void OnStepStarted()
	{
		base.OnStepStarted();
		GameController.instance.nextDayHandler += OnNextDay;
	}

	public override void OnMissionAccomplished(Mission mission)
	{
		base.OnMissionAccomplished(mission);
		if (mission == _mission)
		{
			Town town = null;
			PlayerTrader controlledPlayer = GameController.instance.ControlledPlayer;
			foreach (Town item in TownManager.instance.townIDs.Values.ToList())
			{
				if (item.name == "id_name_luebeck")
				{
					town = item;
					break;
				}
			}
			GameObject gameObject = (GameObject)Object.Instantiate(Resources.Load("Loadable/ConvoyPrefab"), town.pierPosition, Quaternion.identity);
			gameObject.name = controlledPlayer.Data.ID;
			Convoy component = gameObject.GetComponent<Convoy>();
			component.owner = controlledPlayer;
			component.InitMutinyIconController();
			component.CreateShip(ShipType.cog);
			component.InitConvoyEmblem();
			GameController.instance.OnConvoyCreated(component);
			gameObject.transform.SetParent(GameController.instance.sceneContent.transform);
			component.Init();
			component.DockingTarget = town;
			component.Dock();
			ScenarioManager.instance.currentScenario.EndCurrentStep(true);
		}
	}

	public override void InitAfterLoad()
	{
		base.InitAfterLoad();
		GameController.instance.nextDayHandler += OnNextDay;
	}

	public override void FinishAfterLoad()
	{
		base.FinishAfterLoad();
		GameController.instance.nextDayHandler -= OnNextDay;
		GameController.instance.ui.EnableMissionButton(enable: true);
	}

	public override void OnNextDay()
	{
		dayCounter.value++;
		// With the wait of 5, the mission appears on the fifth OnNextDay call, and stepActive
		// keeps it from being created twice.
		if (dayCounter.value >= daysToWait.value && !stepActive)
		{
			stepActive = true;
			float num = GameController.instance.ControlledPlayer.Money;
			// The expression num += 1000f passes the raised amount, so money of 3200 gives a
			// target of 4200.
			_mission = new MissionGetMoney("id_mission_getmoney_title", "id_mission_getmoney", num += 1000f);
			MissionManager.instance.TriggerMission(_mission, true);
			FinishAfterLoad();
		}
	}
}
