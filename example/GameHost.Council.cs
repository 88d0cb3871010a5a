using System.Linq;
using UnityEngine;
using static SceneWiring;

public static partial class GameHost
{
	/// <summary>
	/// The council scene: what the mayor election's scene file holds. The table with its seven
	/// chairs, the candidates' places, the influence items and the council camera belong to the
	/// MayorElectionGame that TownCouncil finds once the scene is loaded. The voting and result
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
			game.allChairs[i] = Build("Chair" + i, game.transform, typeof(MayorElectionChair), typeof(BoxCollider)).GetComponent<MayorElectionChair>();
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
	}

	/// <summary>The election's voting and result windows as the UI holds them: their portraits, points and voters.</summary>
	static void ElectionWindows(MayorElectionUI election)
	{
		MayorElectionVotingWindow voting = election.votingWindow;
		voting.allSmallPortraits = new MayorElectionSmallPortrait[3];
		for (int i = 0; i < 3; i++)
		{
			voting.allSmallPortraits[i] = Create<MayorElectionSmallPortrait>("SmallPortrait" + i, voting.transform);
		}
		voting.diplomacyPointPrefab = Prefab("Host/InfluencePoint", typeof(InfluencePoint), typeof(StyledButton), typeof(UnityEngine.UI.Image));
		voting.briberyInputField.textComponent = Create<UnityEngine.UI.Text>("Text", voting.briberyInputField.transform);
		// The thought bubble shows itself when the rival starts to think.
		election.thoughtBubble.gameObject.SetActive(false);
		election.resultWindow.voterPrefab = Prefab("Host/Voter", typeof(VotersItem));
	}

	/// <summary>The Hanse council window: a relationship, ban and customs slot for each other faction.</summary>
	static void HanseCouncilSlots(HanseCouncil council)
	{
		council.allFactions = new[] { factions.england, factions.france, factions.netherland, factions.danmark, factions.spain };
		int n = council.allFactions.Length;
		council.relationships = new CouncilPolitics[n];
		council.relationshipsTowardsUs = new CouncilPolitics[n];
		council.bans = new CouncilBansAndCustoms[n];
		council.customs = new CouncilBansAndCustoms[n];
		for (int i = 0; i < n; i++)
		{
			council.relationships[i] = Create<CouncilPolitics>("Relationship" + i, council.transform);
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
		council.setBanAndCustomsWindowWindow.goodItemPrefab = Prefab("Host/GoodSelectionItem", typeof(GoodSelectionItem), typeof(StyledButton));
		// The customs slider runs in percent.
		council.setBanAndCustomsWindowWindow.customsSlider.maxValue = 100;
	}
}
