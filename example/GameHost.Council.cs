using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>
	/// The council scene: what the mayor election's scene file holds. The table with its seven
	/// chairs (a click selects the seat), the bell (a click ends the round), the candidates' places,
	/// the influence items and the council camera belong to the MayorElectionGame that TownCouncil
	/// finds once the scene is loaded. The voting and result
	/// windows are the UI's (ui.electionUI, which the game looks them up in): the result window
	/// opens after this scene is unloaded and for automatic elections without it.
	/// </summary>
	static void BuildCouncilScene()
	{
		Transform content = NewObject("CouncilScene", null).transform;
		MayorElectionGame game = Create<MayorElectionGame>("MayorElectionGame", content, false);
		game.mayorElectionUI = GameController.instance.ui.electionUI;
		game.allChairs = new MayorElectionChair[7];
		for (int i = 0; i < game.allChairs.Length; i++)
		{
			game.allChairs[i] = Build("Chair" + i, game.transform, typeof(MayorElectionChair), typeof(BoxCollider), typeof(EventTrigger)).GetComponent<MayorElectionChair>();
			ListenClick(game.allChairs[i].GetComponent<EventTrigger>(), game, "SelectPortrait", i);
		}
		game.ownTrigger = new TooltipTrigger[3];
		game.enemyTrigger = new TooltipTrigger[3];
		for (int i = 0; i < 3; i++)
		{
			game.ownTrigger[i] = Create<TooltipTrigger>("OwnItem" + i, game.transform);
			game.enemyTrigger[i] = Create<TooltipTrigger>("EnemyItem" + i, game.transform);
		}
		game.diplomacyPrefabEnd = Prefab("Host/ElectionScrolls", typeof(MayorElection3DItemCount));
		game.marriagePrefabEnd = Prefab("Host/ElectionRingChest", typeof(MayorElection3DItemCount));
		game.moneyPrefabEnd = Prefab("Host/ElectionCoins", typeof(MayorElection3DItemCount));
		game.floatingInfluencePrefab = Prefab("Host/FloatingInfluence", typeof(MayorElectionFloatingInfluence));
		game.violetArrowPrefab = EngineHost.RegisterPrefab("Host/VioletArrow", () =>
		{
			GameObject arrow = Build("VioletArrow", null, typeof(RiverArrow), typeof(MeshFilter), typeof(RiverTool));
			arrow.GetComponent<RiverArrow>().tool = arrow.GetComponent<RiverTool>();
			return arrow;
		}).GetComponent<RiverArrow>();
		Wire(game);
		// The bell, under its tooltip, ends the player's round.
		ListenClick(game.bellTooltipTrigger.gameObject.AddComponent<EventTrigger>(), game, "EndPlayerRound");
	}

	/// <summary>A click on a chair or the bell of the council scene, as the engine's event trigger on it delivers it.</summary>
	public static void ClickInCouncil(Component target)
	{
		target.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
	}

	/// <summary>
	/// The election's voting and result windows as the UI holds them: their portraits, points and
	/// voters, each portrait and point calling itself when clicked, the bribe taken when its field's
	/// edit ends, the result window's close button; and the town council page's buttons that start
	/// the player's election.
	/// </summary>
	static void ElectionWindows(MayorElectionUI election)
	{
		MayorElectionVotingWindow voting = election.votingWindow;
		voting.allSmallPortraits = new MayorElectionSmallPortrait[3];
		for (int i = 0; i < 3; i++)
		{
			voting.allSmallPortraits[i] = Create<MayorElectionSmallPortrait>("SmallPortrait" + i, voting.transform);
			Listen(voting.allSmallPortraits[i].styledButton, voting.allSmallPortraits[i], "Clicked");
		}
		voting.diplomacyPointPrefab = Prefab("Host/InfluencePoint", typeof(InfluencePoint), typeof(StyledButton), typeof(UnityEngine.UI.Image));
		Listen(voting.diplomacyPointPrefab.GetComponent<StyledButton>(), voting.diplomacyPointPrefab.GetComponent<InfluencePoint>(), "OnPointClicked");
		voting.briberyInputField.textComponent = Create<UnityEngine.UI.Text>("Text", voting.briberyInputField.transform);
		EngineHost.AddPersistentListener(voting.briberyInputField.onEndEdit, voting, "SetBribery");
		CouncilMenuPage page = election.GetComponentInParent<UiMain>().GetComponentsInChildren<CouncilMenuPage>(true)[0];
		Get<GameObject>(page, "startAutomaticElection").GetComponent<StyledButton>().leftClick.AddListener(() => page.StartElection(true));
		Get<GameObject>(page, "startManualElection").GetComponent<StyledButton>().leftClick.AddListener(() => page.StartElection(false));
		// The thought bubble shows itself when the rival starts to think.
		election.thoughtBubble.gameObject.SetActive(false);
		election.resultWindow.voterPrefab = Prefab("Host/Voter", typeof(VotersItem));
		Listen(Create<StyledButton>("CloseButton", election.resultWindow.transform), election.resultWindow, "CloseWindow");
	}

	/// <summary>
	/// The Hanse council window: a relationship, ban and customs slot for each other faction, the
	/// relationship arrows, the window's buttons and those of its ban and customs window, as the
	/// window's prefab wires them.
	/// </summary>
	static void HanseCouncilSlots(HanseCouncil council)
	{
		Listen(council.buttonGatherCouncil, council, "GatheredHanseCouncil");
		Listen(council.buttonApply, council, "OnOkClicked");
		Listen(council.buttonUndo, council, "OnUndoClicked");
		Listen(council.buttonExit, council, "CloseWindow");
		CouncilBanAndCustomsWindow choice = council.setBanAndCustomsWindowWindow;
		Listen(choice.buttonOk, choice, "OnOkClicked");
		Listen(choice.buttonCancel, choice, "CloseWindow");
		EngineHost.AddPersistentListener(choice.customsSlider.onValueChanged, choice, "OnCustomsSliderChanged");
		EngineHost.AddPersistentListener(choice.sellToggle.onValueChanged, choice, "OnSellToggleClicked");
		EngineHost.AddPersistentListener(choice.buyToggle.onValueChanged, choice, "OnBuyToggleClicked");
		council.allFactions = new[] { factions.england, factions.france, factions.netherland, factions.danmark, factions.spain };
		int n = council.allFactions.Length;
		council.relationships = new CouncilPolitics[n];
		council.relationshipsTowardsUs = new CouncilPolitics[n];
		council.bans = new CouncilBansAndCustoms[n];
		council.customs = new CouncilBansAndCustoms[n];
		for (int i = 0; i < n; i++)
		{
			council.relationships[i] = Create<CouncilPolitics>("Relationship" + i, council.transform);
			Listen(council.relationships[i].buttonLeft, council.relationships[i], "OnPreviousRelationship");
			Listen(council.relationships[i].buttonRight, council.relationships[i], "OnNextRelationship");
			council.relationshipsTowardsUs[i] = Create<CouncilPolitics>("RelationshipTowardsUs" + i, council.transform);
			council.bans[i] = Build("Ban" + i, council.transform, typeof(CouncilBansAndCustoms), typeof(StyledButton)).GetComponent<CouncilBansAndCustoms>();
			council.customs[i] = Build("Customs" + i, council.transform, typeof(CouncilBansAndCustoms), typeof(StyledButton)).GetComponent<CouncilBansAndCustoms>();
		}
		// Each slot's add and remove buttons (its children, not the slot's own button) and the slot itself,
		// which opens it for editing, call the slot.
		foreach (CouncilBansAndCustoms slot in council.bans.Concat(council.customs))
		{
			slot.addGoodButton = Create<StyledButton>("AddGood", slot.transform);
			slot.removeGoodButton = Create<StyledButton>("RemoveGood", slot.transform);
			slot.addGoodButton.leftClick.AddListener(slot.OnAddClicked);
			slot.removeGoodButton.leftClick.AddListener(slot.OnRemoveClicked);
			slot.GetComponent<StyledButton>().leftClick.AddListener(slot.OnClicked);
		}
		choice.goodItemPrefab = Prefab("Host/CouncilGoodItem", typeof(GoodSelectionItem), typeof(StyledButton));
		Listen(choice.goodItemPrefab.GetComponent<StyledButton>(), choice.goodItemPrefab.GetComponent<GoodSelectionItem>(), "OnItemClick");
		// The customs slider runs in percent.
		choice.customsSlider.maxValue = 100;
	}
}
