/// <summary>
/// Tutorial step that makes the parents in the family tree clickable and triggers a
/// MissionShowParents mission. When that mission is accomplished, it stops the parents' highlight
/// and ends the current scenario step; FinishAfterLoad also stops the highlight.
/// </summary>
public class TutorialStepShowParents : TutorialStep
{
		private Mission _mission;

		public TutorialStepShowParents ()
		{
		}

		public override void OnStepStarted ()
		{
				base.OnStepStarted ();

				// The family tree is made clickable before the mission is triggered.
				InitAfterLoad ();

				_mission = new MissionShowParents ();
				MissionManager.instance.TriggerMission (_mission, true);
		}

		public override void OnMissionWindowTriggered ()
		{
				base.OnMissionWindowTriggered ();
		}

		public override void OnMissionAccomplished (Mission mission)
		{
				base.OnMissionAccomplished (mission);
				if (mission == _mission) {
						GameController.instance.ui.familyTree.StopHighlightParents ();
						ScenarioManager.instance.currentScenario.EndCurrentStep (true);
				}
		}

		public override void InitAfterLoad ()
		{
				base.InitAfterLoad ();
				GameController.instance.ui.familyTree.MakeParentsClickable ();
		}

		public override void FinishAfterLoad ()
		{
				base.FinishAfterLoad ();

				GameController.instance.ui.familyTree.StopHighlightParents ();
		}
}
