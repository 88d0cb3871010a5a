/*
 * Runs a faction-level council. Each month it ages its timers and checks for a new chair family.
 * About once a year it reviews its stance toward every other faction council and, unless the
 * player's family holds the chair, issues at most one trade ban and one customs duty. OnNextMonth
 * drives all of this; it is subscribed in Start or again after a save is read, and each call opens
 * a new bucket in the two rolling observation windows. NotifyShipAttackedBy and
 * NotifyCouncilActionAddedBy write into the newest bucket, and a gathering reads the whole window
 * to score attacks and hostile actions. The trade queries read CouncilFactionData.tradeEvents,
 * which holds at most one action per good.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

/// <summary>
/// A BaseCouncil whose faction, money and last update quarter all come from CouncilFactionData, so
/// the overrides below are thin reads and writes of that object.
/// </summary>
public class FactionCouncil : BaseCouncil {

	/// <summary>
	/// Backing data for the overrides and queries: faction, money, towns with a faction mayor,
	/// family standings, and the tradeEvents map that the ban and customs lookups read.
	/// </summary>
	public FactionCouncilData CouncilFactionData;
	public FactionGoods factionGoods = new FactionGoods ();
	/// <summary>
	/// Family holding the chair. While it equals the player's family, GatherFactionCouncil skips
	/// the relationship, ban and customs decisions and only refreshes the snapshot of other
	/// factions' stances.
	/// </summary>
	public Family chairFamily;
	/// <summary>
	/// Months left before the player may gather the council again. OnCouncilGatheredByPlayer sets
	/// it to 12, MakePlayerFamilyNewChairFamily clears it, and OnNextMonth counts it down to a
	/// floor of 0.
	/// </summary>
	public int numMonthsUntilNextPlayerCouncilPossible = 12;
	/// <summary>
	/// Months the current chair is locked in; while it is above 0, CheckForNewChairFamily does
	/// nothing. It starts at 0, so the first monthly tick already runs a takeover check.
	/// </summary>
	public int numMonthsUntilFamilyIsRevoked;
	/// <summary>
	/// Months until the next GatherFactionCouncil. It is reset to 12 after each gathering, and
	/// SetupFirstRelationshipsAndFirstGatheringTime can replace the first wait with 8 to 15 months.
	/// </summary>
	private int numMonthsUntilFactionGathering = 12;
	//what is the current relationship, gets changed every faction gathering 
	private Dictionary<factions, FactionRelationship> factionRelationships = new Dictionary<factions, FactionRelationship>();
	//what was the relationship towards us last time, used for detecting change -> if relationship was towards us the checks are not done
	private Dictionary<factions, FactionRelationship> factionRelationshipsTowardsUsLastTime = new Dictionary<factions, FactionRelationship>();
	//how many  ships are attacked by us in last month
	private List<Dictionary<factions, int>> numAttackedShipsInObservedTimeFrame = new List<Dictionary<factions, int>>();
	//list of list of actions by faction, elements = num of months behind
	private List<Dictionary<factions, List<CCouncilAction>>> councilActionsInObservedTimeFrame = new List<Dictionary<factions, List<CCouncilAction>>>();

	/// <summary>
	/// Wires up the monthly tick and seeds state. If GameController isn't ready it returns early,
	/// which leaves the observation windows empty and the tick unsubscribed.
	/// </summary>
	void Start () {
		if (GameController.instance == null) {
			Debug.LogError("GameController not yet ready!");
			return;
		}
		GameController.instance.nextMonthHandler += OnNextMonth;
		
		// Seeds Unity's global random generator from elapsed time, which affects every later
		// UnityEngine.Random call, not only this council's.
		UnityEngine.Random.InitState ((int)(Time.time * 100));
		
		CouncilFactionData.AllActions = new List<CCouncilAction>();

		// Opens the current-month bucket in both windows. The Notify methods write to the last
		// element, so each list needs one entry before the first notification arrives.
		councilActionsInObservedTimeFrame.Add(new Dictionary<factions, List<CCouncilAction>>());
		numAttackedShipsInObservedTimeFrame.Add(new Dictionary<factions, int>());

		// Forced pick: the top family in the standings becomes chair even without the
		// half-of-towns share that later takeovers need.
		chairFamily = GetFamilyThatCanTakeOverCouncil (true);
	}

	/// <summary>
	/// Hands the chair to the player's family and locks it for 36 months, so CheckForNewChairFamily
	/// can't replace it sooner. It also lets the player gather the council at once.
	/// </summary>
	public void MakePlayerFamilyNewChairFamily(){
		this.numMonthsUntilFamilyIsRevoked = 3*12;
		this.numMonthsUntilNextPlayerCouncilPossible = 0;
		this.chairFamily = GameController.instance.playerFamily;
		if (!GameController.instance.startCharacter.dead)
			Achievements.instance.SetAchievement ("ACHIEVEMENT_ELDERMAN_WITH_STARTING_CHARACTER");
	}
	
	public void OnCouncilGatheredByPlayer(){
		this.numMonthsUntilNextPlayerCouncilPossible = 12;
	}
	
	/// <summary>
	/// Gives the chair to the top family once the lock has run out and that family holds at least
	/// half the faction-mayor towns. The player's family is never chosen here, and a successful
	/// change restarts the 36-month lock.
	/// </summary>
	public void CheckForNewChairFamily(){
		if(this.numMonthsUntilFamilyIsRevoked > 0){
			return;
		}
		Family newChairFamily = GetFamilyThatCanTakeOverCouncil ();
		if (newChairFamily != null &&
		    newChairFamily != GameController.instance.playerFamily) {
			this.chairFamily = newChairFamily;
			numMonthsUntilFamilyIsRevoked = 3*12;
		}
	}

	/// <summary>
	/// Looks only at the first family in the order returned by GetTownsOfFamilies(false). That
	/// family qualifies when twice its town count reaches the number of towns with a faction mayor.
	/// Example: 3 of 6 towns gives 6 &gt;= 6, so it qualifies; 2 of 6 gives 4 &lt; 6, and null is
	/// returned unless force is set. The standings list must hold at least one family, because
	/// index 0 is read unconditionally.
	/// </summary>
	public Family GetFamilyThatCanTakeOverCouncil(bool force = false){
		// Called first because it rebuilds TownsWithFactionMayor, which GetTownsOfFamilies reads
		// without refreshing.
		List<Town> townsWithCouncilMayor = GetTownsWithCouncilMayor ();
		List<KeyValuePair<Family, List<Town>>> famiiliesWithTowns = GetTownsOfFamilies(false);
		if(((float)famiiliesWithTowns[0].Value.Count*2f) >= (float)townsWithCouncilMayor.Count || force){
			return famiiliesWithTowns[0].Key;
		}
		return null;
	}

	/// <summary>
	/// When the serializer is reading rather than writing, subscribes OnNextMonth again (the same
	/// hook Start adds), so a loaded council keeps receiving monthly ticks.
	/// </summary>
	public override void FinalizeSerializationFromSerializer(Serializer serializer){
		base.FinalizeSerializationFromSerializer (serializer);
		if(!serializer.IsWriting()){
			GameController.instance.nextMonthHandler += OnNextMonth;
		}
	}

	/// <summary>
	/// Random.Range with ints excludes its upper bound, so the first gathering lands 8 to 15 months
	/// away. No relationship is set here.
	/// </summary>
	public void SetupFirstRelationshipsAndFirstGatheringTime(){
		//set counter
		this.numMonthsUntilFactionGathering = 8 + UnityEngine.Random.Range(0,8);
	}

	/// <summary>
	/// Adds one attack to the newest month bucket. OnNextMonth opens a fresh bucket each month and
	/// drops the oldest, so CheckForAttacks only sees attacks inside the observed window.
	/// </summary>
	public void NotifyShipAttackedBy(factions faction){
		Dictionary <factions, int> dic = numAttackedShipsInObservedTimeFrame [numAttackedShipsInObservedTimeFrame.Count-1];//get last entry
		if (!dic.ContainsKey(faction))
			dic [faction] = 1;
		else
			++dic[faction];
	}

	/// <summary>
	/// Records the action under the given faction in the newest month bucket. CheckForActions later
	/// counts, per faction, the months that hold a matching action.
	/// </summary>
	public void NotifyCouncilActionAddedBy(factions faction, CCouncilAction action){
		Dictionary <factions, List<CCouncilAction>> dic = councilActionsInObservedTimeFrame [councilActionsInObservedTimeFrame.Count-1];//get last entry
		if (!dic.ContainsKey (faction)) {
			dic [faction] = new List<CCouncilAction> ();
		}
		dic [faction].Add(action);
	}

	/// <summary>
	/// A faction with no stored entry is treated as Neutral.
	/// </summary>
	public FactionRelationship GetRelationShipTo(factions other){
		if (!this.factionRelationships.ContainsKey(other))
			return FactionRelationship.Neutral;
		return this.factionRelationships [other];
	}

	/// <summary>
	/// tradeEvents holds a single action per good. A buy ban is reported only if that good's action
	/// is a TradeBanBuy aimed at the trader's faction; any other action on the good leaves the
	/// result false.
	/// </summary>
	public bool IsGoodBannedToBuy(goodId good, PlayerTrader trader){
		bool result = false;
		if (this.CouncilFactionData.tradeEvents.ContainsKey (good)) {
			CCouncilAction action = this.CouncilFactionData.tradeEvents [good];
			if(action is TradeBanBuy && action.TargetFaction == trader.Data.Faction){
				result = true;
			}
		}
		return result;
	}


	/// <summary>
	/// Sell-side counterpart: true only when the good's single action is a TradeBanSell targeting
	/// the trader's faction.
	/// </summary>
	public bool IsGoodBannedToSell(goodId good, PlayerTrader trader){
		bool result = false;
		if (this.CouncilFactionData.tradeEvents.ContainsKey (good)) {
			CCouncilAction action = this.CouncilFactionData.tradeEvents [good];
			if(action is TradeBanSell && action.TargetFaction == trader.Data.Faction){
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the CustomBuy value stored for the good when it targets the trader's faction, else
	/// 0. Customs created by this council pass percent/100 to the constructor, so 12 percent is
	/// handed over as 0.12.
	/// </summary>
	public float GetGoodCustomBuy(goodId good, PlayerTrader trader){
		float result = 0f;
		if (this.CouncilFactionData.tradeEvents.ContainsKey (good)) {
			CCouncilAction action = this.CouncilFactionData.tradeEvents [good];
			if(action is CustomBuy && action.TargetFaction == trader.Data.Faction){
				result = ((CustomBuy)action).CustomValue;
			}
		}
		return result;
	}



	/// <summary>
	/// Sell-side counterpart: returns the CustomSell value for the trader's faction on this good.
	/// It returns 0 when the good has no action or holds a different kind.
	/// </summary>
	public float GetGoodCustomSell(goodId good, PlayerTrader trader){
		float result = 0f;
		if (this.CouncilFactionData.tradeEvents.ContainsKey (good)) {
			CCouncilAction action = this.CouncilFactionData.tradeEvents [good];
			if(action is CustomSell && action.TargetFaction == trader.Data.Faction){
				result = ((CustomSell)action).CustomValue;
			}
		}
		return result;
	}


	public override factions GetFaction(){
		return CouncilFactionData.Faction;
	}
	
	public override float GetMoney(){
		return CouncilFactionData.Money;
	}
	
	public override void AddMoney(float amount_){
		CouncilFactionData.Money += amount_;
	}

	public override int GetLastQuarterWithUpdate(){
		return CouncilFactionData.LastQuarterWithUpdate;
	}
	
	/// <summary>
	/// Rebuilds the list from scratch by scanning every town's TownCouncil for a mayor of this
	/// faction.
	/// </summary>
	public override void GatherTownsWithFactionMayor(){
		CouncilFactionData.TownsWithFactionMayor.Clear();
		foreach (Town town in TownManager.instance.townIDs.Values) {
			if(town.GetComponent<TownCouncil>().CouncilTownData.Faction==CouncilFactionData.Faction){
				CouncilFactionData.TownsWithFactionMayor.Add(town);
			}
		}
	}
	
	public override List<Town> GetTownsWithCouncilMayor(){
		GatherTownsWithFactionMayor();
		return CouncilFactionData.TownsWithFactionMayor;
	}
	
	/// <summary>
	/// Pairs each family, in the order given by the standings sort, with the towns in
	/// TownsWithFactionMayor whose mayor belongs to that family. Families with no such town still
	/// appear, with an empty list. It uses the list as last gathered, so callers refresh it first.
	/// </summary>
	public List<KeyValuePair<Family, List<Town>>> GetTownsOfFamilies(bool ascending_ = true){
		List<KeyValuePair<Family, StandingData>> familyStandings = CouncilFactionData.familyDiplomacy.GetSortedStandings(ascending_);
		List<KeyValuePair<Family, List<Town>>> familyTowns = new List<KeyValuePair<Family, List<Town>>>();
		foreach (KeyValuePair<Family, StandingData> familyStanding in familyStandings) {
			KeyValuePair<Family, List<Town>> familyTown = new KeyValuePair<Family, List<Town>>(familyStanding.Key, new List<Town>());
			foreach (Town town in CouncilFactionData.TownsWithFactionMayor) {
				if(town.mayor.family == familyStanding.Key){
					familyTown.Value.Add(town);
				}
			}
			familyTowns.Add(familyTown);
		}
		return familyTowns;
	}


	/// <summary>
	/// Monthly tick, in this order: chair lock, player cooldown, faction gathering, then a new
	/// month bucket, trimming and a UI refresh. Because of that order, a gathering reads a window
	/// whose newest bucket is the month just ending.
	/// </summary>
	void OnNextMonth(){
		if (numMonthsUntilFamilyIsRevoked > 0)
			numMonthsUntilFamilyIsRevoked--;
		// Runs every month once the lock is at 0, not only in the month it expires. A takeover is
		// therefore retried until one happens and restarts the lock.
		if (numMonthsUntilFamilyIsRevoked == 0) { 
			CheckForNewChairFamily();
		}


		if (numMonthsUntilNextPlayerCouncilPossible > 0)
			numMonthsUntilNextPlayerCouncilPossible--;


		// A gathering happens on the tick that takes the counter from 1 to 0, after which the
		// counter goes back to 12.
		if (numMonthsUntilFactionGathering > 0) {
			--numMonthsUntilFactionGathering;
			if(numMonthsUntilFactionGathering == 0){
				//update relationships
				GatherFactionCouncil ();
				numMonthsUntilFactionGathering = 12;
			}
		}

		// Opens the bucket for the coming month, then drops the oldest buckets. Example: with
		// numMonthsToObserve at 6, the lists keep the new bucket and the five before it.
		councilActionsInObservedTimeFrame.Add(new Dictionary<factions, List<CCouncilAction>>());
		numAttackedShipsInObservedTimeFrame.Add(new Dictionary<factions, int>());
		while (councilActionsInObservedTimeFrame.Count > GameController.instance.generalConfig.numMonthsToObserve) {
			councilActionsInObservedTimeFrame.RemoveAt (0);
		}
		while (numAttackedShipsInObservedTimeFrame.Count > GameController.instance.generalConfig.numMonthsToObserve) {
			numAttackedShipsInObservedTimeFrame.RemoveAt (0);
		}
		
		GameController.instance.ui.hanseCouncilController.UpdateWindow ();
	}
	
	/// <summary>
	/// Yearly decision pass. Existing trade actions are removed first; then the relationship
	/// change, the ban and the customs duty are chosen in that order. Each recipient joins
	/// factionsToIgnore, so no faction gets more than one of the three in a gathering, and the
	/// council never targets its own faction.
	/// </summary>
	void GatherFactionCouncil() {

		if (chairFamily != GameController.instance.playerFamily) {

			//remove all actions, since we might add some!
			RemoveAllActions();

			//stores already handled factions, so that no faction is doubly addressed. it contains at least the faction of this council
			HashSet< factions > factionsToIgnore = new HashSet< factions >();
			factionsToIgnore.Add(GetFaction());

			factions changedRelationshipTowards = CalculateNewRelationShipToFaction(factionsToIgnore);
			factionsToIgnore.Add(changedRelationshipTowards);

			Dictionary<factions, FactionConsumption> consumption = CalculateConsumptionStats();
			List< FactionConsumption > consumptionAsList = new List< FactionConsumption >( consumption.Values);
			// With no trade recorded in the faction's towns there is nothing to rank, so the ban
			// and customs steps are skipped.
			if (consumptionAsList.Count > 0) {
				factions banIssuedTo = CalculateBanForFaction (factionsToIgnore, consumptionAsList);
				factionsToIgnore.Add(banIssuedTo);
				
				factions customsIssuedTo = CalculateCustomsForFaction (factionsToIgnore, consumptionAsList);
				factionsToIgnore.Add(customsIssuedTo);
			}
		}
		// Runs even when the player's family chairs, so the next gathering compares against
		// current stances.
		UpdateFactionRelationshipTowardsUs ();
	}

	//returns the faction that gets a ban
	private factions CalculateBanForFaction(HashSet<factions> factionsToIgnore, List< FactionConsumption > consumption){
		//sort -> consumerism is the most important thing here:
		consumption.Sort( (FactionConsumption x, FactionConsumption y) => y.numTotalGoodsBoughtFromTownsRelevantForBan.CompareTo(x.numTotalGoodsBoughtFromTownsRelevantForBan) );
		// Sorts descending by goods bought in ban-relevant towns and takes the top buyer; the
		// second sort, by goods sold, picks the top seller. Both sorts reorder the caller's list
		// in place.
		FactionConsumption consumeristicFactionConsumption = consumption [0];
		
		consumption.Sort( (FactionConsumption x, FactionConsumption y) => y.numTotalGoodsSoldToTownsRelevantForBan.CompareTo(x.numTotalGoodsSoldToTownsRelevantForBan) );
		FactionConsumption productionFactionConsumption = consumption [0];
		
		bool buyBan = false;
		bool sellBan = false;
		
		// Decision table. If the top buyer is ignored, the seller is banned unless it is ignored
		// too. If only the seller is ignored, the buyer is banned. Otherwise the larger volume
		// wins, and a tie goes to a sell ban. Example: buyer at 120 bought, seller at 80 sold,
		// neither ignored, gives a buy ban.
		if(factionsToIgnore.Contains(consumeristicFactionConsumption.faction)){//faction with most buys is ignored
			if(!factionsToIgnore.Contains(productionFactionConsumption.faction)){
				sellBan = true;
			}
		}else
		if(factionsToIgnore.Contains(productionFactionConsumption.faction)){
			buyBan = true;
		}else
		if(consumeristicFactionConsumption.numTotalGoodsBoughtFromTownsRelevantForBan > productionFactionConsumption.numTotalGoodsSoldToTownsRelevantForBan){
			buyBan = true;
		}else{
			sellBan = true;
		}

		// A ban needs a positive volume and applies to that faction's single most bought or most
		// sold good. When both top factions are ignored, neither flag is set and factions.none
		// comes back.
		if (buyBan) { 
			if(consumeristicFactionConsumption.numTotalGoodsBoughtFromTownsRelevantForBan > 0){
				goodId good = consumeristicFactionConsumption.mostBoughtGoodFromTownsRelevantForBan;
				factions faction = consumeristicFactionConsumption.faction;
				AddCouncilAction(new TradeBanBuy(good, faction, this.GetFaction()));
				return consumeristicFactionConsumption.faction;
			}
		} else {
			if(sellBan && productionFactionConsumption.numTotalGoodsSoldToTownsRelevantForBan > 0){
				goodId good = productionFactionConsumption.mostSoldGoodToTownsRelevantForBan;
				factions faction = productionFactionConsumption.faction;
				AddCouncilAction(new TradeBanSell(good, faction, this.GetFaction()));
				return productionFactionConsumption.faction;
			}
		}
		return factions.none;
	}

	/// <summary>
	/// Totals trade per trading faction across towns whose mayor belongs to this faction, using
	/// each good's data from GetCumulatedDataForLastTimePeriod(12, false). Each town sorts the
	/// trading faction into one of three buckets by its place in that town's diplomacy standings:
	/// first place feeds the ban totals, second the high-customs totals, and any other place the
	/// low-customs totals. Besides per-good counts, each bucket tracks the good with the highest
	/// count so far.
	/// </summary>
	private Dictionary<factions, FactionConsumption> CalculateConsumptionStats(){
		//sum up the consumption of all towns to faction:
		
		//first, gather towns
		List< Town > relevantTowns = new List<Town>();
		foreach (Transform t in TownManager.instance.allTowns) {
			Town town = t.GetComponent<Town>();
			if(town.mayor.faction == this.GetFaction()){
				relevantTowns.Add(town);
			}
		}
		Dictionary<factions, FactionConsumption> result = new Dictionary<factions, FactionConsumption>();


		//Statistics
		foreach (Town town in relevantTowns) {
			//all towns, all goods, all factions it traded with
			foreach (KeyValuePair<goodId, GoodStatistics> statistics in town.townSimulation.statistics) {
				//get overall bought/sold data for last observed frame
				GoodStatisticData goodData = statistics.Value.GetCumulatedDataForLastTimePeriod(12, false);
				
				// Each entry's array holds goods bought at index 0 and sold at index 1, for this
				// good and this faction.
				foreach (KeyValuePair<factions, int[]> fStats in goodData.boughtAndSoldByFaction) {



					// Recomputed for each faction entry, though it depends only on the town.
					// Reading index 1 needs at least two standings whenever the faction is not
					// first.
					List<KeyValuePair<factions, StandingData>> prios = town.Council.CouncilTownData.CouncilDiplomacy.GetSortedStandings(false);

					FactionConsumption fConsumption = null;
					if (result.ContainsKey(fStats.Key)) {
						fConsumption = result[fStats.Key];
					}
					else
					{
						fConsumption = new FactionConsumption();
						fConsumption.faction = fStats.Key;
						result[fStats.Key] = fConsumption;
					}



					Dictionary<uint, int> numberOfGoodsBoughtToCheck = null;
					Dictionary<uint, int> numberOfGoodsSoldToCheck = null;
					goodId mostBoughtGood = (goodId)(-1);
					goodId mostSoldGood = (goodId)(-1); ;
					// The bucket dictionaries are references, so the additions below land directly
					// in fConsumption. The current most-traded goods are copied as values and
					// written back at the end.
					if (prios[0].Key == fStats.Key) 
					{
						fConsumption.numTotalGoodsBoughtFromTownsRelevantForBan += fStats.Value[0];
						fConsumption.numTotalGoodsSoldToTownsRelevantForBan += fStats.Value[1];

						numberOfGoodsBoughtToCheck = fConsumption.numberOfGoodsBoughtFromTownsRelevantForBan;
						numberOfGoodsSoldToCheck = fConsumption.numberOfGoodsSoldToTownsRelevantForBan;
						mostBoughtGood = fConsumption.mostBoughtGoodFromTownsRelevantForBan;
						mostSoldGood = fConsumption.mostSoldGoodToTownsRelevantForBan;
					}
					else
					if(prios[1].Key == fStats.Key)
					{
						fConsumption.numTotalGoodsBoughtFromTownsRelevantForHighCustom += fStats.Value[0];
						fConsumption.numTotalGoodsSoldToTownsRelevantForHighCustom += fStats.Value[1];
						numberOfGoodsBoughtToCheck = fConsumption.numberOfGoodsBoughtFromTownsRelevantForHighCustom;
						numberOfGoodsSoldToCheck = fConsumption.numberOfGoodsSoldToTownsRelevantForHighCustom;
						mostBoughtGood = fConsumption.mostBoughtGoodFromTownsRelevantForHighCustom;
						mostSoldGood = fConsumption.mostSoldGoodToTownsRelevantForHighCustom;
					}else
					{
						fConsumption.numTotalGoodsBoughtFromTownsRelevantForLowCustom += fStats.Value[0];
						fConsumption.numTotalGoodsSoldToTownsRelevantForLowCustom += fStats.Value[1];
						numberOfGoodsBoughtToCheck = fConsumption.numberOfGoodsBoughtFromTownsRelevantForLowCustom;
						numberOfGoodsSoldToCheck = fConsumption.numberOfGoodsSoldToTownsRelevantForLowCustom;
						mostBoughtGood = fConsumption.mostBoughtGoodFromTownsRelevantForLowCustom;
						mostSoldGood = fConsumption.mostSoldGoodToTownsRelevantForLowCustom;
					}

					//insert good buy data
					if(numberOfGoodsBoughtToCheck.ContainsKey((uint)statistics.Key)){
						numberOfGoodsBoughtToCheck[(uint)statistics.Key] += fStats.Value[0];
					}
					else{
						numberOfGoodsBoughtToCheck[(uint)statistics.Key] = fStats.Value[0];
					}
					
					//insert good sell data
					if(numberOfGoodsSoldToCheck.ContainsKey((uint)statistics.Key)){
						numberOfGoodsSoldToCheck[(uint)statistics.Key] += fStats.Value[1];
					}
					else{
						numberOfGoodsSoldToCheck[(uint)statistics.Key] = fStats.Value[1];
					}
					
					//insert, if non existend, or if existent, only if it was bought more then the current most bought good good
					bool mostBoughtReplacementRequired = false;
					bool mostSoldReplacementRequired = false;
					
					// The current leader is replaced when it has no entry in the bucket yet, or
					// when its running count is now below this good's. Ties keep the earlier good.
					// Example: with the leader at 40, a good reaching 55 takes over; one reaching
					// exactly 40 does not.
					if(!numberOfGoodsBoughtToCheck.ContainsKey((uint)mostBoughtGood)){
						mostBoughtReplacementRequired = true;
					}
					else
					if(numberOfGoodsBoughtToCheck[(uint)mostBoughtGood] < numberOfGoodsBoughtToCheck[(uint)statistics.Key]){
						mostBoughtReplacementRequired = true;
					}
					
					
					if(!numberOfGoodsSoldToCheck.ContainsKey((uint)mostSoldGood)){
						mostSoldReplacementRequired = true;
					}
					else
					if(numberOfGoodsSoldToCheck[(uint)mostSoldGood] < numberOfGoodsSoldToCheck[(uint)statistics.Key]){
						mostSoldReplacementRequired = true;
					}
					
					// Writes the new leader back into the same bucket chosen above, using the same
					// standings test.
					if(mostBoughtReplacementRequired){
						if(prios[0].Key == fStats.Key){
							fConsumption.mostBoughtGoodFromTownsRelevantForBan = statistics.Key;
						}else
						if(prios[1].Key == fStats.Key){
							fConsumption.mostBoughtGoodFromTownsRelevantForHighCustom = statistics.Key;
						}else{
							fConsumption.mostBoughtGoodFromTownsRelevantForLowCustom = statistics.Key;
						}
					}
					if(mostSoldReplacementRequired){
						if(prios[0].Key == fStats.Key){
							fConsumption.mostSoldGoodToTownsRelevantForBan = statistics.Key;
						}else
						if(prios[1].Key == fStats.Key){
							fConsumption.mostSoldGoodToTownsRelevantForHighCustom = statistics.Key;
						}else{
							fConsumption.mostSoldGoodToTownsRelevantForLowCustom = statistics.Key;
						}
					}
					
				}
				
			}		
		}
		return result;
	}

	/// <summary>
	/// The customs pick works like the ban pick, but ranks by high plus low customs volume. The
	/// choice between buy and sell customs also compares the high plus low customs totals.
	/// </summary>
	private factions CalculateCustomsForFaction(HashSet<factions> factionsToIgnore, List< FactionConsumption > consumption){
		//sort -> consumerism is the most important thing here:
		consumption.Sort( (FactionConsumption x, FactionConsumption y) => (y.numTotalGoodsBoughtFromTownsRelevantForHighCustom + y.numTotalGoodsBoughtFromTownsRelevantForLowCustom).CompareTo(x.numTotalGoodsBoughtFromTownsRelevantForHighCustom + x.numTotalGoodsBoughtFromTownsRelevantForLowCustom) );
		// Same in-place sorts as the ban pick, keyed on high plus low customs totals, so the order
		// left by CalculateBanForFaction doesn't matter.
		FactionConsumption consumeristicFactionConsumption = consumption [0];
		
		consumption.Sort( (FactionConsumption x, FactionConsumption y) => (y.numTotalGoodsSoldToTownsRelevantForHighCustom + y.numTotalGoodsSoldToTownsRelevantForLowCustom).CompareTo(x.numTotalGoodsSoldToTownsRelevantForHighCustom + x.numTotalGoodsSoldToTownsRelevantForLowCustom) );
		FactionConsumption productionFactionConsumption = consumption [0];
		
		bool buyCustoms = false;
		bool sellCustoms = false;

		if(factionsToIgnore.Contains(consumeristicFactionConsumption.faction)){//faction with most buys is ignored
			if(!factionsToIgnore.Contains(productionFactionConsumption.faction)){
				sellCustoms = true;
			}
		}else
		if(factionsToIgnore.Contains(productionFactionConsumption.faction)){
			buyCustoms = true;
		}else
		if(consumeristicFactionConsumption.numTotalGoodsBoughtFromTownsRelevantForHighCustom + consumeristicFactionConsumption.numTotalGoodsBoughtFromTownsRelevantForLowCustom > productionFactionConsumption.numTotalGoodsSoldToTownsRelevantForHighCustom + productionFactionConsumption.numTotalGoodsSoldToTownsRelevantForLowCustom){
			buyCustoms = true;
		}else{
			sellCustoms = true;
		}
		
		if (buyCustoms) { 
			if(consumeristicFactionConsumption.numTotalGoodsBoughtFromTownsRelevantForHighCustom + consumeristicFactionConsumption.numTotalGoodsBoughtFromTownsRelevantForLowCustom > 0){
				factions faction = consumeristicFactionConsumption.faction;
				goodId good = (goodId)(-1);
				int minCustomPercent = 0;
				int maxCustomPercent = 0;
				// The bucket with more volume sets both the good and the config range, and a tie
				// picks the high-customs bucket. Example: 30 high and 50 low uses the most bought
				// low-customs good and the low-customs range.
				if(consumeristicFactionConsumption.numTotalGoodsBoughtFromTownsRelevantForHighCustom >= consumeristicFactionConsumption.numTotalGoodsBoughtFromTownsRelevantForLowCustom){
					good = consumeristicFactionConsumption.mostBoughtGoodFromTownsRelevantForHighCustom;
					minCustomPercent = GameController.instance.generalConfig.minHighCustomsPercent;
					maxCustomPercent = GameController.instance.generalConfig.maxHighCustomsPercent;
				}else{
					good = consumeristicFactionConsumption.mostBoughtGoodFromTownsRelevantForLowCustom;
					minCustomPercent = GameController.instance.generalConfig.minLowCustomsPercent;
					maxCustomPercent = GameController.instance.generalConfig.maxLowCustomsPercent;
				}
				// Int Range excludes its upper bound, hence the +1 to make the maximum reachable.
				// A draw of 0, possible when the configured minimum is 0, issues nothing and
				// returns factions.none. Example: a range of 5 to 15 drawing 12 yields a rate of
				// 0.12.
				int customPercent = UnityEngine.Random.Range(minCustomPercent, maxCustomPercent+1);
				if(customPercent > 0){
					AddCouncilAction(new CustomBuy(good, faction, this.GetFaction(), ((float)customPercent)/100f));
					return consumeristicFactionConsumption.faction;
				}
			}
		} else {
			if(sellCustoms && productionFactionConsumption.numTotalGoodsSoldToTownsRelevantForHighCustom + productionFactionConsumption.numTotalGoodsSoldToTownsRelevantForLowCustom > 0){
				factions faction = productionFactionConsumption.faction;
				goodId good = (goodId)(-1);
				int minCustomPercent = 0;
				int maxCustomPercent = 0;
				if(productionFactionConsumption.numTotalGoodsSoldToTownsRelevantForHighCustom >= productionFactionConsumption.numTotalGoodsSoldToTownsRelevantForLowCustom){
					good = productionFactionConsumption.mostSoldGoodToTownsRelevantForHighCustom;
					minCustomPercent = GameController.instance.generalConfig.minHighCustomsPercent;
					maxCustomPercent = GameController.instance.generalConfig.maxHighCustomsPercent;
				}else{
					good = productionFactionConsumption.mostSoldGoodToTownsRelevantForLowCustom;
					minCustomPercent = GameController.instance.generalConfig.minLowCustomsPercent;
					maxCustomPercent = GameController.instance.generalConfig.maxLowCustomsPercent;
				}
				// Same inclusive draw as on the buy side.
				int customPercent = UnityEngine.Random.Range(minCustomPercent, maxCustomPercent+1);
				if(customPercent > 0){
					AddCouncilAction(new CustomSell(good, faction, this.GetFaction(), ((float)customPercent)/100f));
					return productionFactionConsumption.faction;
				}
			}
		}
		return factions.none;
	}

	//smaller number == higher priority
	int GetRelationshipChangePriority(FactionRelationship oldRelationship, FactionRelationship newRelationship){
		if(oldRelationship == newRelationship){
			return 0;
		}
		if(oldRelationship == FactionRelationship.Diplomatic && newRelationship == FactionRelationship.Neutral){
			return 1;
		}
		if(oldRelationship == FactionRelationship.Neutral && newRelationship == FactionRelationship.Diplomatic){
			return 2;
		}
		if(oldRelationship == FactionRelationship.War && newRelationship == FactionRelationship.Neutral){
			return 3;
		}
		if(oldRelationship == FactionRelationship.War && newRelationship == FactionRelationship.Diplomatic){
			return 4;
		}
		if(oldRelationship == FactionRelationship.Neutral && newRelationship == FactionRelationship.War){
			return 5;
		}
		if(oldRelationship == FactionRelationship.Diplomatic && newRelationship == FactionRelationship.War){
			return 6;
		}
		Debug.LogError("unhandled relationship change");
		return 6;
	}

	/// <summary>
	/// Snapshots how every other faction council currently sees this one;
	/// CheckForRelationshipTowardsUs compares against this snapshot at the next gathering.
	/// </summary>
	public void UpdateFactionRelationshipTowardsUs(){
		foreach (KeyValuePair<factions, FactionCouncil> otherFaction in CouncilManager.instance.FactionCouncils) {
			if(otherFaction.Key == GetFaction()){
				continue;//skip yourself
			}
			factionRelationshipsTowardsUsLastTime[otherFaction.Key] = otherFaction.Value.GetRelationShipTo(this.GetFaction());
		}
	}

	//returns issuer
	private factions CalculateNewRelationShipToFaction(HashSet<factions> factionsToIgnore){
		// Works on a copy so that only the chosen change is applied. The towards-us check runs
		// first and sets a base stance for each other council; the attack, customs and ban checks
		// can then only make an entry worse.
		Dictionary <factions, FactionRelationship> possibleRelationships = new Dictionary<factions, FactionRelationship>(factionRelationships);
		CheckForRelationshipTowardsUs (ref possibleRelationships);
		CheckForAttacks (ref possibleRelationships);
		CheckForActions (ref possibleRelationships, ActionTypeToCheckFor.Customs);
		CheckForActions (ref possibleRelationships, ActionTypeToCheckFor.Bans);

		//set relationships
		List < factions > factionsToChange = new List<factions>();
		// Starting below 0 lets the first faction set the bar. The loop keeps every non-ignored
		// faction that shares the highest priority, and one of them is drawn at random. Example: A
		// at 5 and B at 5 beat C at 2, and A or B is drawn with equal odds.
		int maxPriority = -1;
		foreach(KeyValuePair < factions, FactionRelationship > posRel in possibleRelationships){
			if(factionsToIgnore.Contains(posRel.Key)){
				continue;
			}
			int priority = GetRelationshipChangePriority (GetRelationShipTo (posRel.Key), posRel.Value);
			if(priority >= maxPriority){
				if(priority > maxPriority){
					maxPriority = priority;
					factionsToChange.Clear();
				}
				factionsToChange.Add(posRel.Key);
			}
		}
		if(factionsToChange.Count == 0){
			return factions.none;
		}
		factions randomChange = factionsToChange [UnityEngine.Random.Range (0, factionsToChange.Count)];
		// A winner at priority 0 means no change, so nothing is applied and factions.none is
		// returned.
		if (GetRelationShipTo (randomChange) != possibleRelationships [randomChange]) {
			ChangeRelationshipToFaction (randomChange, possibleRelationships [randomChange]);
			return randomChange;
		} else {
			return factions.none;
		}
	}

	/// <summary>
	/// Writes the new stance and queues a political-change message only when the controlled
	/// player's faction is one of the two sides. For any other pair the call leaves
	/// factionRelationships as it was, so GetRelationShipTo keeps reporting the old value.
	/// </summary>
	public void ChangeRelationshipToFaction(factions faction, FactionRelationship newRelationship){
		if (GetRelationShipTo (faction) != newRelationship) {
			if(faction == GameController.instance.ControlledPlayer.Data.Faction || GetFaction() == GameController.instance.ControlledPlayer.Data.Faction){
				factionRelationships [faction] = newRelationship;
				LocalizationDictionaryHelper localizationDic = new LocalizationDictionaryHelper ();
				// Placeholder 0 is this council's faction and placeholder 1 the other faction. The
				// description key follows the new stance, and anything other than Diplomatic or
				// Neutral uses the martial key.
				localizationDic.AddKeyForFaction (GetFaction(), 0);
				localizationDic.AddKeyForFaction (faction, 1);
				MessageData messageData = new MessageData ();
				messageData.replacedValues = localizationDic.KeyValues;
				messageData.titleKey = "id_message_political_change_title";
				if (newRelationship == FactionRelationship.Diplomatic) {
					messageData.descriptionKey = "id_message_political_change_diplomatic";
				} else if (newRelationship == FactionRelationship.Neutral) {
					messageData.descriptionKey = "id_message_political_change_neutral";
				} else {
					messageData.descriptionKey = "id_message_political_change_martial";
				}
				messageData.messageType = MessageDataType.factionCouncil;
				MessageSystem.instance.AddMessage (messageData);
			}
		}
	}

	/// <summary>
	/// Selects whether CheckForActions counts bans or customs.
	/// </summary>
	enum ActionTypeToCheckFor{
		Customs,
		Bans
	}

	/// <summary>
	/// For each month in the window and each faction, the month counts once if any of that
	/// faction's recorded actions matches the kind: any ban for Bans, or a CustomBuy or CustomSell
	/// at or above minCustomValueConsideredBad for Customs. Three bans in one month therefore add
	/// 1, while one ban in each of three months adds 3.
	/// </summary>
	private void CheckForActions(ref Dictionary< factions, FactionRelationship> relationships, ActionTypeToCheckFor actionType){
		//count actions (bans) by actionFaction
		Dictionary <factions, int> actionsCounter = new Dictionary<factions, int>();
		foreach (Dictionary <factions, List<CCouncilAction>> factionAction in this.councilActionsInObservedTimeFrame ) {
			foreach (KeyValuePair<factions, List<CCouncilAction>> factionAction2 in factionAction ) {
				bool actionAgainstUs = false;
				foreach (CCouncilAction action in factionAction2.Value) {
					if (action is TradeBanBuy || action is TradeBanSell) {
						if(actionType == ActionTypeToCheckFor.Bans){
							actionAgainstUs = true;
						}
					}
					else if (action is CustomBuy) {
						CustomBuy customBuy = (action as CustomBuy);
						if(actionType == ActionTypeToCheckFor.Customs && customBuy.CustomValue >= GameController.instance.generalConfig.minCustomValueConsideredBad){
							actionAgainstUs = true;
						}
					}
					else if (action is CustomSell) {
						CustomSell customSell = (action as CustomSell);
						if(actionType == ActionTypeToCheckFor.Customs && customSell.CustomValue >= GameController.instance.generalConfig.minCustomValueConsideredBad){
							actionAgainstUs = true;
						}
					}
				}
				if(actionAgainstUs){
					if(!actionsCounter.ContainsKey(factionAction2.Key)){
						actionsCounter[factionAction2.Key] = 1;
					}else{
						++actionsCounter[factionAction2.Key];
					}
				}
			}
		}
		//update relationships
		int numBan = actionType == ActionTypeToCheckFor.Bans ? GameController.instance.generalConfig.numBansForWar : GameController.instance.generalConfig.numBadCustomsForWar;
		foreach (var action in actionsCounter) {
			if(action.Value > 0){
				if(action.Value < numBan){
					relationships[action.Key] = GetWorseRelationShip (relationships[action.Key], FactionRelationship.Neutral);
				}else{
					relationships[action.Key] = GetWorseRelationShip (relationships[action.Key], FactionRelationship.War);
				}
			}
		}
	}


	/// <summary>
	/// Sums attacks per faction over every month in the window, then applies the same rule: below
	/// numAttacksForWar the stance becomes no better than Neutral, and at or above it the stance
	/// becomes War. Example: 2 attacks last month and 1 this month, with a threshold of 3, yields
	/// War.
	/// </summary>
	private void CheckForAttacks(ref Dictionary< factions, FactionRelationship> relationships){
		//gather attacks by faction
		Dictionary <factions, int> attacksCounter = new Dictionary<factions, int>();//attacked and attackNum by other faction
		foreach (Dictionary <factions, int> attacksInFrame in this.numAttackedShipsInObservedTimeFrame ) {
			foreach (KeyValuePair<factions, int> attacksInFrame2 in attacksInFrame ) {
				if(!attacksCounter.ContainsKey(attacksInFrame2.Key)){//just insert
					attacksCounter[attacksInFrame2.Key] = attacksInFrame2.Value;
				}else{
					attacksCounter[attacksInFrame2.Key] += attacksInFrame2.Value;
				}
			}
		}
		//update relationships
		foreach (var attacked in attacksCounter) {
			if(attacked.Value > 0){
				if(attacked.Value < GameController.instance.generalConfig.numAttacksForWar){
					relationships[attacked.Key] = GetWorseRelationShip (relationships[attacked.Key], FactionRelationship.Neutral);
				}else{
					relationships[attacked.Key] = GetWorseRelationShip (relationships[attacked.Key], FactionRelationship.War);
				}
			}
		}
	}

	/// <summary>
	/// /Watch yourself, relations are initally only towards the member of factions, but not towards the factions as wholes
	/// </summary>
	/// <param name="relationships">Relationships.</param>
	private void CheckForRelationshipTowardsUs(ref Dictionary< factions, FactionRelationship> relationships){
		// Sets a base stance for each other council. If its stance toward us changed since the
		// last snapshot, we mirror it. If it stayed the same, War softens to Neutral and anything
		// else becomes Diplomatic. With no snapshot yet, the stance counts as unchanged. Example:
		// a council that was Neutral to us and is now War makes our entry War.
		foreach (KeyValuePair<factions, FactionCouncil> otherFaction in CouncilManager.instance.FactionCouncils) {
			if(otherFaction.Key == GetFaction()){
				continue;//skip yourself
			}
			FactionRelationship toUsRelationship = otherFaction.Value.GetRelationShipTo(this.GetFaction());
			FactionRelationship previousToUsRelationship;
			if(factionRelationshipsTowardsUsLastTime.ContainsKey(otherFaction.Key)){
				previousToUsRelationship = factionRelationshipsTowardsUsLastTime[otherFaction.Key];
			}else{
				previousToUsRelationship = toUsRelationship;
			}
			if(previousToUsRelationship != toUsRelationship){
				relationships[otherFaction.Key] = toUsRelationship;
			}else{
				if(toUsRelationship == FactionRelationship.War){
					relationships[otherFaction.Key] = FactionRelationship.Neutral;//maybe this one is redundant
				}else{
					relationships[otherFaction.Key] = FactionRelationship.Diplomatic;
				}
				//war will not be set by watching their state to us, war needs to be uniterated by us
			}
		}
	}

	/// <summary>
	/// Picks the smaller enum value as the better stance.
	/// </summary>
	FactionRelationship GetBetterRelationShip(FactionRelationship relationship1, FactionRelationship relationship2){
		return relationship1 < relationship2 ? relationship1 : relationship2;
	}

	/// <summary>
	/// Picks the larger enum value as the worse stance; the checks above pass Neutral or War as the
	/// bound.
	/// </summary>
	FactionRelationship GetWorseRelationShip(FactionRelationship relationship1, FactionRelationship relationship2){
		return relationship1 > relationship2 ? relationship1 : relationship2;
	}

	//hack
	public void RemoveAllActions(){
		if (CouncilFactionData.tradeEvents.Count > 0) {
			List<CCouncilAction> backup = new List<CCouncilAction> ();
			foreach(KeyValuePair<goodId, CCouncilAction> a in this.CouncilFactionData.tradeEvents){
				backup.Add(a.Value);
			}
			foreach(var action in backup){
				RemoveCouncilAction(action);
			}
		}
	}

	/// <summary>
	/// With trade actions present, a draw of 0.4 or less clears them all. With none present, one
	/// random action of four kinds is created and added. A council whose faction is none does
	/// nothing.
	/// </summary>
	void DoRandomAction(){
		if(GetFaction() == factions.none){
			return;
		}
		if (CouncilFactionData.tradeEvents.Count > 0) {

			float rand = UnityEngine.Random.Range(0f,1f);
			if(rand <= 0.4f){
				List<CCouncilAction> backup = new List<CCouncilAction> ();
				foreach(KeyValuePair<goodId, CCouncilAction> a in this.CouncilFactionData.tradeEvents){
					backup.Add(a.Value);
				}
				foreach(var action in backup){
					RemoveCouncilAction(action);
				}
			}
		} else {
			CCouncilAction newAction = null;
			// The int range yields 0 to 3, one value per case.
			int rand = UnityEngine.Random.Range(0, 4);
			switch(rand){
			case 0:
				newAction = CreateRandomBuyBan();break;
			case 1:
				newAction = CreateRandomSellBan();break;
			case 2:
				newAction = CreateRandomBuyCustom();break;
			case 3:
				newAction = CreateRandomSellCustom();break;
			}
			AddCouncilAction(newAction);
		}
	}
}
