/*
 * Runs a mayor election between two candidates over a seven-seat council. The cost setup treats
 * seats 0 and 1 as diplomats, 2 as the church representative, 3 as the old mayor and 4 to 6 as
 * councilmen. CalculateInfluencingPossibilitiesAndCosts loads money, prices every seat and resets
 * the working loyalties. GenerateDataForAI spends an AI candidate's points and money. Elect
 * resolves each seat, settles influence for winner and loser, and writes money back to the
 * families. CandidateElectionData holds one candidate's budget and per-seat Influence, and
 * PossibleInfluence holds a seat's prices.
 */
using System.Collections.Generic;
using UnityEngine;

public class MayorElection : SerializableMonoBehaviour {

    private Town town;

    /// <summary>
    /// Decides each seat from index 2 up, so the two diplomat seats never vote. Each seat follows a
    /// fixed priority: more diplomacy points win, then a marriage offer, then a higher bribe. Only
    /// when none of these separates the candidates does the seat's original loyalty decide. Equal
    /// nonzero diplomacy, equal nonzero bribes and two marriage offers are settled by a coin toss.
    /// </summary>
    public VotingResult Elect(CandidateElectionData candidate0, CandidateElectionData candidate1, MayorGameData loyalities, Town _town)
    {
        this.town = _town;
        VotingResult result = new VotingResult();
        result.votes0 = new List<int>();
        result.votes1 = new List<int>();

        // Records this round's amounts as attempts before UpdateReputation and ReturnInfluence
        // zero the live diplomacy and bribery values. The money settlement below and InfluenceItem
        // read these tried amounts.
        candidate0.WriteTries();
        candidate1.WriteTries();

        // Only the first entry is used, as the percentage chance that an unaligned seat votes for
        // candidate0.
        List<KeyValuePair<factions, StandingData>> sortedByStanding = _town.Council.CouncilTownData.CouncilDiplomacy.GetSortedStandings(false);

        for (int i = 2; i < loyalities.originalLoyalities.Length; i++) {
            if (candidate0.influences[i].diplomacyPoints == candidate1.influences[i].diplomacyPoints && candidate0.influences[i].diplomacyPoints > 0) {
                // Random.Range with int bounds excludes the upper bound, so toss is 0 or 1 with
                // even odds.
                int toss = UnityEngine.Random.Range(0, 2);
                if (toss == 0)
                    result.votes0.Add(i);
                else
                    result.votes1.Add(i);
                Debug.Log("both canditates used diplomacy, outcome random "+toss);
                continue;
            }
            if (candidate0.influences[i].diplomacyPoints > candidate1.influences[i].diplomacyPoints) {
                result.votes0.Add(i);
                Debug.Log("only candidate 1 used diplomacy, he gets the vote");
                continue;
            }
            if (candidate0.influences[i].diplomacyPoints < candidate1.influences[i].diplomacyPoints) {
                result.votes1.Add(i);
                Debug.Log("only candidate 2 used diplomacy, he gets the vote");
                continue;
            }
            if (candidate0.influences[i].possibleSpouse != null && candidate1.influences[i].possibleSpouse != null) {
                int toss = UnityEngine.Random.Range(0, 2);
                if (toss == 0) {
                    result.votes0.Add(i);
                    // The seat's council member marries the offered spouse at once, before the
                    // overall winner is known.
                    _town.Council.GetCouncilMember(i).Marry(candidate0.influences[i].possibleSpouse, true, false);
                }
                else {
                    result.votes1.Add(i);
                    _town.Council.GetCouncilMember(i).Marry(candidate1.influences[i].possibleSpouse, true, false);
                }
                Debug.Log("both canditates used same dowry, outcome random " + toss);
                continue;
            }
            if (candidate0.influences[i].possibleSpouse != null)
            {

                    result.votes0.Add(i);
                    _town.Council.GetCouncilMember(i).Marry(candidate0.influences[i].possibleSpouse, true, false);
                Debug.Log("only candidate 1 suggested a marriage, he gets the vote ");
                    continue;
            }
            if (candidate1.influences[i].possibleSpouse != null) {

                result.votes1.Add(i);
                _town.Council.GetCouncilMember(i).Marry(candidate1.influences[i].possibleSpouse, true, false);
                Debug.Log("only candidate 2 suggested a marriage, he gets the vote ");
                continue;
            }
            // Bribes are compared as exact floats, so a tie needs identical sums.
            if (candidate0.influences[i].bribery == candidate1.influences[i].bribery && candidate0.influences[i].bribery > 0) {
                int toss = UnityEngine.Random.Range(0, 2);
                if (toss == 0)
                    result.votes0.Add(i);
                else
                    result.votes1.Add(i);
                Debug.Log("both canditates used same bribery, outcome random " + toss);
                continue;
            }
            if (candidate0.influences[i].bribery > candidate1.influences[i].bribery) {
                Debug.Log("higher bribery from candidate 1, he gets the vote");
                result.votes0.Add(i);
                continue;
            }
            if (candidate0.influences[i].bribery < candidate1.influences[i].bribery) {
                Debug.Log("higher bribery from candidate 2, he gets the vote");
                result.votes1.Add(i);
                continue;
            }
            // This is reached only when no influence separated the candidates, including when
            // neither candidate placed any.
            if (loyalities.originalLoyalities[i] == candidate0.candidate.faction) {
                result.votes0.Add(i);
                Debug.Log("per default loyal to candidate 1");
            } else if (loyalities.originalLoyalities[i] == candidate1.candidate.faction) {
                result.votes1.Add(i);
                Debug.Log("per default loyal to candidate 2");
            } else if (loyalities.originalLoyalities[i] == factions.none) {
                // Range(0, 100) yields 0 to 99, so a standing of 30 gives candidate0 31 chances in
                // 100. A standing of 99 or more always picks candidate0, and a negative one never
                // does.
                if (UnityEngine.Random.Range(0, 100) <= sortedByStanding[0].Value.Standing) {
                    result.votes0.Add(i);
                }
                else
                {
                    result.votes1.Add(i);
                }
            }
        }
        // Ties go to candidate1, because candidate0 needs strictly more votes. The winner's
        // influences become standing changes, with points and bribes refunded; the loser gets its
        // points, bribes and marriage offers back unchanged.
        if (result.votes0.Count > result.votes1.Count)
        {
            for (int i = 0; i < 7; i++)
            {
                candidate0.UpdateReputation(i);
                candidate1.ReturnInfluence(i);
            }
        }
        else
        {
            for (int i = 0; i < 7;i++)
            {
                candidate1.UpdateReputation(i);
                candidate0.ReturnInfluence(i);
            }
        }

        // Both settlement calls have just added every bribe back into money, so subtracting the
        // tried bribes charges each bribe once. For an AI whose money GenerateDataForAI reduced, a
        // bribe of 50 out of 200 goes to 150, back to 200, then 150.
        foreach (Influence i in candidate0.influences) {
            candidate0.money -= i.triedBribe;
        }
        foreach (Influence i in candidate1.influences) {
            candidate1.money -= i.triedBribe;
        }

        // Only candidates with a family write the result to their trader; others keep it only in
        // this data.
        if (candidate0.candidate.family != null) {
            candidate0.candidate.family.playerTrader.Money = candidate0.money;
        }
        if(candidate1.candidate.family != null) {
            candidate1.candidate.family.playerTrader.Money = candidate1.money;
        }
        return result;
    }

    /// <summary>
    /// Plans an AI candidate's spending. votesCount counts seats 2 to 6 already loyal to the
    /// candidate's faction. With 4 or more it spends nothing; otherwise it tries to win 3 minus
    /// that count seats, so 1 loyal seat gives helpNeeded 2 and 3 give 0. Four passes run in order:
    /// diplomacy on unaligned seats, diplomacy on other-faction seats, bribes on unaligned seats,
    /// then bribes on other-faction seats.
    /// </summary>
    public void GenerateDataForAI(ref CandidateElectionData nextData, MayorGameData gameData, CandidateElectionData opponent)
    {
        int votesCount = 0;
        for(int i = 2; i < 7; i++)
        {
            if(gameData.votingLoyalities[i] == nextData.candidate.faction)
            {
                votesCount++;
            }
        }
        //AI wants to win
        if (opponent == null) {
            if(votesCount >= 4)
            {
                return;
            }
            int helpNeeded = 3-votesCount;
            bool stop = true;
            //GET NONE COUNCILMAN TO USE DIPLOMACY
            while (stop && helpNeeded > 0) {
                bool tryMore = true;
                for (int i = 2; i < gameData.originalLoyalities.Length; i++) {
						// Seat 3 is skipped in every pass, so the AI never targets it.
						if (i == 3) {
							continue;
						}
                    if (gameData.originalLoyalities[i] == factions.none && !nextData.influences[i].influenced && gameData.influenceCosts[i].neededPoints > 0 && nextData.diplomacyPoints >= CouncilManager.instance.councilConfig.pointsNoneCouncilman)
                    {
                        nextData.diplomacyPoints -= CouncilManager.instance.councilConfig.pointsNoneCouncilman;
                        // The fixed config amount is placed, not the seat's own neededPoints.
                        nextData.influences[i].diplomacyPoints = CouncilManager.instance.councilConfig.pointsNoneCouncilman;
                        gameData.votingLoyalities[i] = factions.none;
                        helpNeeded--;
                        tryMore = false;
                        break;
                    }
                }
                stop = !tryMore;
            }
            //GET COUNCILMAN THAT ARE IN OTHER FACTION TO USE DIPLOMACY
            stop = true;
            while (stop && helpNeeded > 0) {
                bool tryMore = true;
                for (int i = 2; i < gameData.originalLoyalities.Length; i++) {
						if (i == 3) {
							continue;
						}
                    if (gameData.originalLoyalities[i] != factions.none && gameData.originalLoyalities[i] != nextData.candidate.faction && !nextData.influences[i].influenced && gameData.influenceCosts[i].neededPoints > 0 && nextData.diplomacyPoints >= CouncilManager.instance.councilConfig.pointsOtherLoyalCouncilman)
                    {
                        nextData.diplomacyPoints -= CouncilManager.instance.councilConfig.pointsOtherLoyalCouncilman;
                        nextData.influences[i].diplomacyPoints = CouncilManager.instance.councilConfig.pointsOtherLoyalCouncilman;
                        gameData.votingLoyalities[i] = factions.none;
                        helpNeeded--;
                        tryMore = false;
                        break;
                    }
                }
                stop = !tryMore;
            }
            //USE BRIBERY AGAINST NONE COUNCILMAN
            stop = true;
            while (stop && helpNeeded > 0) {
                bool tryMore = true;
                for (int i = 2; i < gameData.originalLoyalities.Length; i++) {
						if (i == 3) {
							continue;
						}
						if (gameData.originalLoyalities [i] == factions.none && !nextData.influences [i].influenced && nextData.money >= gameData.influenceCosts [i].GetNeededMoney(nextData.candidate)) {
                    
                        // The bid is the seat's price plus a random offset, capped at the money
                        // left. With price 100, offset 20 and 110 in hand, it spends 110.
                        float needed = gameData.influenceCosts[i].GetNeededMoney(nextData.candidate) + UnityEngine.Random.Range(0, CouncilManager.instance.councilConfig.randomBriberyOffsetMax);
                        if(needed > nextData.money)
                        {
                            needed = nextData.money;
                        }
                        nextData.money -= needed;
                        // Setting bribery marks the seat as influenced, so later passes skip it.
                        nextData.influences[i].bribery = needed;
                        gameData.votingLoyalities[i] = factions.none;
                        helpNeeded--;
                        tryMore = false;
                        break;
                    }
                }
                stop = !tryMore;
            }
            //USE BRIBERY AGAINST COUNCILMAN INSIDE OTHER FACTIONS
            stop = true;
            while (stop && helpNeeded > 0) {
                bool tryMore = true;
                for (int i = 2; i < gameData.originalLoyalities.Length; i++) {
						if (i == 3) {
							continue;
						}
                    if (gameData.originalLoyalities[i] != factions.none && gameData.originalLoyalities[i] != nextData.candidate.faction && !nextData.influences[i].influenced && nextData.money >= gameData.influenceCosts[i].GetNeededMoney(nextData.candidate))
                    {
                        float needed = gameData.influenceCosts[i].GetNeededMoney(nextData.candidate) + UnityEngine.Random.Range(0, CouncilManager.instance.councilConfig.randomBriberyOffsetMax);
                        if (needed > nextData.money)
                        {
                            needed = nextData.money;
                        }
                        nextData.money -= needed;
                        nextData.influences[i].bribery = needed;
                        gameData.votingLoyalities[i] = factions.none;
                        helpNeeded--;
                        tryMore = false;
                        break;
                    }
                }
                stop = !tryMore;
            }
        } else {

            if (votesCount >= 4) {
                return;
            }
            int helpNeeded = 3-votesCount;
            bool stop = true;
            //GET NONE COUNCILMAN TO USE DIPLOMACY
            while (stop && helpNeeded > 0) {
                bool tryMore = true;
                for (int i = 2; i < gameData.originalLoyalities.Length; i++) {
						if (i == 3) {
							continue;
						}
                    // Unlike the branch above, any seat whose point cost is not -1 qualifies here,
                    // including a cost of 0.
                    if (gameData.originalLoyalities[i] == factions.none && !nextData.influences[i].influenced && gameData.influenceCosts[i].neededPoints != -1 && nextData.diplomacyPoints >= CouncilManager.instance.councilConfig.pointsNoneCouncilman)
                    {
                        nextData.diplomacyPoints -= CouncilManager.instance.councilConfig.pointsNoneCouncilman;
                        nextData.influences[i].diplomacyPoints = CouncilManager.instance.councilConfig.pointsNoneCouncilman;
                        helpNeeded--;
                        tryMore = false;
                        break;
                    }
                }
                stop = !tryMore;
            }
            //GET COUNCILMAN THAT ARE IN OTHER FACTION TO USE DIPLOMACY
            stop = true;
            while (stop && helpNeeded > 0) {
                bool tryMore = true;
                for (int i = 2; i < gameData.originalLoyalities.Length; i++) {
						if (i == 3) {
							continue;
						}
                    if (gameData.originalLoyalities[i] != factions.none && gameData.originalLoyalities[i] != nextData.candidate.faction && !nextData.influences[i].influenced && gameData.influenceCosts[i].neededPoints != -1 && nextData.diplomacyPoints >= CouncilManager.instance.councilConfig.pointsOtherLoyalCouncilman)
                    {
                        nextData.diplomacyPoints -= CouncilManager.instance.councilConfig.pointsOtherLoyalCouncilman;
                        nextData.influences[i].diplomacyPoints = CouncilManager.instance.councilConfig.pointsOtherLoyalCouncilman;
                        helpNeeded--;
                        tryMore = false;
                        break;
                    }
                }
                stop = !tryMore;
            }
            //USE BRIBERY AGAINST NONE COUNCILMAN
            stop = true;
            while (stop && helpNeeded > 0) {
                bool tryMore = true;
                for (int i = 2; i < gameData.originalLoyalities.Length; i++) {
						if (i == 3) {
							continue;
						}
                    if (gameData.originalLoyalities[i] == factions.none && !nextData.influences[i].influenced && nextData.money >= gameData.influenceCosts[i].GetNeededMoney(nextData.candidate))
                    {
                        float needed = gameData.influenceCosts[i].GetNeededMoney(nextData.candidate) + UnityEngine.Random.Range(0, CouncilManager.instance.councilConfig.randomBriberyOffsetMax);
                        if (needed > nextData.money)
                        {
                            needed = nextData.money;
                        }
                        nextData.money -= needed;
                        nextData.influences[i].bribery = needed;
                        helpNeeded--;
                        tryMore = false;
                        break;
                    }
                }
                stop = !tryMore;
            }
            //USE BRIBERY AGAINST COUNCILMAN INSIDE OTHER FACTIONS
            stop = true;
            while (stop && helpNeeded > 0) {
                bool tryMore = true;
                for (int i = 2; i < gameData.originalLoyalities.Length; i++) {
						if (i == 3) {
							continue;
						}
                    if (gameData.originalLoyalities[i] != factions.none && gameData.originalLoyalities[i] != nextData.candidate.faction && !nextData.influences[i].influenced && nextData.money >= gameData.influenceCosts[i].GetNeededMoney(nextData.candidate))
                    {
                        float needed = gameData.influenceCosts[i].GetNeededMoney(nextData.candidate) + UnityEngine.Random.Range(0, CouncilManager.instance.councilConfig.randomBriberyOffsetMax);
                        if (needed > nextData.money)
                        {
                            needed = nextData.money;
                        }
                        nextData.money -= needed;
                        nextData.influences[i].bribery = needed;
                        helpNeeded--;
                        tryMore = false;
                        break;
                    }
                }
                stop = !tryMore;
            }
        }
    }
    

    /// <summary>
    /// Must run before GenerateDataForAI and Elect. It syncs money from each family's trader and
    /// fills influenceCosts for all seven seats. Last, it resets votingLoyalities from
    /// originalLoyalities. A cost of -1 marks that kind of influence as unavailable for the seat.
    /// </summary>
    public void CalculateInfluencingPossibilitiesAndCosts(CandidateElectionData candidate0, CandidateElectionData candidate1, MayorGameData mayorGameData, Town town)
    {
        if (candidate0.candidate.family != null) {
            candidate0.money = candidate0.candidate.family.playerTrader.Money;
        }
        if (candidate1.candidate.family != null) {
            candidate1.money = candidate1.candidate.family.playerTrader.Money;
        }
        //CANDIDATE DIPLOMATS
        mayorGameData.influenceCosts[0].neededPoints = CouncilManager.instance.councilConfig.pointsOtherDiplomat;
        mayorGameData.influenceCosts[0].SetNeededMoneyBase(CouncilManager.instance.councilConfig.dowryOtherDiplomat);
        mayorGameData.influenceCosts[0].neededDowry = CouncilManager.instance.councilConfig.briberyOtherDiplomat;
        mayorGameData.influenceCosts[1].neededPoints = CouncilManager.instance.councilConfig.pointsOtherDiplomat;
        mayorGameData.influenceCosts[1].SetNeededMoneyBase(CouncilManager.instance.councilConfig.dowryOtherDiplomat);
        mayorGameData.influenceCosts[1].neededDowry = CouncilManager.instance.councilConfig.briberyOtherDiplomat;
        //CHURCH REPRESENTATIVE
        mayorGameData.influenceCosts[2].neededPoints = -1;
        mayorGameData.influenceCosts[2].SetNeededMoneyBase(CouncilManager.instance.councilConfig.briberyChurchRepresentative);
        mayorGameData.influenceCosts[2].neededDowry = -1;
        mayorGameData.influenceCosts[2].isChurchRepresentative = true;
        //OLD MAYOR
        if (town.mayor.faction == candidate0.candidate.faction) {
            mayorGameData.originalLoyalities[3] = candidate0.candidate.faction;
        } else if (town.mayor.faction == candidate1.candidate.faction) {
            mayorGameData.originalLoyalities[3] = candidate1.candidate.faction;
        } else {
            mayorGameData.originalLoyalities[3] = factions.none;
        }
        // If the old mayor belongs to either candidate's family, every price is -1, so nothing can
        // influence the seat.
        if (town.mayor.family != null && (town.mayor.family == candidate0.candidate.family || town.mayor.family == candidate1.candidate.family)) {
            mayorGameData.influenceCosts[3].neededPoints = -1;
            mayorGameData.influenceCosts[3].SetNeededMoneyBase(-1);
            mayorGameData.influenceCosts[3].neededDowry = -1;
        } else if (town.mayor.faction == factions.none) {
            mayorGameData.influenceCosts[3].neededPoints = CouncilManager.instance.councilConfig.pointsNoneOldMayor;
            // Marriage is offered only for a male seat holder. A female old mayor gets dowry -1,
            // while female councilmen below get 0.
            if (town.Council.GetCouncilMember(3).male)
                mayorGameData.influenceCosts[3].neededDowry = CouncilManager.instance.councilConfig.dowryNoneOldMayor;
            else
                mayorGameData.influenceCosts[3].neededDowry = -1;
            mayorGameData.influenceCosts[3].SetNeededMoneyBase(CouncilManager.instance.councilConfig.briberyNoneOldMayor);
        } else {
            mayorGameData.influenceCosts[3].neededPoints = CouncilManager.instance.councilConfig.pointsOtherLoyalMayor;
            if (town.Council.GetCouncilMember(3).male)
                mayorGameData.influenceCosts[3].neededDowry = CouncilManager.instance.councilConfig.dowryOtherLoyalCouncilman;
            else
                mayorGameData.influenceCosts[3].neededDowry = -1;
            mayorGameData.influenceCosts[3].SetNeededMoneyBase(CouncilManager.instance.councilConfig.briberyOtherLoyalMayor);
        }

        //|COUNCILMAN
        for (int i = 4; i < 7; i++) {
            // Seats 4 to 6 are priced by original loyalty: the unaligned rates, or the
            // other-faction rates for any faction.
            if (mayorGameData.originalLoyalities[i] == factions.none) {
                mayorGameData.influenceCosts[i].neededPoints = CouncilManager.instance.councilConfig.pointsNoneCouncilman;
                if (town.Council.GetCouncilMember(i).male)
                    mayorGameData.influenceCosts[i].neededDowry = CouncilManager.instance.councilConfig.dowryNoneCouncilman;
                else
                    mayorGameData.influenceCosts[i].neededDowry = 0;
                mayorGameData.influenceCosts[i].SetNeededMoneyBase(CouncilManager.instance.councilConfig.briberyNoneCouncilman);
            } else {
                mayorGameData.influenceCosts[i].neededPoints = CouncilManager.instance.councilConfig.pointsOtherLoyalCouncilman;
                if (town.Council.GetCouncilMember(i).male)
                    mayorGameData.influenceCosts[i].neededDowry = CouncilManager.instance.councilConfig.dowryOtherLoyalCouncilman;
                else
                    mayorGameData.influenceCosts[i].neededDowry = 0;
                mayorGameData.influenceCosts[i].SetNeededMoneyBase(CouncilManager.instance.councilConfig.briberyOtherLoyalCouncilman);
            }
        }

        // Copies the first seven loyalties, so both arrays need at least seven entries.
        // GenerateDataForAI may change the working copy, while Elect reads the originals.
        System.Array.Copy(mayorGameData.originalLoyalities, mayorGameData.votingLoyalities, 7);
    }
}

/// <summary>
/// One candidate's election state: spendable money, diplomacy points, the Individual standing, and
/// one Influence per council seat recording what was placed on it.
/// </summary>
public class CandidateElectionData : SerializableNoMonoBehaviour
{
    public bool isPlayer;
    public bool challenger;
    public float money;
    public int diplomacyPoints;
    public Individual candidate;
    public Influence[] influences;

    public CandidateElectionData()
    {
    }

    /// <summary>
    /// Creates the seven per-seat Influence objects that the other methods index. The parameterless
    /// constructor leaves influences null.
    /// </summary>
    public CandidateElectionData(MayorElection election)
    {
        //all council members, mayor too
        influences = new Influence[7];
        for (int i = 0; i < 7; i++)
        {
            influences[i] = new Influence();
        }
    }

    /// <summary>
    /// Starts from the individual's diplomatic points, then applies at most one trait roll.
    /// Persistent may add a point, and Compliant may take one away only if the Persistent check
    /// failed. Chances come from the family config, and a hint appears only for the player's
    /// family.
    /// </summary>
    public void SetIndividual(Individual _individual)
    {
        diplomacyPoints = _individual.diplomaticPoints;
        if (_individual.HasTrait(Trait.Persistent) && UnityEngine.Random.Range(0,100) < GameController.instance.familyConfig.persistentPercentage) {
            if (_individual.family == GameController.instance.playerFamily) {
                HintManager.instance.TriggerHint(HintManager.HintTrigger.HintDiplomacyBuffPlus, HintWindow.HintWindowPosition.noChange);
            }
            diplomacyPoints++;
        } else if (_individual.HasTrait(Trait.Compliant) && UnityEngine.Random.Range(0, 100) < GameController.instance.familyConfig.compliantPercentage) {
            if (_individual.family == GameController.instance.playerFamily) {
                HintManager.instance.TriggerHint(HintManager.HintTrigger.HintDiplomacyBuffMinus, HintWindow.HintWindowPosition.noChange);
            }
            diplomacyPoints--;
        }
        candidate = _individual;
    }
    
    /// <summary>
    /// Copies live amounts into the tried fields only when they are positive, so a zero amount
    /// leaves any earlier tried value in place.
    /// </summary>
    public void WriteTries()
    {
        for(int i = 0; i < 7; i++)
        {
            if(influences[i].diplomacyPoints > 0)
            {
                influences[i].triedDiplomacy = influences[i].diplomacyPoints;
            }
            if(influences[i].bribery > 0)
            {
                influences[i].triedBribe = influences[i].bribery;
            }
        }
    }

    /// <summary>
    /// Applies the winner's effects for seat i. Each kind of influence placed changes the family
    /// standing by its configured amount. Diplomacy points and bribe money go back into the budget
    /// and are zeroed, and a promised spouse joins the candidate's family. The one-element list is
    /// passed to ChangeStanding as the involved individuals.
    /// </summary>
    public void UpdateReputation(int i)
    {
        List<Individual> helper = new List<Individual>();
        helper.Add(candidate);
        //DIPLOMACY
        if (influences[i].diplomacyPoints > 0) {
            candidate.family.council.CouncilFactionData.familyDiplomacy.ChangeStanding(candidate.family, CouncilManager.instance.councilConfig.useDiplomaticPoints, helper);
            diplomacyPoints += influences[i].diplomacyPoints;
            influences[i].diplomacyPoints = 0;
        }
        if (influences[i].possibleSpouse != null)
        {
            if (candidate.family != null)
            {
                candidate.family.council.CouncilFactionData.familyDiplomacy.ChangeStanding(candidate.family, CouncilManager.instance.councilConfig.marryPersonElectionGame, helper);
                influences[i].possibleSpouse.family = candidate.family;
            }
            // The partner's back link is cleared first, because once possibleSpouse.promisedSpouse
            // is null the partner can no longer be reached.
            influences[i].possibleSpouse.promisedSpouse.promisedSpouse = null;
            influences[i].possibleSpouse.promisedSpouse = null;
        }
        if (influences[i].bribery > 0)
        {
            // Seat 2 is the church seat, so its bribe uses the clergy donation standing change.
            if (i == 2)
            {
                candidate.family.council.CouncilFactionData.familyDiplomacy.ChangeStanding(candidate.family, CouncilManager.instance.councilConfig.donateToTheClergy, helper);
            }
            else
            {
                candidate.family.council.CouncilFactionData.familyDiplomacy.ChangeStanding(candidate.family, CouncilManager.instance.councilConfig.useBribery, helper);
            }
            money += influences[i].bribery;
            influences[i].bribery = 0;
        }
    }
    /// <summary>
    /// type selects what to hand back: -1 everything, 0 diplomacy points, 1 the marriage offer, 2
    /// the bribe. Any other value returns nothing. Unlike UpdateReputation, it changes no standing
    /// and also drops possibleSpouse.
    /// </summary>
    public void ReturnInfluence(int i, int type = -1)
    {
        if (influences[i].diplomacyPoints > 0)
        {
            if (type == -1 || type == 0)
            {
                diplomacyPoints += influences[i].diplomacyPoints;
                influences[i].diplomacyPoints = 0;
            }
        }
        if (influences[i].possibleSpouse != null)
        {
            if (type == -1 || type == 1)
            {
                if(candidate.family != null)
                {
                    influences[i].possibleSpouse.family = candidate.family;
                }
                influences[i].possibleSpouse.promisedSpouse.promisedSpouse = null;
                influences[i].possibleSpouse.promisedSpouse = null;
                influences[i].possibleSpouse = null;
            }
        }
        if (influences[i].bribery > 0)
        {
            if (type == -1 || type == 2)
            {
                money += influences[i].bribery;
                influences[i].bribery = 0;
            }
        }
    }
}

[System.Serializable]
public class VotingResult
{
    /// <summary>
    /// Seat indexes that voted for each candidate. Elect compares only the counts.
    /// </summary>
    public List<int> votes0;
    public List<int> votes1;
    
}

[System.Serializable]
public class MayorGameData
{
    //factions, the normal one did not consist of per default
    public factions[] originalLoyalities;
    /// <summary>
    /// Working copy filled from originalLoyalities, which GenerateDataForAI may change when it runs
    /// without an opponent.
    /// </summary>
    public factions[] votingLoyalities;
    /// <summary>
    /// Prices per seat, indexed like the loyalties. A value of -1 marks an option as unavailable.
    /// </summary>
    public PossibleInfluence[] influenceCosts;
}

[System.Serializable]
public class PossibleInfluence
{
    public int neededPoints;
    public float neededDowry;
    public bool isChurchRepresentative;
    private float neededMoneyBase;

    /// <summary>
    /// Returns -1 when the base is negative. On the church seat, a Charitable candidate pays the
    /// base times the charitable multiplier, which wins over Stingy if both traits are present.
    /// Everyone else pays the base, so a base of 100 with a multiplier of 0.5 costs 50 only at
    /// church.
    /// </summary>
    public float GetNeededMoney(Individual candidate)
    {
        if(neededMoneyBase < 0)
        {
            return -1;
        }
        if (isChurchRepresentative)
        {
            if (candidate.HasTrait(Trait.Charitable))
            {
                return neededMoneyBase * GameController.instance.familyConfig.charitableCostMultiplier;
            }
            if (candidate.HasTrait(Trait.Stingy))
            {
                return neededMoneyBase * GameController.instance.familyConfig.stingyCostMultiplier;
            }
        }
        return neededMoneyBase;
    }

    public float GetNeededMoneyBase()
    {
        return neededMoneyBase;
    }

    public void SetNeededMoneyBase(float neededMoneyBase)
    {
        this.neededMoneyBase = neededMoneyBase;
    }
}

public class Influence : SerializableNoMonoBehaviour
{
    public int triedDiplomacy;
    public float triedBribe;
    public float triedMarriage = -1;
    public bool lockedDiplomacy;
    public bool lockedMarriage;
    public bool lockedBribe;
    /// <summary>
    /// True once any diplomacy points, a spouse or a bribe is placed; the AI planner skips such
    /// seats.
    /// </summary>
    public bool influenced
    {
        get {
            if (diplomacyPoints == 0 && possibleSpouse == null && bribery == 0)
            {
                return false;
            }
            return true;
        }
    }
    public int diplomacyPoints;
    public float bribery;
    public Individual possibleSpouse;
}
