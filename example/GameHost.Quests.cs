using System;
using UnityEngine;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>
	/// The tutorial scenario's prefab: its steps in the order their missions run (the family tree,
	/// the parents and the letter, the mission window, the agent in Luebeck, the goods, earning
	/// money, a transporter, the ship menu and a captain, the salt for Nowgorod, Nowgorod's council
	/// and election, the pirates met on leaving it, a marriage, the end that starts the carrot
	/// scenario). The staged pirates are the pirates' own convoys, from their spawn point.
	/// </summary>
	static void BuildTutorialScenarioAndHints(ScenarioContainer container, PirateManager pirates)
	{
		// The hint list the hint manager's scene object holds: one hint for each trigger.
		HintManager hints = UnityEngine.Object.FindObjectOfType<HintManager>();
		hints.hints = Array.ConvertAll((HintManager.HintTrigger[])Enum.GetValues(typeof(HintManager.HintTrigger)),
			trigger => new Hint { trigger = trigger, baseTextID = "id_" + trigger.ToString().ToLowerInvariant() });
		// The hint button opens its window, whose arrows page through the triggered hints.
		Listen(hints.hintButton.GetComponent<StyledButton>(), hints.hintButton, "OnPointerClick");
		HintWindow hintWindow = Get<HintWindow>(hints.hintButton, "hintWindow");
		Listen(Get<StyledButton>(hintWindow, "buttonLeft"), hintWindow, "PreviousHint");
		Listen(Get<StyledButton>(hintWindow, "buttonRight"), hintWindow, "NextHint");

		container.tutorialScenario = EngineHost.RegisterPrefab("Loadable/TutorialScenario", () =>
		{
			Scenario tutorial = ScenarioObject("TutorialScenario", null,
				typeof(TutorialStepGoToFamilyGalleryAndShowHint), typeof(TutorialStepShowParents), typeof(TutorialStepFindLetter),
				typeof(TutorialStepMissonButton), typeof(TutorialStepBecomeCommercialAgent), typeof(TutorialStepShowGoodInfo),
				typeof(TutorialStepPlayerEarnMoney), typeof(TutorialStepByTransporter), typeof(TutorialStepShipMenu),
				typeof(TutorialStepShipInfo), typeof(TutorialStepLoadShip), typeof(TutorialStepFindNowgorod),
				typeof(TutorialStepExploreNowgorod), typeof(TutorialStepShipBattle), typeof(TutorialStepMarriage),
				typeof(TutorialStepTutorialEnded));
			TutorialStepShipBattle battle = tutorial.GetComponent<TutorialStepShipBattle>();
			battle.convoyPrefab = pirates.convoyPrefab;
			battle.owner = pirates.owner;
			battle.spawnPoint = pirates.spawnpointsEurope[0].gameObject;
			battle.ambushPoint = pirates.ambushpointsEuropa[0].gameObject;
			return tutorial.gameObject;
		});
	}

	/// <summary>
	/// The mission button and its window's arrows, a message box's click, and the detail box's
	/// buttons: its options, delete, the arrows between the box's messages and the focus.
	/// </summary>
	static void BuildMessageWindows(UiMain ui, MissionButton missionButton)
	{
		Set(ui, "missionButton", missionButton.GetComponent<StyledButton>());
		Listen(missionButton.GetComponent<StyledButton>(), missionButton, "OnPointerClick");
		MissionWindow missionWindow = Get<MissionWindow>(missionButton, "missionWindow");
		Listen(Get<StyledButton>(missionWindow, "buttonLeft"), missionWindow, "PreviousMission");
		Listen(Get<StyledButton>(missionWindow, "buttonRight"), missionWindow, "NextMission");

		Listen(ui.messageSystem.messageBoxPrefab.GetComponent<StyledButton>(), ui.messageSystem.messageBoxPrefab.GetComponent<MessageBox>(), "LeftClick");
		MessageDetailBox box = ui.messageSystem.detailBox;
		string[] options = { "Option1", "Option2", "Option3" };
		GameObject[] buttons = { box.button1, box.button2, box.button3, box.focus };
		for (int i = 0; i < buttons.Length; i++)
		{
			StyledButton button = buttons[i].AddComponent<StyledButton>();
			Wire(button);
			Listen(button, box, i < options.Length ? options[i] : "FocusOnLocation");
		}
		Listen(box.deleteButton, box, "DeleteCurrentMessage");
		box.indexButtonLeft.leftClick.AddListener(() => box.ChangeIndex(-1));
		box.indexButtonRight.leftClick.AddListener(() => box.ChangeIndex(1));
	}

	/// <summary>The info window's OK button, which runs its callback and closes it.</summary>
	static void BuildInfoWindow(UIPersistentSceneController controller)
	{
		InfoController info = Get<InfoController>(controller, "infoController");
		Listen(Create<StyledButton>("OKButton", info.transform), info, "OnOKClick");
	}

	/// <summary>The letter window the UI holds, whose button closes the letter.</summary>
	static void BuildLetterWindow(UiMain ui)
	{
		LetterWindow window = ui.letterWindow.AddComponent<LetterWindow>();
		Wire(window);
		window.confirmButton.leftClick.AddListener(window.CloseLetter);
	}

	/// <summary>The father's letter on the scroll beside the parents' portraits in the family tree, which the player clicks to read.</summary>
	static void BuildFathersLetter(BetterFamilyTree tree)
	{
		TutorialFathersLetter letter = tree.playerParentsFrame.letterScroll.AddComponent<TutorialFathersLetter>();
		letter.parents = tree.playerParentsFrame;
		letter.textID = "id_tut_fathers_letter";
		letter.dateID = "id_tut_fathers_letter_date";
		letter.lateDateID = "id_tut_fathers_letter_date_late";
	}

	/// <summary>The town menu's task row, as the task page's prefab holds it, with its reward slots and the button that completes the task.</summary>
	static void BuildTaskPage(QuestMenuPage page)
	{
		Set(page, "questPrefab", EngineHost.RegisterPrefab("Host/TownQuestItem", () =>
		{
			GameObject row = Build("TownQuestItem", null, typeof(TownQuestItem));
			Listen(row.GetComponent<TownQuestItem>().button, row.GetComponent<TownQuestItem>(), "CompleteQuest");
			// Slots for the rewards and penalties of a task.
			row.GetComponent<TownQuestItem>().rewards = Array.ConvertAll(new int[4], i => Create<QuestBonusAndMalus>("Reward" + i, row.transform));
			return row;
		}));
	}
}
