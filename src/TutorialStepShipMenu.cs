/// <summary>
/// Tutorial step that starts a MissionShipMenu mission, triggering it with false where the other
/// steps pass true. It blocks ship selling while active and ends the current scenario step once
/// that mission is accomplished.
/// </summary>
public class TutorialStepShipMenu : TutorialStep
{
		private MissionShipMenu _mission;

		public TutorialStepShipMenu ()
		{
		}

		public override void OnStepStarted ()
		{
				base.OnStepStarted ();
				_mission = new MissionShipMenu ();
				_mission.Init ();
				MissionManager.instance.TriggerMission (_mission, false);
		}

		public override bool BlockSellShip ()
		{
				return true;
		}

		public override void OnMissionEvent (MissionEvent missionEvent)
		{
				base.OnMissionEvent (missionEvent);
		}

		public override void OnMissionAccomplished (Mission mission)
		{
				base.OnMissionAccomplished (mission);
				// Only the mission instance created in OnStepStarted ends the step.
				if (mission == _mission) {
						ScenarioManager.instance.currentScenario.EndCurrentStep (true);
				}
		}


}
