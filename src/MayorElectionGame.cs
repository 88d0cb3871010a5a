/*
 * Runs the council mini-game of a mayor election between ced0, played by the AI coroutines, and
 * ced1, the player. Init sets up the seven chairs, UI and camera, and decides who acts first. AI
 * turns play through ShowAIActions, and player actions arrive through DoVisualActionExternal; both
 * end in DoVisualActionInternal, which keeps at most one visual per side and chair. EndPlayerRound
 * refunds unfinished player investments and starts RunElection, which lets a second-moving AI
 * react, tears the scene down and opens the leader-election council session.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MayorElectionGame : MonoBehaviour
{
    public GameObject bellHighlight;
    public GameObject playerHighlight;
    public GameObject kiHighlight;
    public TooltipTrigger bellTooltipTrigger;

    public AudioSource backGroundNoise;
    public AudioSource UISound;
    
    public MayorElectionChair[] allChairs;
    public Vector2[] floatingOffsetForChair;

    public Camera councilCam;

    /// <summary>
    /// ced0 is the AI's candidate (side 0) and ced1 the player's (side 1); every per-side array and
    /// branch below follows this 0/1 split.
    /// </summary>
    CandidateElectionData ced0;
    CandidateElectionData ced1;
    public MayorGameData gameData;

    [HideInInspector]
    public TownCouncil council;
    public Transform rotator;
    public Transform animationParent;
    public float[] rotationPerPerson;
    public GameObject diplomacyPrefabStart;
    public GameObject marriagePrefabStart;
    public GameObject moneyPrefabStart;
    public GameObject diplomacyPrefabEnd;
    public GameObject marriagePrefabEnd;
    public GameObject moneyPrefabEnd;

    public TextMesh dimplomacyCount;
    public TextMesh moneyCount;
    public TextMesh marriageCount;

    public TooltipTrigger[] ownTrigger;
    public TooltipTrigger[] enemyTrigger;

    public Transform[] candidate0Positions;
    public Transform[] candidate1Positions;

    public GameObject[] tableHighlights;

    public RiverArrow violetArrowPrefab;
    /// <summary>
    /// Every arrow spawned is kept here so ClearArrows can remove arrows while their animation
    /// objects stay. Entries already destroyed along with their parent become null and are skipped.
    /// </summary>
    public List<GameObject> allArrows = new List<GameObject>();

    /// <summary>
    /// One animation object per chair and side, so a new action on the same chair replaces the old
    /// visual.
    /// </summary>
    private GameObject[] influenceObjectPerPerson0;
    private GameObject[] influenceObjectPerPerson1;

    /// <summary>
    /// Open floating texts. Each one removes itself when its fade ends, and RunElection destroys
    /// any that are left.
    /// </summary>
    [HideInInspector]
    public List<MayorElectionFloatingInfluence> floatingInfluences;

    public Transform player0ArrowStart;
    public Transform player1ArrowStart;

    public Transform thoughtBubbleAIPos;

    public float finalDurationForStrategie;
    
    bool playerTurn;

    /// <summary>
    /// Per chair, whether a floating text has already been placed there. Later texts get the
    /// chair's offset so they do not sit on top of the first.
    /// </summary>
    bool[] useOffsetOnChair;

    [Header("Additional UI")]
    public GameObject floatingInfluencePrefab;
    public MayorElectionUI mayorElectionUI;

    [Header("AIStuff")]
    public float aiWaitDuration = 3.0f;
    public float waitBeforeAIAsPlayer1 = 2.0f;
    public float waitAfterAIAsPlayer2 = 5.0f;

    public void Init(CandidateElectionData _ced0, CandidateElectionData _ced1, MayorGameData _loyalities, TownCouncil _council)
    {
        ced0 = _ced0;
        ced1 = _ced1;
        // ced1 is always marked as the player, whatever the caller passed.
        ced1.isPlayer = true;
        gameData = _loyalities;
        council = _council;
        // Sized from allChairs, but the offsets and loops below address indices 0 to 6, so at
        // least seven chairs are needed.
        useOffsetOnChair = new bool[allChairs.Length];
        floatingOffsetForChair = new Vector2[allChairs.Length];
        floatingOffsetForChair[0] = new Vector2(115, 65);
        floatingOffsetForChair[1] = new Vector2(115, 65);
        floatingOffsetForChair[2] = new Vector2(-115, 65);
        floatingOffsetForChair[3] = new Vector2(000, 65);
        floatingOffsetForChair[4] = new Vector2(115, 65);
        floatingOffsetForChair[5] = new Vector2(115, 65);
        floatingOffsetForChair[6] = new Vector2(-115, 65);
        // The first two seats show their member's own faction; seats 2 to 6 start from the stored
        // original loyalties.
        allChairs[0].Init(council.GetCouncilMember(0), localizedProfession(0), council.GetCouncilMember(0).faction);
        useOffsetOnChair[0] = false;
        allChairs[1].Init(council.GetCouncilMember(1), localizedProfession(1), council.GetCouncilMember(1).faction);
        useOffsetOnChair[1] = false;
        for (int i = 2; i < 7; i++)
        {
            allChairs[i].Init(council.GetCouncilMember(i), localizedProfession(i), (factions)gameData.originalLoyalities[i]);
            useOffsetOnChair[i] = false;
        }

        // Paired with PopSpeed at the end of RunElection.
        StatusBar.instance.PauseAndPushSpeed();
        CameraManager.CurrentCamera = councilCam;
        GameController.instance.ui.electionUI.votingWindow.Init(this, ced1, gameData);
        GameController.instance.SwitchToLocation(GameLocation.Council);

        influenceObjectPerPerson0 = new GameObject[7];
        influenceObjectPerPerson1 = new GameObject[7];
        
        // The opponent's resources stay hidden, so each of its tooltips ends in a question mark.
        enemyTrigger[0].tooltipText = LocalizationManager.instance.GetLocalizedValue("id_tooltip_scrolls") + ": " + "?";
        enemyTrigger[1].tooltipText = LocalizationManager.instance.GetLocalizedValue("id_tooltip_ringchest") + ": " + "?";
        enemyTrigger[2].tooltipText = LocalizationManager.instance.GetLocalizedValue("id_currency") + ": " + "?";

        // When the AI candidate is the challenger it moves first, and the chair colliders are only
        // enabled at the end of ShowAIActions. Otherwise the player moves at once and the chairs
        // become clickable immediately.
        if (ced0.challenger)
        {
            playerTurn = false;
            GameController.instance.ui.electionUI.playerTurn.SetNewKey("id_message_mayorgame_enemyturn");
            StartCoroutine(AIIsFirst());
        }
        else
        {
            SetBellHighlight(true);
            playerTurn = true;
            GameController.instance.ui.electionUI.playerTurn.SetNewKey("id_message_mayorgame_playerturn");
            foreach(MayorElectionChair i in allChairs)
            {
                i.GetComponent<BoxCollider>().enabled = true;
            }
        }
    }

    void SetBellHighlight(bool _active)
    {
        bellHighlight.SetActive(_active);
        playerHighlight.SetActive(_active);
        bellTooltipTrigger.enabled = _active;
    }

    /// <summary>
    /// Hides the player's bell and highlight during the AI move and waits. It then plays the AI
    /// actions to the end and hands the turn to the player with the second-turn message.
    /// </summary>
    IEnumerator AIIsFirst()
    {
        SetBellHighlight(false);
        kiHighlight.SetActive(true);
        yield return new WaitForSecondsRealtime(waitBeforeAIAsPlayer1);
        yield return StartCoroutine(ShowAIActions());
        playerTurn = true;
        SetBellHighlight(true);
        kiHighlight.SetActive(false);
        GameController.instance.ui.electionUI.playerTurn.SetNewKey("id_message_mayorgame_playersecondturn");
    }

    /// <summary>
    /// Maps a seat index to a localized title: 0, 1 or any negative id give diplomat, 2 church
    /// representative, 3 mayor, and anything higher councilman.
    /// </summary>
    public string localizedProfession(int id)
    {
        if(id < 2)
        {
            return LocalizationManager.instance.GetLocalizedValue("id_ui_title_diplomat");
        }
        if (id == 2)
        {
            return LocalizationManager.instance.GetLocalizedValue("id_ui_title_church_representative");
        }
        if (id == 3)
        {
            return LocalizationManager.instance.GetLocalizedValue("id_ui_title_mayor");
        }
        return LocalizationManager.instance.GetLocalizedValue("id_ui_title_councilman");
    }

    /// <summary>
    /// Collects the decider's family members who are of majority age, no older than the player's
    /// candidate, neither married nor promised, and allowed by CanBeMarriedBy, split by sex. Both
    /// counts always go into the marriage tooltip and the total into marriageCount, but only the
    /// list for the requested sex is returned. Without a family, a warning is logged and both
    /// counts are zero.
    /// </summary>
    public List<Individual> RecalculateTotalMarriageCandidates(Individual _decider, bool male = true)
    {
        List<Individual> resultMale = new List<Individual>();
        List<Individual> resultFemale = new List<Individual>();
        
        Family f = _decider.family;        
        if (f != null)
        {
            foreach (Individual i in f.FamilyMembers)
            {
                if (i.age >= f.familyConfig.majorityAge && i.age <= ced1.candidate.age &&
                    i.spouse == null && i.promisedSpouse == null
                    && f.CanBeMarriedBy(_decider,i))
                {
                    if (i.male)
                    {
                        resultMale.Add(i);
                    }
                    else
                    {
                        resultFemale.Add(i);
                    }

                }
            }
        }
        else
        {
            Debug.LogWarning("candidate has no family");
        }
        ownTrigger[1].tooltipText = LocalizationManager.instance.GetLocalizedValue("id_tooltip_ringchest") + ": " + "\n" + LocalizationManager.instance.GetLocalizedValue("id_male") + ": " + resultMale.Count + "\n" + LocalizationManager.instance.GetLocalizedValue("id_female") + ": " + resultFemale.Count;
        marriageCount.text = (resultMale.Count + resultFemale.Count).ToString();

        return male ? resultMale : resultFemale;
    }

    public IEnumerator ShowAIActions()
    {
        // Screen pixels minus the UI root's anchored position, divided by the canvas scale factor,
        // give canvas units; e.g. screen point (800, 400) with offset (0, 0) and scale 2 places
        // the bubble at (400, 200).
        Vector2 pos = (Vector2)CameraManager.CurrentCamera.WorldToScreenPoint(thoughtBubbleAIPos.position) -
            GameController.instance.ui.GetComponent<RectTransform>().anchoredPosition;
        pos/= GameController.instance.ui.GetComponent<Canvas>().scaleFactor;
        ((RectTransform)GameController.instance.ui.electionUI.thoughtBubble.transform).anchoredPosition = pos;
        // Steps through the seven seats in order. For each influenced seat, the bubble cycles
        // through the strategies whose costs are not -1, then the chair takes its new voting
        // loyalty.
        for (int i = 0; i < 7; i++)
        {
            if (ced0.influences[i].influenced)
            {
                // A null prefab draws only the arrow and the table highlight, with no item or
                // floating text.
                DoVisualActionInternal(null, 0, i, 0, string.Empty);               
                GameController.instance.ui.electionUI.thoughtBubble.StartIterateTroughStrategies((gameData.influenceCosts[i].neededPoints > -1), (gameData.influenceCosts[i].neededDowry > -1), (gameData.influenceCosts[i].GetNeededMoney(ced0.candidate) > -1));
                yield return new WaitForSecondsRealtime(aiWaitDuration);
                allChairs[i].SetLoyality(gameData.votingLoyalities[i]);
            }

            //strategie Diplomacy
            if (ced0.influences[i].diplomacyPoints > 0)
            {
                // Only one strategy is shown per seat, checked in the order diplomacy, marriage,
                // bribery; the ShowFinal index matches that order in allStrategies.
                GameController.instance.ui.electionUI.thoughtBubble.ShowFinal(0);
                yield return new WaitForSecondsRealtime(finalDurationForStrategie);
                DoVisualActionInternal(diplomacyPrefabEnd, 0, i, ced0.influences[i].diplomacyPoints, "id_floatingtext_mayorgame_persuaded");
                GameController.instance.ui.electionUI.thoughtBubble.gameObject.SetActive(false);
            }
            else if (ced0.influences[i].possibleSpouse != null)
            {
                GameController.instance.ui.electionUI.thoughtBubble.ShowFinal(1);
                yield return new WaitForSecondsRealtime(finalDurationForStrategie);
                // The -1 count never shows here, because items on side 0 always display a question
                // mark.
                DoVisualActionInternal(marriagePrefabEnd, 0, i, -1, "id_floatingtext_mayorgame_marryproposal");
                GameController.instance.ui.electionUI.thoughtBubble.gameObject.SetActive(false);
            }
            else if (ced0.influences[i].bribery > 0)
            {
                GameController.instance.ui.electionUI.thoughtBubble.ShowFinal(2);
                yield return new WaitForSecondsRealtime(finalDurationForStrategie);
                // Seat 2 uses the church-donation text instead of the bribe text, the same rule
                // that applies to player actions.
                DoVisualActionInternal(moneyPrefabEnd, 0, i, (int)ced0.influences[i].bribery, (i == 2) ? "id_floatingtext_mayorgame_churchdonation" : "id_floatingtext_mayorgame_bribed");
                GameController.instance.ui.electionUI.thoughtBubble.gameObject.SetActive(false);
            }
        }
        // Chairs become clickable only once the AI's whole turn has played out.
        foreach (MayorElectionChair i in allChairs)
        {
            i.GetComponent<BoxCollider>().enabled = true;
        }
        ClearArrows();
    }

    /// <summary>
    /// Maps the player's action 0 (diplomacy), 1 (marriage) or 2 (money) to its end prefab and text
    /// key, always on side 1. Any other action leaves the prefab null, so only the arrow and table
    /// highlight appear.
    /// </summary>
    public void DoVisualActionExternal(int action, int currentSelectedID, int count)
    {
        GameObject prefab = null;
        string keyForInfluenceText = string.Empty;
        switch (action)
        {
            case 0:
                prefab = diplomacyPrefabEnd;
                keyForInfluenceText = "id_floatingtext_mayorgame_persuaded";
                break;
            case 1:
                prefab = marriagePrefabEnd;
                keyForInfluenceText = "id_floatingtext_mayorgame_marryproposal";
                break;
            case 2:
                prefab = moneyPrefabEnd;
                keyForInfluenceText = (currentSelectedID == 2) ? "id_floatingtext_mayorgame_churchdonation": "id_floatingtext_mayorgame_bribed";
                break;
        }
        DoVisualActionInternal(prefab, 1, currentSelectedID, count, keyForInfluenceText);
    }

    /// <summary>
    /// Builds one visual under a fresh parent object. It draws an arrow from the side's start point
    /// to that side's position for the target seat. When a prefab is given, it also adds the item
    /// with its count, a sound, and a floating text naming the actor and the targeted member.
    /// </summary>
    void DoVisualActionInternal(GameObject prefabToInstantiate, int playerID, int targetID, int count, string influenceLocaKey)
    {        
        GameObject animation = new GameObject();
        animation.transform.SetParent(transform);

        RiverArrow riverArrow = Instantiate<RiverArrow>(violetArrowPrefab, animation.transform).GetComponent<RiverArrow>();
        // Also tracked separately so ClearArrows can remove arrows while the rest of the visual
        // remains.
        allArrows.Add(riverArrow.gameObject);

        Transform start;
        Transform end;

        if (playerID == 0)
        {
            start = player0ArrowStart;
            end = candidate0Positions[targetID];
        }
        else
        {
            start = player1ArrowStart;
            end = candidate1Positions[targetID];
        }

        riverArrow.SetPoints(start.position, end.position,1.0f);

        if (prefabToInstantiate != null)
        {
            MayorElection3DItemCount el = GameObject.Instantiate<GameObject>(prefabToInstantiate, end.position, end.rotation, animation.transform).GetComponent<MayorElection3DItemCount>();
            // Only side 1, the player, sees the real count.
            el.SetCount(playerID == 1, count);
            // The sound plays only when a UISound source is assigned.
            if (UISound)
            {
                SoundManager.instance.PlaySound("battle_drop_points", UISound);
            }

            MayorElectionFloatingInfluence f = GameObject.Instantiate<GameObject>(floatingInfluencePrefab, GameController.instance.ui.electionUI.floatingParent).GetComponent<MayorElectionFloatingInfluence>();
            LocalizationDictionaryHelper dict = new LocalizationDictionaryHelper();
            if (playerID == 0)
            {
                // Placeholder 0 is the acting candidate's name and placeholder 1 the targeted
                // member's; Replace fills both into the localized text.
                dict.AddKeyForString(ced0.candidate.CompleteName, 0);
            }
            else
            {
                dict.AddKeyForString(ced1.candidate.CompleteName, 0);
            }
            dict.AddKeyForString(allChairs[targetID].individual.CompleteName, 1);

            // Anchored half a unit in front of the chair and two units up, then converted to
            // canvas units the same way as the thought bubble.
            Vector2 pos = CameraManager.CurrentCamera.WorldToScreenPoint(allChairs[targetID].transform.position + allChairs[targetID].transform.forward * 0.5f + new Vector3(0, 2, 0));
            pos -= GameController.instance.ui.GetComponent<RectTransform>().anchoredPosition;
            pos /= GameController.instance.ui.GetComponent<Canvas>().scaleFactor;
            // The first text on a chair uses the plain position, and every later one, from either
            // side, is shifted by that chair's offset; e.g. chair 2 moves by (-115, 65).
            if (useOffsetOnChair[targetID])
            {
                pos += floatingOffsetForChair[targetID];
            }
            useOffsetOnChair[targetID] = true;
            // Added before Init, so the list already holds it when it later fades out and removes
            // itself.
            floatingInfluences.Add(f);
            f.Init(dict.Replace(influenceLocaKey), pos, this);
        }

        tableHighlights[targetID].SetActive(true);
        // Runs after the new visual exists but before it is stored. It therefore destroys only the
        // previous visual of this side on this seat, along with its children.
        ClearVisualAction(playerID, targetID);
        if (playerID == 0)
        {
            influenceObjectPerPerson0[targetID] = animation;
        }
        else
        {
            influenceObjectPerPerson1[targetID] = animation;
        }
    }

    /// <summary>
    /// Destroys the tracked arrows, skipping those already gone with their parent, then empties the
    /// list.
    /// </summary>
    public void ClearArrows()
    {
        for (int i = 0; i < allArrows.Count; i++)
        {
            if(allArrows[i] != null)
            {
                Destroy(allArrows[i]);
            }
        }
        allArrows.Clear();
    }

    public void ClearVisualAction(int playerID, int targetID)
    {
        if (playerID == 0)
        {
            if (influenceObjectPerPerson0[targetID] != null)
            {
                GameObject.Destroy(influenceObjectPerPerson0[targetID]);
            }
        }
        else
        {
            if (influenceObjectPerPerson1[targetID] != null)
            {
                GameObject.Destroy(influenceObjectPerPerson1[targetID]);
            }
        }
    }

    public void SelectPortrait(int id)
    {
        SoundManager.instance.PlaySound("UI_click_button", UISound);
        GameController.instance.ui.electionUI.votingWindow.SelectPortrait(id);
    }

    /// <summary>
    /// Ignored outside the player's turn or when the current scenario blocks the bell.
    /// </summary>
    public void EndPlayerRound()
    {
        if (!playerTurn)
        {
            return;
        }
        if(ScenarioManager.instance.currentScenario.BlockCouncilBell())
        {
            return;
        }
        SoundManager.instance.PlaySound("ambient_ship_docking", UISound);
        // Diplomacy points or money below what a seat needs are handed back through
        // ReturnInfluence, as type 0 or 2, before the vote; e.g. 2 points spent where 3 are needed
        // are returned. Marriage offers are not checked here.
        for (int i = 0;i < 7; i++)
        {
            if(ced1.influences[i].diplomacyPoints < gameData.influenceCosts[i].neededPoints)
            {
                ced1.ReturnInfluence(i, 0);
            }
            if (ced1.influences[i].bribery < gameData.influenceCosts[i].GetNeededMoney(ced1.candidate))
            {
                ced1.ReturnInfluence(i, 2);
            }
        }
        StartCoroutine(RunElection());
    }

    public IEnumerator RunElection()
    {
        ClearArrows();
        // ai calculation
        if (ced1.challenger)
        {
            // calculate loyalities with player and ai Data
            for(int i = 0; i < 7; i++)
            {
                // This runs when the player's candidate is the challenger. A seat turns to the
                // player's faction when the player's money or diplomacy met a positive cost, or
                // when a spouse was offered; costs of 0 or less never count as met.
                if(((ced1.influences[i].bribery >= gameData.influenceCosts[i].GetNeededMoney(ced1.candidate)) && gameData.influenceCosts[i].GetNeededMoney(ced1.candidate) > 0) ||
                    ((ced1.influences[i].diplomacyPoints >= gameData.influenceCosts[i].neededPoints && gameData.influenceCosts[i].neededPoints > 0) || ced1.influences[i].possibleSpouse != null))
                {
                    gameData.votingLoyalities[i] = ced1.candidate.faction;
                }
            }
            // ced0 is passed by reference and may be replaced by the AI's answer to the updated
            // loyalties, which ShowAIActions then plays out.
            council.mayorElection.GenerateDataForAI(ref ced0, gameData,ced1);
            SetBellHighlight(false);
            playerTurn = false;
            GameController.instance.ui.electionUI.playerTurn.SetNewKey("id_message_mayorgame_enemysecondturn");
            yield return StartCoroutine(ShowAIActions());
            yield return new WaitForSecondsRealtime(waitAfterAIAsPlayer2);            
        }

        // Quit the ui and execute the result to the actual council
        foreach(MayorElectionFloatingInfluence i in floatingInfluences)
        {
            // Leftover floating texts are destroyed before the scene is unloaded.
            Destroy(i.gameObject);
        }
        floatingInfluences.Clear();
        // Teardown mirrors Init: the scene and camera are released, the game returns to the world
        // map and the speed is popped. The council session for the leader election then starts.
        ApplicationManager.instance.UnloadScene(Scenes.CouncilScene);
        CameraManager.CurrentCamera = null;
        GameController.instance.SwitchToLocation(GameLocation.Worldmap);
        StatusBar.instance.PopSpeed();
        council.InitiateCouncilSession(ECouncilSessionTopic.CST_LEADER_ELECTION);
    }
}
