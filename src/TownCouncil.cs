/*
 * Runs a town's mayor elections as a Unity component. Each NextMonth pays a player-family mayor.
 * When more than periodBetweenElections months have passed since the last recorded election,
 * AskForNewMayor takes the first two factions of the sorted standings, picks a candidate for each,
 * fills the loyalty slots, and then either elects at once or waits up to 12 months for the player.
 * The player continues through PlayerElectionAutomatic or through PlayerElectionManual, which
 * loads the council scene; if the wait runs out, the election is run automatically. RealElection
 * installs the winner, sends messages and achievements, and InitiateCouncilSession records the
 * month. candidate0, candidate1, loyalities and playerID are set in AskForNewMayor and read by
 * every later step.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class TownCouncil : BaseCouncil
{
   public TownCouncilData CouncilTownData;

   /// <summary>
   /// Months left for the player to act in a pending election; 0 means no wait is running and a new
   /// election may be requested.
   /// </summary>
   public int waitForPlayerAction;

   /// <summary>
   /// After AskForNewMayor, a player-backed candidate always sits in candidate1, and candidate0
   /// holds the non-player side.
   /// </summary>
   CandidateElectionData candidate0;
   CandidateElectionData candidate1;

   [HideInInspector]
   public MayorElection mayorElection;

   /// <summary>
   /// True while the council scene is in use, so a load in FinalizeSerializationFromSerializer
   /// reopens that scene; RealElection sets it back to false.
   /// </summary>
   bool mayorGameRunning;
   bool isCouncilGameLoading;

   /// <summary>
   /// Slots 0 and 1 hold the factions of candidate0 and candidate1; slots 4 to 6 hold influence
   /// factions drawn by CalculateLoyalities, and unfilled slots stay factions.none.
   /// </summary>
   MayorGameData loyalities = new MayorGameData();
   /// <summary>
   /// -1 means no player involvement; 0 or 1 records which faction list first reached the player's
   /// family. RealElection uses it to choose the message branch and whether to show the result
   /// window.
   /// </summary>
   int playerID = -1;

   public Town town;

   public Individual[] councilMembers;

   /// <summary>
   /// Localised result headline and title; only the player branch of RealElection sets them.
   /// </summary>
   public string winLooseHeadline;
   public string winLooseHeadlineTitle;

   /// <summary>
   /// Ids 0 and 1 are the candidates, 2 is the placeholder member, 3 is the sitting mayor, and 4 to
   /// 6 map to councilMembers[1] to [3]. The candidate ids need AskForNewMayor to have created
   /// candidate0 and candidate1.
   /// </summary>
   public Individual GetCouncilMember(int id)
   {
      if (id == 0)
      {
         return candidate0.candidate;
      }
      if (id == 1)
      {
         return candidate1.candidate;
      }
      if (id == 2)
      {
         return councilMembers[0];
      }
      if (id == 3)
      {
         return town.mayor;
      }
      return councilMembers[id - 3];
   }

   public void Init()
   {
      mayorElection = FindObjectOfType<MayorElection>();

      // Needs CouncilTownData.TownId to be set already, because GetTownsWithCouncilMayor looks the
      // town up by that id.
      town = GetTownsWithCouncilMayor()[0];

      councilMembers = new Individual[4];
      councilMembers[0] = new Individual(true, null, null, null, false);     //only dummy

      for (int i = 1; i < 4; i++)
      {
         // The integer Random.Range(0, 5) returns 0 to 4, so values below 4 make a member male 4
         // times in 5, which is 80%.
         bool male = UnityEngine.Random.Range(0, 5) < 4;

         Location loc = new Location(town);

         councilMembers[i] = new Individual(male, loc, null, null, false);
      }
   }

   /// <summary>
   /// A seat is cleared when its member has a family and a spouse: a woman is always moved out, and
   /// a man only when his spouse is the paterfamilias of the spouse's family. The moved member
   /// keeps their family; only the seat gets a new random individual. The spouse's family must be
   /// non-null.
   /// </summary>
   public void RemoveAndAgeCouncilMembersInOwnFamilyThroughMarriage()
   {
      for (int i = 0; i < councilMembers.Length; i++)
      {
         Individual current = councilMembers[i];
         if (current.family != null)
         {
            if (current.spouse != null)
            {

               bool shouldBeRemoved = false;
               if (!current.male)
               {
                     shouldBeRemoved = true;
               }
               else
               {
                  //its male, are we the husband or the padrone?
                  if (current.spouse == current.spouse.family.paterfamilias)
                     shouldBeRemoved = true;
               }

               //remove members that are married in our family and age them
               if (shouldBeRemoved)
               {
                  // Ages are in months, and the integer range gives the spouse's age plus -36 to
                  // 35. For example, a spouse aged 250 with a roll of -30 gives 220.
                  current.age = current.spouse.age + UnityEngine.Random.Range(-3 * 12, 3 * 12); //six years of age difference, can be negative
                  // Below 240 months (20 years) the age is reset to 240 to 275, so 220 from the
                  // example above becomes, say, 250.
                  if (current.age < (20 * 12))
                     current.age = 20 * 12 + UnityEngine.Random.Range(0, 3 * 12);

                  current.currentLocation = current.spouse.currentLocation;
                  //put a new individual in
                  bool male = UnityEngine.Random.Range(0, 5) < 4;

                  Location loc = new Location(town);

                  councilMembers[i] = new Individual(male, loc, null, null, false);
               }

            }
         }
      }
   }

   void Update()
   {
      if (GameController.instance != null)
      {
         // Matches months 1, 13, 25 and so on. The inequality check below means the value is
         // written only once per such month, even though Update runs every frame.
         if ((GameController.instance.gameMonths % 12) == 1)
         {
            if (CouncilTownData.LastQuarterWithUpdate != GameController.instance.gameMonths)
            {
               CouncilTownData.LastQuarterWithUpdate = GameController.instance.gameMonths;

            }
         }
      }
   }




   public void NextMonth()
   {
      if (town.mayor != null)
      {
         if (town.mayor.family != null)
         {
            if (town.mayor.family.playerTrader != null) //no sub-family mayors
            {  //pay the mayor.
               // The payment table is indexed by the market level, and only mayors whose family
               // has a playerTrader are paid.
               town.mayor.family.playerTrader.Data.Money += GameController.instance.generalConfig.monthyMayorPayment[(int)town.market.level];
            }
         }
      }

      // With no election recorded, GetSessionHistoryEntry returns sessionMonth 0, so the count
      // starts from month 0. Example: period 48, last election in month 100, now month 149 gives
      // 49 > 48, so a new election starts.
      if (GameController.instance.gameMonths - GetSessionHistoryEntry(ECouncilSessionTopic.CST_LEADER_ELECTION).sessionMonth > CouncilManager.instance.councilConfig.periodBetweenElections)
      {
         // Skipped while a player wait is running, so a pending election is not replaced by a new
         // one.
         if (waitForPlayerAction == 0)
         { 
            AskForNewMayor();
         }
      }
      // This runs in the same call as AskForNewMayor, so a fresh 12-month wait is already down to
      // 11 when this method returns.
      if (waitForPlayerAction > 0)
      {
         waitForPlayerAction--;

         if (waitForPlayerAction == 0)
         {
            //Cancel wait.

            if (town.mayorCandidate != null)
            {
               town.mayorCandidate.jobMode = Jobmode.none;
               town.mayorCandidate = null;
            }

            Individual indi;
            // The player's candidacy has run out, so a non-player candidate is found for
            // candidate1's faction (slot 1) with the player's family excluded.
            FindCandidateForFaction(loyalities.originalLoyalities[1], true, out indi);
            candidate1.SetIndividual(indi);

            // Setting -1 sends RealElection to the non-player message branch and skips the result
            // window.
            playerID = -1;
            AutomaticElection();
         }
      }
   }

   /// <summary>
   /// Prepares both candidates and then votes at once. The challenger's AI data is generated first
   /// without a rival, and the other candidate is then generated against the challenger.
   /// </summary>
   void AutomaticElection()
   {
      //Possibilities are calculated for player only by default
      mayorElection.CalculateInfluencingPossibilitiesAndCosts(candidate0, candidate1, loyalities, town);

      //But the other candidate needs it too for the profiles.
      if (candidate1.challenger)
      {
         mayorElection.GenerateDataForAI(ref candidate1, loyalities, null);
         mayorElection.GenerateDataForAI(ref candidate0, loyalities, candidate1);
      }
      else
      {
         mayorElection.GenerateDataForAI(ref candidate0, loyalities, null);
         mayorElection.GenerateDataForAI(ref candidate1, loyalities, candidate0);
      }

      // Runs RealElection and records the month, which restarts the election period.
      InitiateCouncilSession(ECouncilSessionTopic.CST_LEADER_ELECTION);
   }
   public override factions GetFaction()
   {
      return CouncilTownData.Faction;
   }

   public override float GetMoney()
   {
      return CouncilTownData.Money;
   }

   public override void AddMoney(float amount_)
   {
      CouncilTownData.Money += amount_;
   }

   public override int GetLastQuarterWithUpdate()
   {
      return CouncilTownData.LastQuarterWithUpdate;
   }

   public override List<Town> GetTownsWithCouncilMayor() 
   {
      List<Town> towns = new List<Town>();
      // Always returns a single-element list holding the town registered under TownId.
      Town town = TownManager.instance.townIDs[CouncilTownData.TownId];
      towns.Add(town);
      return towns;
   }

   public override void InitiateCouncilSession(ECouncilSessionTopic topic_)
   {
      switch (topic_)
      {
         case ECouncilSessionTopic.CST_LEADER_ELECTION:
            {
               // The wait is cleared before voting, so NextMonth does not later count down and
               // start a second election.
               waitForPlayerAction = 0;
               RealElection();
              
            }
            break;
      }

      // Recorded for every topic, not only leader elections, with the current month as the session
      // month.
      WriteSessionHistory(topic_, GameController.instance.gameMonths);
   }

   /// <summary>
   /// Keeps at most one entry per topic: the first entry with a matching topic is overwritten, and
   /// otherwise a new entry is added. A missing list is created first.
   /// </summary>
   public override void WriteSessionHistory(ECouncilSessionTopic topic_, int gameMonths_)
   {
      if (CouncilTownData.SessionHistory == null)
      {
         CouncilTownData.SessionHistory = new List<CouncilSessionHistory>();
      }

      CouncilSessionHistory entry;
      // The entry is built without new, which C# allows only for a struct, and is copied into the
      // list by value.
      entry.sessionTopic = topic_;
      entry.sessionMonth = gameMonths_;

      bool foundEntry = false;
      for (int i = 0; i < CouncilTownData.SessionHistory.Count; ++i)
      {
         if (CouncilTownData.SessionHistory[i].sessionTopic == topic_)
         {
            CouncilTownData.SessionHistory[i] = entry;
            foundEntry = true;
            break;
         }
      }

      if (!foundEntry)
      {
         CouncilTownData.SessionHistory.Add(entry);
      }
   }

   /// <summary>
   /// Returns the last entry with a matching topic. If there is none, it returns a default entry
   /// with sessionMonth 0, which NextMonth reads as "no election yet".
   /// </summary>
   public CouncilSessionHistory GetSessionHistoryEntry(ECouncilSessionTopic topic_)
   {
      CouncilSessionHistory entry;
      entry = new CouncilSessionHistory();

      if (CouncilTownData.SessionHistory != null)
      {
         for (int i = 0; i < CouncilTownData.SessionHistory.Count; ++i)
         {
            if (CouncilTownData.SessionHistory[i].sessionTopic == topic_)
            {
               entry = CouncilTownData.SessionHistory[i];
            }
         }
      }

      return entry;
   }

   /// <summary>
   /// Fixed thresholds: the first faction takes slots 4, 5 and 6 at standings of 26, 51 and 76 or
   /// more, and the second faction overwrites slots 6, 5 and 4 in that order. Example: standings 60
   /// and 80 leave all three slots to the second faction.
   /// </summary>
   void CalculateLoyalitiesOld(List<KeyValuePair<factions, StandingData>> list, MayorGameData loyalities)
   {
      //First we check for the first candidate, if his ranking leads to influence-factions for both candidates.
      if (list[0].Value.Standing >= 26)
      {
         loyalities.originalLoyalities[4] = list[0].Key;
      }

      if (list[0].Value.Standing >= 51)
      {
         loyalities.originalLoyalities[5] = list[0].Key;
      }

      if (list[0].Value.Standing >= 76)
      {
         loyalities.originalLoyalities[6] = list[0].Key;
      }

      //Then we do the same for the second candidate.
      if (list[1].Value.Standing >= 26)
      {
         loyalities.originalLoyalities[6] = list[1].Key;
      }

      if (list[1].Value.Standing >= 51)
      {
         loyalities.originalLoyalities[5] = list[1].Key;
      }

      if (list[1].Value.Standing >= 76)
      {
         loyalities.originalLoyalities[4] = list[1].Key;
      }
   }

   /// <summary>
   /// Makes three rolls per faction. Random.Range(0, 100) returns 0 to 99, so a standing of 70
   /// succeeds 70% of the time. The first faction's hits fill slots from 4 upward, and the second
   /// faction fills only what remains up to slot 6. Example: two hits for the first faction fill
   /// slots 4 and 5, so the second faction can take slot 6 at most.
   /// </summary>
   void CalculateLoyalities(List<KeyValuePair<factions, StandingData>> list, MayorGameData loyalities)
   {
      //First we check for the first candidate, if his ranking leads to influence-factions for both candidates.
      int idx = 4;
      if (list[0].Value.Standing > UnityEngine.Random.Range(0, 100))
      {
            loyalities.originalLoyalities[idx++] = list[0].Key;
      }

      if (list[0].Value.Standing > UnityEngine.Random.Range(0, 100))
      {
            loyalities.originalLoyalities[idx++] = list[0].Key;
         
      }

      if (list[0].Value.Standing > UnityEngine.Random.Range(0, 100))
      {
            loyalities.originalLoyalities[idx++] = list[0].Key;
      }

        //Then we do the same for the second candidate.
        if (idx <= 6)
        {
            if (list[1].Value.Standing > UnityEngine.Random.Range(0, 100))
            {
                loyalities.originalLoyalities[idx++] = list[1].Key;
            }
        }

        if (idx <= 6)
        {
            if (list[1].Value.Standing > UnityEngine.Random.Range(0, 100))
            {
                loyalities.originalLoyalities[idx++] = list[1].Key;
            }
        }

        if (idx <= 6)
        {
            if (list[1].Value.Standing > UnityEngine.Random.Range(0, 100))
            {
                loyalities.originalLoyalities[idx++] = list[1].Key;
            }
        }
   }

   public void AskForNewMayor(bool forcePlayer = false, Individual newCandidate = null)
   {
        // Only the first two entries of the sorted standings are used: they supply the two
        // candidate factions, and CalculateLoyalities rolls their standings for the influence
        // slots.
        List<KeyValuePair<factions, StandingData>> factionStandings = CouncilTownData.CouncilDiplomacy.GetSortedStandings(false);

        candidate0 = new CandidateElectionData(mayorElection);
        candidate1 = new CandidateElectionData(mayorElection);

        // A fresh MayorGameData for each election, with 7 slots all set to factions.none before
        // any slot is assigned.
        loyalities = new MayorGameData();

        loyalities.originalLoyalities = new factions[7];
        loyalities.votingLoyalities = new factions[7];
        loyalities.influenceCosts = new PossibleInfluence[7];

        for (int i = 0; i < 7; i++)
        {
            loyalities.influenceCosts[i] = new PossibleInfluence();
            loyalities.originalLoyalities[i] = factions.none;
        }

        CalculateLoyalities(factionStandings, loyalities);

        playerID = -1;

        Individual candidate0Ind;
        // A return of 0 means the player's family came first in that faction's order. If both
        // calls return 0, playerID ends as 1.
        if (FindCandidateForFaction(factionStandings[0].Key, false, out candidate0Ind) == 0)
        {
            playerID = 0;
        }

        Individual candidate1Ind;
        if (FindCandidateForFaction(factionStandings[1].Key, false, out candidate1Ind) == 0)
        {
            playerID = 1;
        }

        // Forces the player's paterfamilias to stand. It is placed in candidate0Ind when the first
        // faction is hanse and in candidate1Ind otherwise, and either way the swap below leaves it
        // in candidate1.
        if (forcePlayer)
        {
            town.mayorCandidate = GameController.instance.playerFamily.paterfamilias;
            town.mayor.currentLocation = new Location(town);
            if (factionStandings[0].Key == factions.hanse)
            {
                candidate0Ind = town.mayorCandidate;
                playerID = 0;
            }
            else
            {
                candidate1Ind = town.mayorCandidate;
                playerID = 1;
            }


        }

        // Runs after the forced branch, so an explicit newCandidate replaces a forced
        // paterfamilias, and playerID is set the same way.
        if (newCandidate != null)
        {
            town.mayorCandidate = newCandidate;
            town.mayor.currentLocation = new Location(town);
            if (factionStandings[0].Key == factions.hanse)
            {
                candidate0Ind = town.mayorCandidate;
                playerID = 0;
            }
            else
            {
                candidate1Ind = town.mayorCandidate;
                playerID = 1;
            }
        }

      
        // When playerID is 0, the individuals and the first two loyalty slots are swapped, so the
        // player's side ends in candidate1 and candidate0 is the challenger. If the player's
        // family gave no individual, candidate1 stays empty until PlayerElectionAutomatic or
        // PlayerElectionManual sets it.
        if (playerID == 0)
        {
            candidate0.challenger = true;
            candidate0.SetIndividual(candidate1Ind);

            if (candidate0Ind != null)
            {
               candidate1.SetIndividual(candidate0Ind);
            }

            loyalities.originalLoyalities[0] = factionStandings[1].Key;
            loyalities.originalLoyalities[1] = factionStandings[0].Key;
        }
        else
        {
            // Otherwise the order is kept and candidate1 is the challenger; candidate1 is set only
            // when an individual was found.
            candidate1.challenger = true;
            candidate0.SetIndividual(candidate0Ind);

            if (candidate1Ind != null)
            {
               candidate1.SetIndividual(candidate1Ind);
            }

            loyalities.originalLoyalities[0] = factionStandings[0].Key;
            loyalities.originalLoyalities[1] = factionStandings[1].Key;
        }

        //Automatic election between two indes with no player involved
        if (playerID == -1 && !forcePlayer)
        {
            InitiateCouncilSession(ECouncilSessionTopic.CST_LEADER_ELECTION);
        }
        else
        {
            // Any player involvement, forced or found, starts the countdown that NextMonth runs
            // down.
            waitForPlayerAction = 12; //Wait for 12 months for player or before cancelling!
        }
   }

   /// <summary>
   /// Walks the faction council's family standings in sorted order. It returns 0 on reaching the
   /// player's family (even if no individual was found), 1 for the first other family that gives a
   /// candidate, and 2 after creating a new member. Callers here only test for 0.
   /// </summary>
   int FindCandidateForFaction(factions faction, bool excludePlayer, out Individual toReturn)
   {

      List<KeyValuePair<Family, StandingData>> standings = CouncilManager.instance.FactionCouncils[faction].CouncilFactionData.familyDiplomacy.GetSortedStandings(false);

      for (int i = 0; i < standings.Count; i++)
      {
         if (standings[i].Key == GameController.instance.playerFamily && excludePlayer)
            continue;
         // take first family from that order that has a capable member.
         toReturn = standings[i].Key.FindCandidateForElection(town);
         if (standings[i].Key == GameController.instance.playerFamily)
         {
            return 0;
         }

         if (toReturn != null)
         {
            return 1;
         }
      }

      Family fam; 
      // Fallback when no family gave a candidate: it uses the first family in the order, or the
      // second if the first is the player's.
      if (standings[0].Key == GameController.instance.playerFamily)
      {
         fam = standings[1].Key;
      }
      else
      {
         fam = standings[0].Key;
      }

      //create somebody.
      if (fam.paterfamilias.male)
      {
         toReturn = new Individual(true,new Location(GetTownsWithCouncilMayor()[0]), fam.paterfamilias, fam.paterfamilias.spouse, false);
      } else
      {
         toReturn = new Individual(true, new Location(GetTownsWithCouncilMayor()[0]), fam.paterfamilias.spouse, fam.paterfamilias, false);
      }
      // Integer range of 240 to 399 months, so the new candidate is between 20 and about 33 years
      // old.
      toReturn.age = UnityEngine.Random.Range(20 * 12, 400);
      fam.paterfamilias.family.AddFamilyMember(toReturn);
      toReturn.family = fam.paterfamilias.family;

      return 2;
   }

   public void PlayerElectionAutomatic()
   {
      // Logs and returns without voting, which leaves the NextMonth countdown running.
      if (town.mayorCandidate == null)
      {
         Debug.LogError("Mayor election, no candidate");
         return;
      }

      candidate1.SetIndividual(town.mayorCandidate);

      AutomaticElection();
   }

   public void PlayerElectionManual()
   {
      candidate1.SetIndividual(town.mayorCandidate);

      mayorElection.CalculateInfluencingPossibilitiesAndCosts(candidate0, candidate1, loyalities, town);
      // Only candidate0 gets AI data here; the player controls candidate1 in the council scene.
      mayorElection.GenerateDataForAI(ref candidate0, loyalities, null);

      // The flag stops a second load from starting while one is still in progress;
      // LoadCouncilScene clears it once the scene has loaded.
      if (!isCouncilGameLoading)
      {
         isCouncilGameLoading = true;
         StartCoroutine(LoadCouncilScene());
      }
   }

   IEnumerator LoadCouncilScene()
   {
        ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowIngameLoadingScreen(true);

        // Set before loading, so a save made while the council game runs reopens the scene on
        // load.
        mayorGameRunning = true;

        AsyncOperation aOP = ApplicationManager.instance.LoadScene(Scenes.CouncilScene);

        // A null operation skips the wait, and the code goes straight on to the autosave and the
        // election game setup.
        if (aOP != null)
        {
            yield return null;

            while (!aOP.isDone)
            {
                yield return null;
            }
        }

        //Save mayor game is prevented at this point since the game isn't initilized
        //So the initilization was move to after finished loading. 
        if (IOManager.instance.autosaveMayorGameEnabled)
        {
            IOManager.instance.Autosave(true);
        }

        ((UIPersistentSceneController)ApplicationManager.instance.GetSceneInfo(Scenes.UIPersistent).controller).ShowIngameLoadingScreen(false);

        isCouncilGameLoading = false;

        MayorElectionGame electionGame = FindObjectOfType<MayorElectionGame>();
        // Hands the shared election state and this council to the election game, which needs the
        // scene to have finished loading.
        electionGame.Init(candidate0, candidate1, loyalities, this );
   }

   public override void FinalizeSerializationFromSerializer(Serializer serializer)
   {
      base.FinalizeSerializationFromSerializer(serializer);

      // Runs only when reading a save: mayorElection is looked up again in the scene, and an
      // unfinished council game is reopened.
      if (!serializer.IsWriting())
      {
         mayorElection = FindObjectOfType<MayorElection>();

         if (mayorGameRunning)
         {
            isCouncilGameLoading = true;
            StartCoroutine(LoadCouncilScene());
         }
      }
   }

   /// <summary>
   /// candidate0 wins only with strictly more votes, so a tie goes to candidate1. Example: 3 votes
   /// against 3 makes candidate1 mayor.
   /// </summary>
   void RealElection()
   {
      Individual oldMayor = town.mayor;

      //Votingresult with votes and yes-votes. 
      VotingResult result = mayorElection.Elect(candidate0, candidate1, loyalities, town);

      //0 is the old mayor
      bool candidate1Won;
      if (result.votes0.Count > result.votes1.Count)
      {
         candidate1Won = false;

         town.mayor = candidate0.candidate;
         candidate0.candidate.jobMode = Jobmode.mayor;
         candidate1.candidate.RecallFromJob(false);
      }
      else
      {
         candidate1Won = true;

         town.mayor = candidate1.candidate;
         candidate1.candidate.jobMode = Jobmode.mayor;
         candidate0.candidate.RecallFromJob(false);
      }

      town.mayorCandidate = null;

      // The town council's faction follows the new mayor's faction, which HasTradeBan-style
      // lookups and GetFaction then report.
      town.Council.CouncilTownData.Faction = town.mayor.faction;
      town.townCrest.SetTown(town);
      town.mayor.currentLocation = new Location(town);

      GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.FamilyMembers);
      GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Towns);
      GameController.instance.ui.dropDownList.HardRefresh(DropDownListMode.Hanse);

      // Without player involvement, a message is sent only if the winner or the old mayor belongs
      // to the player's faction. It says "stay" or "change" depending on whether the faction
      // changed.
      if (playerID == -1) //Normal election das fun or bad
      {
         if (town.mayor.faction == GameController.instance.ControlledPlayer.Data.Faction || oldMayor.faction == GameController.instance.ControlledPlayer.Data.Faction) //Our faction. That won against an oponent faction
         {
            if (town.mayor.faction == oldMayor.faction)
            {
               MessageData data = new MessageData();

               data.titleKey = "id_message_town_faction_stay_title";
               data.locationName = LocalizationManager.instance.GetLocalizedValue(town.name); //Careful could temp save the wrong localization from another event!
               data.descriptionKey = "id_message_town_faction_stay_description";

               data.location = new MessageLocation(town);
               data.messageType = MessageDataType.mayorElection;

               LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
               dictionaryHelper.AddKeyForString(data.locationName, 0);
               dictionaryHelper.AddKeyForFaction(oldMayor.faction, 0);
               data.replacedValues = dictionaryHelper.KeyValues;

               MessageSystem.instance.AddMessage(data);
            }
            else
            {
               MessageData data = new MessageData();

               data.titleKey = "id_message_town_faction_change_title";
               data.locationName = LocalizationManager.instance.GetLocalizedValue(town.name); //Careful could temp save the wrong localization from another event!
               data.descriptionKey = "id_message_town_faction_change_description";

               data.location = new MessageLocation(town);
               data.messageType = MessageDataType.mayorElection;

               LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
               dictionaryHelper.AddKeyForString(data.locationName, 0);
               dictionaryHelper.AddKeyForFaction(oldMayor.faction, 0);
               dictionaryHelper.AddKeyForFaction(town.mayor.faction, 1);
               data.replacedValues = dictionaryHelper.KeyValues;

               MessageSystem.instance.AddMessage(data);
            }        
         }
      }
      else //Player did influenced it directly
      {
         // In the player branch the player's candidate is always candidate1, so candidate1Won
         // means the player won. The headline fields are filled for the result window.
         if (candidate1Won == false)
         {
            MissionManager.instance.OnMissionEvent(new MissionEventRunElection(true,false));

            if (town.mayor.faction == oldMayor.faction)
            {
               MessageData data = new MessageData();

               data.titleKey = "id_message_election_player_lost_stay_title";
               data.locationName = LocalizationManager.instance.GetLocalizedValue(town.name); //Careful could temp save the wrong localization from another event!
               data.descriptionKey = "id_message_election_player_lost_stay_description";
               data.location = new MessageLocation(town);
               data.messageType = MessageDataType.mayorElection;
               LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
               dictionaryHelper.AddKeyForString(candidate1.candidate.name, 0);
               dictionaryHelper.AddKeyForString(data.locationName, 1);
               dictionaryHelper.AddKeyForFaction(oldMayor.faction, 0);
               data.replacedValues = dictionaryHelper.KeyValues;
               MessageSystem.instance.AddMessage(data);

               winLooseHeadline = dictionaryHelper.Replace("id_message_election_player_lost_stay_description");
               winLooseHeadlineTitle = dictionaryHelper.Replace("id_message_election_player_lost_stay_title");
            }
            else
            {
               MessageData data = new MessageData();

               data.titleKey = "id_message_election_player_lost_change_title";
               data.locationName = LocalizationManager.instance.GetLocalizedValue(town.name); //Careful could temp save the wrong localization from another event!
               data.descriptionKey = "id_message_election_player_lost_change_description";

               data.location = new MessageLocation(town);
               data.messageType = MessageDataType.mayorElection;

               LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
               dictionaryHelper.AddKeyForString(candidate1.candidate.name, 0);
               dictionaryHelper.AddKeyForString(data.locationName, 1);
               dictionaryHelper.AddKeyForFaction(town.mayor.faction, 0);
               data.replacedValues = dictionaryHelper.KeyValues;

               MessageSystem.instance.AddMessage(data);

               winLooseHeadline = dictionaryHelper.Replace("id_message_election_player_lost_change_description");
               winLooseHeadlineTitle = dictionaryHelper.Replace("id_message_election_player_lost_change_title");
            }
         }
         else
         {
            MissionManager.instance.OnMissionEvent(new MissionEventRunElection(true, true));

            if (town.mayor.faction == oldMayor.faction)
            {
               MessageData data = new MessageData();

               data.titleKey = "id_message_election_player_won_stay_title";
               data.locationName = LocalizationManager.instance.GetLocalizedValue(town.name); //Careful could temp save the wrong localization from another event!
               data.descriptionKey = "id_message_election_player_won_stay_description";
               data.location = new MessageLocation(town);
               data.messageType = MessageDataType.mayorElection;
               LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
               dictionaryHelper.AddKeyForString(data.locationName, 0);
               dictionaryHelper.AddKeyForString(candidate1.candidate.name, 1);
               data.replacedValues = dictionaryHelper.KeyValues;
               MessageSystem.instance.AddMessage(data);

               winLooseHeadline = dictionaryHelper.Replace("id_message_election_player_won_stay_description");
               winLooseHeadlineTitle = dictionaryHelper.Replace("id_message_election_player_won_stay_title");
            }
            else
            {
               MessageData data = new MessageData();

               data.titleKey = "id_message_election_player_won_change_title";
               data.locationName = LocalizationManager.instance.GetLocalizedValue(town.name); //Careful could temp save the wrong localization from another event!
               data.descriptionKey = "id_message_election_player_won_change_description";

               data.location = new MessageLocation(town);
               data.messageType = MessageDataType.mayorElection;

               LocalizationDictionaryHelper dictionaryHelper = new LocalizationDictionaryHelper();
               dictionaryHelper.AddKeyForString(data.locationName, 0);
               dictionaryHelper.AddKeyForString(candidate1.candidate.name, 1);
               data.replacedValues = dictionaryHelper.KeyValues;

               MessageSystem.instance.AddMessage(data);

               winLooseHeadline = dictionaryHelper.Replace("id_message_election_player_won_change_description");
               winLooseHeadlineTitle = dictionaryHelper.Replace("id_message_election_player_won_change_title");

               HintManager.instance.TriggerHint(HintManager.HintTrigger.HintElectedAsMayor, HintWindow.HintWindowPosition.left);
            }

         }
      }

      if (town.mayor.family == GameController.instance.playerFamily)
      {
         Achievements.instance.SetAchievement("ACHIEVEMENT_BECOME_MAYOR");

         int count = 0;
         int sameFamilyCount = 0;

         foreach (Transform item in TownManager.instance.allTowns)
         {
            Town townItem = item.GetComponent<Town>();

            if (townItem.mayor.faction == GameController.instance.ControlledPlayer.Data.Faction)
            {
               ++count;
               if (townItem.mayor.family == GameController.instance.playerFamily)
               {
                  ++sameFamilyCount;
               }
            }
         } 

         // A strict majority of the player-faction mayors must come from the player's family.
         // Example: 3 of 5 gives 6 > 5 and unlocks the achievement; 2 of 4 gives 4, which does
         // not.
         if ((2 * sameFamilyCount) > count)
         {
            Achievements.instance.SetAchievement("ACHIEVEMENT_FAMILY_HAS_MAJORITY_OF_MAYOR_POSTS");
         }


         factions defeatedFaction = factions.none;

         if (candidate1Won)
         {
            defeatedFaction = candidate0.candidate.faction;
         }
         else
         {
            defeatedFaction = candidate1.candidate.faction;
         }

         // Each defeated faction is counted once, and the achievement fires when the list reaches
         // exactly 5 entries.
         if (!GameController.instance.factionsDefeatedInElectionByPlayer.Contains(defeatedFaction))
         {
            GameController.instance.factionsDefeatedInElectionByPlayer.Add(defeatedFaction);

            if (GameController.instance.factionsDefeatedInElectionByPlayer.Count == 5)
            {
               Achievements.instance.SetAchievement("ACHIEVEMENT_WIN_ELECTION_AGAINST_ALL_FACTIONS");
            }
         }

         // Each overseas town is counted once; the achievement fires at the configured number of
         // towns or more.
         if (town.market.aerea == economicAera.oversea && !GameController.instance.townsFromTheNewWorldWithWonElection.Contains(town))
         {
            GameController.instance.townsFromTheNewWorldWithWonElection.Add(town);
            if (GameController.instance.townsFromTheNewWorldWithWonElection.Count >= GameController.instance.generalConfig.numTownsFromNewWorldToWinElectionInForAchievement)
            {
               Achievements.instance.SetAchievement("ACHIEVEMENT_BECOME_MAYOR_OF_5_CITIES_IN_AMERICA");
            }
         }
      }

      town.mayor.diplomaticPoints += 1;
      // Capped at 6, so a mayor at 6 goes to 7 and straight back to 6.
      if (town.mayor.diplomaticPoints > 6)
      {
         town.mayor.diplomaticPoints = 6;
      }

      Individual newMayor = town.mayor;
      // town.mayor briefly points to the old mayor again, so resultWindow.Init sees the previous
      // mayor; it is restored right after.
      town.mayor = oldMayor;

      if (playerID != -1)
      {
         GameController.instance.ui.electionUI.resultWindow.Init(result, candidate0, candidate1, loyalities, this);
      }

      town.mayor = newMayor;


      if (oldMayor.faction != newMayor.faction)
      {
         if (oldMayor.faction == factions.hanse)
         {
            // Set when a hanse mayor is replaced by another faction.
            town.market.wasHanseMember = true;
         }
      }

      oldMayor.RecallFromJob(true);
      // An old mayor flagged waitsForDead dies here, after being recalled from the job.
      if (oldMayor.waitsForDead == true)
      {
         oldMayor.Die();
      }

      // Fully done.
      mayorGameRunning = false;

      // All individuals not from the mayors faction drop their jobs.
      List<Individual> toRemove = new List<Individual>(town.commercialAgents.Values);
      // Loops over a copied list of agents, so changes to the dictionary during recalls do not
      // affect the loop. Null entries are skipped.
      foreach (Individual ind in toRemove)
      {
         if (ind != null)
         {
            if (ind.faction != newMayor.faction)
               ind.RecallFromJob(false);
         }
      }

      // Council seats are refreshed after every election, including members who are now married
      // into a family.
      RemoveAndAgeCouncilMembersInOwnFamilyThroughMarriage();

      GameController.instance.ui.CheckTownMenuForTownDataChange(town);
      GameController.instance.ui.individualView.UpdateWindow();
      GameController.instance.ui.individualView.jobScreen.UpdateWindow();
      if (oldMayor.faction != newMayor.faction)
         GameController.instance.ui.mapFilter.NotifyTownUpdateNeeded();

        // Production buildings are chosen automatically only in towns whose mayor is not from the
        // player's family.
        if (town.mayor.family != GameController.instance.playerFamily)
        {
            foreach (ProductionBuilding b in town.townSimulation.productionBuildings)
            {
                b.AutoSelectProduction();
            }
        }

        GameController.instance.ui.productionBuildingWindowController.UpdateWindow();

   }
}
