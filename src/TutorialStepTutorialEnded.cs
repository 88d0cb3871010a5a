/// <summary>
/// Final tutorial step: it triggers MissionTutorialEnded and clears preventEvents and the
/// individual view's tutorial flag. Once that mission is accomplished, it restores the normal
/// interface (mission button, trade route editing, hints, resumed game speed), sets up the faction
/// councils and starts the carrot scenario. FinishAfterLoad repeats most of that restoration and
/// also activates the family tree's world map parent.
/// </summary>
public class TutorialStepTutorialEnded : TutorialStep
{
		private Mission _mission;

		public TutorialStepTutorialEnded ()
		{
		}

		public override void OnStepStarted ()
		{
				base.OnStepStarted ();
				_mission = new MissionTutorialEnded ();
				MissionManager.instance.TriggerMission (_mission, true);
				InitAfterLoad ();
		}

		public override void OnMissionAccomplished (Mission mission)
		{
				base.OnMissionAccomplished (mission);
				if (mission == _mission) {
						// The mission button is rebound before EndCurrentStep runs.
						MissionManager.instance.missionButton = StatusBar.instance.missionButton.GetComponent<MissionButton> ();
						ScenarioManager.instance.currentScenario.EndCurrentStep (true);
						StatusBar.instance.editTradeRoutesButton.gameObject.SetActive (true);

						StatusBar.instance.ClearAllPushedSpeedsAndResumeGame ();

						HintManager.instance.hintTriggerEnabled = true;
						GameController.instance.ui.individualView.tutorialActive = false;
						GameController.instance.InitialSetupFactionCouncils ();

						// The next scenario is started last, after the councils are set up and the
						// tutorial flags are cleared.
						ScenarioManager.instance.StartScenario (ScenarioManager.instance.container.carrotScenario);
				}
		}

		public override void InitAfterLoad ()
		{
				base.InitAfterLoad ();
				// Events stay suppressed until this runs, from OnStepStarted or when the step is
				// resumed.
				GameController.instance.preventEvents = false;
				GameController.instance.ui.individualView.tutorialActive = false;
		}

		public override void FinishAfterLoad ()
		{
				base.FinishAfterLoad ();
				StatusBar.instance.editTradeRoutesButton.gameObject.SetActive (true);

				StatusBar.instance.ClearAllPushedSpeedsAndResumeGame ();

				StatusBar.instance.familyTreeWorldMapParent.SetActive (true);
				HintManager.instance.hintTriggerEnabled = true;
				MissionManager.instance.missionButton = StatusBar.instance.missionButton.GetComponent<MissionButton> ();

		}
}
