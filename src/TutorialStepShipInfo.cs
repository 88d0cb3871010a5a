/// <summary>
/// Tutorial step that starts a MissionBecomeShipCaptain mission, highlights the first player ship
/// and enables captain assignment. Selling and undocking ships are blocked while it runs. When that
/// mission is accomplished, the step ends and the Hanse council and politics buttons appear in the
/// status bar.
/// </summary>
public class TutorialStepShipInfo : TutorialStep
{
		private MissionBecomeShipCaptain _mission;

		public TutorialStepShipInfo ()
		{
		}

		public override void OnStepStarted ()
		{
				base.OnStepStarted ();
				_mission = new MissionBecomeShipCaptain ();
				_mission.Init ();
				MissionManager.instance.TriggerMission (_mission, true);
				GameController.instance.playerFleet [0].SetHighlight (true);
				// InitAfterLoad sets the captain flag and repeats the highlight, so a fresh start
				// and a resumed step share that setup.
				InitAfterLoad ();
		}
		public override bool BlockSellShip ()
		{
				return true;
		}

		public override bool BlocShipUndock ()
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
				// Other missions go only to the base handler; only the mission this step created
				// ends it.
				if (mission == _mission) {
						ScenarioManager.instance.currentScenario.EndCurrentStep (true);
						FinishAfterLoad ();
				}
		}

		public override void FinishAfterLoad ()
		{
				base.FinishAfterLoad ();
				GameController.instance.ui.statusBar.showHanseCouncil.SetActive (true);
				GameController.instance.ui.statusBar.showPoliticsButton.SetActive (true);
		}

		public override void InitAfterLoad ()
		{
				base.InitAfterLoad ();
				GameController.instance.ui.individualView.canBeCaptain = true;
				GameController.instance.playerFleet [0].SetHighlight (true);
		}
}
