/*
 * Holds work items for AI-controlled units. AITask keeps cycle counters, processing and finished
 * flags, and neutral defaults for every query. AITaskTrading stores goods and towns in paired
 * lists, split by whether the good is being bought or sold. Its NextTown and NextGood answer from
 * the buying side first and fall back to the selling side. AITaskMilitary adds only a tracking
 * flag and a battle target that defaults to null.
 */
using System.Collections.Generic;

public abstract class AITask : SerializableNoMonoBehaviour {

	protected AITask() {
	}
	
	public int CyclesToWait { get; set; }
	public int CyclesPassed { get; set; }

	/// <summary>
	/// True once CyclesPassed has reached CyclesToWait; with the CyclesToWait of 1 that
	/// AITaskTrading sets, it turns true after one passed cycle.
	/// </summary>
	public bool IsWaiting {
		get {
			return CyclesPassed >= CyclesToWait;
		}
	}

	public bool IsProcessing { get; set; }
	public bool IsFinished { get; set; }
	public bool IsIdle {
		get {
			// The non-short-circuit & evaluates both operands; the result is true only when
			// neither IsWaiting nor IsProcessing holds.
			return !IsWaiting & !IsProcessing;
		}
	}

	public virtual void AddGoodAndTown(FavouriteGoodsData good_, Town town_) {
	}

	public virtual Town NextTown {
		get {
			return null;
		}
	}
	
	public virtual FavouriteGoodsData NextGood {
		get {
			// Unlike NextTown, this returns a newly built FavouriteGoodsData rather than null when
			// there is nothing to offer.
			return new FavouriteGoodsData();
		}
	}
	
	public virtual Convoy NextTarget {
		get {
			return null;
		}
	}
	
	public virtual bool IsGoodInTask(goodId goodID) {
		return false;
	}
}

public class AITaskTrading : AITask {

    /// <summary>
    /// Each goods list runs in parallel with the towns list of the same direction: AddGoodAndTown
    /// appends to both together, so index i of buyingGoods belongs with index i of buyingTowns.
    /// </summary>
    List<FavouriteGoodsData> buyingGoods;
    List<FavouriteGoodsData> sellingGoods;

    List<Town> buyingTowns;
    List<Town> sellingTowns;

    public AITaskTrading()  {
		CyclesToWait = 1;
        buyingGoods = new List<FavouriteGoodsData>();
        sellingGoods = new List<FavouriteGoodsData>();
        buyingTowns = new List<Town>();
        sellingTowns = new List<Town>();
    }

    public override void AddGoodAndTown(FavouriteGoodsData good_, Town town_) {
        // isBuying on the good picks both target lists, so a good and its town always land on the
        // same side.
        List<FavouriteGoodsData> goods = good_.isBuying ? buyingGoods : sellingGoods;
        List<Town> towns = good_.isBuying ? buyingTowns : sellingTowns;
        goods.Add(good_);
        towns.Add(town_);
    }

    public override Town NextTown {
		get {
			// Buying entries take priority; selling entries are reached only when no buying town
			// exists, and null comes back when both lists are empty.
			if (buyingTowns.Count > 0) return buyingTowns[0];
			else
			if (sellingTowns.Count > 0) return sellingTowns[0];
			return null;
		}
	}
	
	public override FavouriteGoodsData NextGood {
		get {
			if (buyingGoods.Count > 0) return buyingGoods[0];
			else
			if (sellingGoods.Count > 0) return sellingGoods[0];
			return new FavouriteGoodsData();
		}
	}

	public override bool IsGoodInTask(goodId goodID) {
		// Linear scans of both lists; a good found on either the buying or the selling side
		// counts.
		if (buyingGoods.FindIndex(x => x.GoodId == goodID) != -1) { return true; }
		if (sellingGoods.FindIndex(x => x.GoodId == goodID) != -1) { return true; }
        return false;
	}	
}

public class AITaskMilitary : AITask {

	bool trackTarget;

	public AITaskMilitary() {
	}
	
	public virtual Convoy NextBattleTarget {
		get {
			return null;
		}
	}
	
	public virtual bool Tracking {
		get {
			return trackTarget;
		}
	}
	
	public virtual void StartTracking() {
		trackTarget = true;
	}
	
	public virtual void StopTracking() {
		trackTarget = false;
	}
}
