/*
 * Tutorial step centred on the town named "id_name_luebeck". On start it finds that town,
 * highlights its crest and triggers a MissionGoodInfo mission. InitAfterLoad also closes the
 * family tree if it is open and points the camera at the town. The highlight is cleared when the
 * mission is accomplished or in FinishAfterLoad. _targetTown is set only in OnStepStarted, so
 * InitAfterLoad and FinishAfterLoad rely on it having run.
 */
using System.Linq;

public class TutorialStepShowGoodInfo : TutorialStep
{
		private Mission _mission;
		private Town _targetTown;
		private TownCrestController _crest;

		public TutorialStepShowGoodInfo ()
		{
		}

		public override void OnStepStarted ()
		{
				base.OnStepStarted ();

				// This is a linear scan of all registered towns by name. If none matches,
				// _targetTown stays null and the highlight call below throws.
				var allTowns = TownManager.instance.townIDs.Values.ToList ();
				foreach (var town in allTowns) {
						if (town.name == "id_name_luebeck") {
								_targetTown = town;
								break;
						}
				}

				_targetTown.townCrest.SetHighlight (true);



				MissionGoodInfo mission = new MissionGoodInfo ();
				mission.Init ();
				_mission = mission;
				MissionManager.instance.TriggerMission (mission, true);
		}

		public override void OnMissionEvent (MissionEvent missionEvent)
		{
				base.OnMissionEvent (missionEvent);
				if (missionEvent.type == MissionEvent.EventType.ShowGoodToolTipp) {
				} else if (missionEvent.type == MissionEvent.EventType.OpenWorldMap) {
				}
		}

		/// <summary>
		/// Returns true for as long as this step is active.
		/// </summary>
		public override bool OnlyLuebeck ()
		{
				return true;
		}

		public override void OnMissionAccomplished (Mission mission)
		{
				base.OnMissionAccomplished (mission);
				if (mission == _mission) {
						ScenarioManager.instance.currentScenario.EndCurrentStep (true);
						_targetTown.townCrest.SetHighlight (false);
				}
		}

		public override void InitAfterLoad ()
		{
				base.InitAfterLoad ();
				if (GameController.instance.ui.familyMenuOpen) {
						GameController.instance.ui.ToggleFamilyTree ();
				}
				_targetTown.townCrest.SetHighlight (true);
				CameraController.instance.FollowObject (_targetTown.transform);
		}

		public override void FinishAfterLoad ()
		{
				base.FinishAfterLoad ();
				_targetTown.townCrest.SetHighlight (false);
		}
}
