/*
 * Event payloads delivered through MissionManager.OnMissionEvent, which passes each one to every
 * open triggered mission and then to the current scenario. Each subclass hands a fixed EventType
 * to the protected base constructor. Handlers compare type first and then downcast to the class
 * they expect, so a type value and its class must stay paired. Many payloads carry a single bool,
 * sometimes with a town, convoy or individual, and the missions in Mission.cs often react to the
 * type alone. Fields are public and can change after construction; only the type is fixed.
 */
using UnityEngine;

public abstract class MissionEvent
{
    /// <summary>
    /// Handlers match on these values. A new event kind needs a value here and a subclass that
    /// passes it to the base constructor.
    /// </summary>
    public enum EventType
    {
        GoodSold,
        IndividualGetsJob,
        TownStorageChanged,
        ShipStorageChanged,
        showFather,
        showMother,
        OpenWorldMap,
        CloseLetter,
		CameraMove,
        CloseMissionWindow,
        OpenMissionWindow,
        OpenIndividualView,
        ShowGoodToolTipp,
        playerChangeMoney,
        playerByTransporter,
        SelectAConvoy,
        IndividualIsCaptain,
        OpenShipyard,
        ShipTargetTown,
        ShipDockOnTown,
        OpenTownTasks,
        OpenTownCouncil,
        OpenTownConsumption,
        OpenTownProduction,
        StartElection,
        RunElection,
        EndElection,
        ElectionResult,
        SelectCouncilmenber,
        AddShipToPlayerFleet,
        StartBattle,
        FightBattle,
        EndBattle,
        FinalBattle,
        SearchSpouse,
        MarrySpouse,
		GetKontor,
		GetReputation,
        GetShip,
		UnlockGoodCategory,
		DiscoverAmerica
	}

    /// <summary>
    /// Private with only a getter, so an event's type cannot change after construction.
    /// </summary>
    private EventType _type;
    public EventType type
    {
        get { return _type; }
    }

    /// <summary>
    /// Protected, so events are created only through subclasses, each supplying its own type.
    /// </summary>
    protected MissionEvent(EventType type)
    {
        _type = type;
    }
}

public class MissionEventGoodSold : MissionEvent
{
    /// <summary>
    /// MissionDeliverGoods reads tradeInfo.id and tradeInfo.count. It compares buyer with its
    /// target town and seller, by reference, with the controlled player.
    /// </summary>
    public TradeInformation tradeInfo;
    public Town buyer;
    public PlayerTrader seller;

    public MissionEventGoodSold( TradeInformation tradeInfo, Town buyer, PlayerTrader seller )
        : base( MissionEvent.EventType.GoodSold )
    {
        this.tradeInfo = tradeInfo;
        this.buyer = buyer;
        this.seller = seller;
    }
}

public class MissionEventIndividualGetsJob : MissionEvent
{
    public Individual individual;
    /// <summary>
    /// The commercial agent missions test these two fields: Jobmode.commercialAgent, in their own
    /// town.
    /// </summary>
    public Jobmode mode;
    public Town location;

    public MissionEventIndividualGetsJob( Individual individual, Jobmode mode, Town location )
        : base( MissionEvent.EventType.IndividualGetsJob )
    {
        this.individual = individual;
        this.mode = mode;
        this.location = location;
    }
}

public class MissionEventIndividualIsCaptain : MissionEvent
{
    public Individual individual;
    public bool beCaptain;

    public MissionEventIndividualIsCaptain( Individual individual, bool beCaptain )
        : base( MissionEvent.EventType.IndividualIsCaptain )
    {
        this.individual = individual;
        this.beCaptain = beCaptain;
    }
}

public class MissionEventShipTargetTown : MissionEvent
{
	public Convoy convoy;
	public Town town;

	public MissionEventShipTargetTown( Convoy convoy, Town town )
		: base( MissionEvent.EventType.ShipTargetTown )
	{
		this.convoy = convoy;
		this.town = town;
	}
}

public class MissionEventShipDockOnTown : MissionEvent
{
	public Convoy convoy;
	public Town town;
	/// <summary>
	/// One event type covers both directions; undock tells docking and undocking apart.
	/// </summary>
	public bool undock;

	public MissionEventShipDockOnTown( Convoy convoy, Town town, bool undock )
		: base( MissionEvent.EventType.ShipDockOnTown )
	{
		this.convoy = convoy;
		this.town = town;
		this.undock = undock;
	}
}

public class MissionEventGetKontor : MissionEvent
{
	public Town _town;
	public MissionEventGetKontor(Town _town) : base(MissionEvent.EventType.GetKontor)
	{
		this._town = _town;
	}
}

public class MissionEventDiscoverAmeraica : MissionEvent
{
	public bool _discoverAmerica;
	public MissionEventDiscoverAmeraica(bool _discoverAmerica) : base(EventType.DiscoverAmerica)
	{
		this._discoverAmerica = _discoverAmerica;
	}
}

public class MissionEventGetShip : MissionEvent
{
    public ShipType _shipType;
    public MissionEventGetShip(ShipType _shipType) : base(MissionEvent.EventType.GetShip)
    {
        this._shipType = _shipType;
    }
}

public class MissionEventGetReputationInTown : MissionEvent
{
	public Town _town;
	public MissionEventGetReputationInTown(Town _town) : base(MissionEvent.EventType.GetReputation)
	{
		this._town = _town;
	}
}

/// <summary>
/// Shares EventType.GetReputation with MissionEventGetReputationInTown. A handler must check the
/// object's class, not only its type, before casting.
/// </summary>
public class MissionEventGetReputationforFaction : MissionEvent
{
	public bool _getReputation;
	public MissionEventGetReputationforFaction(bool _getReputation) : base(MissionEvent.EventType.GetReputation)
	{
		this._getReputation = _getReputation;
	}
}

public class MissionEventUnlockGoodCategory : MissionEvent
{
	public goodCategory _category;
	public Town _town;
	public MissionEventUnlockGoodCategory(goodCategory _category, Town _town) : base(EventType.UnlockGoodCategory)
	{
		this._category = _category;
		this._town = _town;
	}
}

public class MissionEventSelectCouncilMember : MissionEvent
{
	public Individual individual;
	public bool loyal;
	public MissionEventSelectCouncilMember(Individual individual, bool loyal) : base(EventType.SelectCouncilmenber)
	{
		this.individual = individual;
		this.loyal = loyal;
	}
}

public class MissionEventStartBattle : MissionEvent
{
	public bool manual;
	public MissionEventStartBattle(bool manual) : base(EventType.StartBattle)
	{
		this.manual = manual;
	}
}

public class MissionEventFightBattle : MissionEvent
{
	public bool fightBattle;
	public MissionEventFightBattle(bool fightBattle) : base(EventType.FightBattle)
	{
		this.fightBattle = fightBattle;
	}
}

public class MissionEventEndBattle : MissionEvent
{
	public bool endBattle;
    /// <summary>
    /// Says how the battle ended: won, lost or flee.
    /// </summary>
    public TutorialBattleResult result;
	public MissionEventEndBattle(bool endBattle, TutorialBattleResult result) : base(EventType.EndBattle)
	{
		this.endBattle = endBattle;
        this.result = result;
	}

    public enum TutorialBattleResult
    {
        won,
        lost,
        flee
    }
}

public class MissionEventFinalBattle : MissionEvent
{
	public bool finalBattle;
	public MissionEventFinalBattle(bool finalBattle) : base(EventType.FinalBattle)
	{
		this.finalBattle = finalBattle;
	}
}

public class MissionEventSearchSpouse : MissionEvent
{
	public bool searchSpouse;
	public MissionEventSearchSpouse(bool searchSpouse) : base(EventType.SearchSpouse)
	{
		this.searchSpouse = searchSpouse;
	}
}

public class MissionEventMarrySpouse : MissionEvent
{
	public bool marrySpouse;
	/// <summary>
	/// marrySpouse defaults to true when the argument is omitted.
	/// </summary>
	public MissionEventMarrySpouse(bool marrySpouse = true) : base(EventType.MarrySpouse)
	{
		this.marrySpouse = marrySpouse;
	}
}

public class MissionEventStartElection : MissionEvent
{
	public bool startElection;
	public MissionEventStartElection(bool startElection) : base(EventType.StartElection)
	{
		this.startElection = startElection;
	}
}

public class MissionEventRunElection : MissionEvent
{
	public bool runElection;
	/// <summary>
	/// Carries the election outcome next to the runElection flag.
	/// </summary>
	public bool won;
	public MissionEventRunElection(bool runElection, bool won) : base(EventType.RunElection)
	{
		this.won = won;
		this.runElection = runElection;
	}
}

public class MissionEventEndElection : MissionEvent
{
	public bool endElection;
	public MissionEventEndElection(bool startElection) : base(EventType.EndElection)
	{
		endElection = startElection;
	}
}



public class MissionEventAddShipToPlayerFleet : MissionEvent
{
	public bool addShipToPlayerFleet;
	public MissionEventAddShipToPlayerFleet(bool addShipToPlayerFleet) : base(EventType.AddShipToPlayerFleet)
	{
		this.addShipToPlayerFleet = addShipToPlayerFleet;
	}
}

/// <summary>
/// MissionBecomeCommercialAgentAndSellOfficeGoods reacts to this type but reads the player family's
/// kontor storage itself rather than these fields.
/// </summary>
public class MissionEventTownStorageChanged : MissionEvent
{
	public Town town;
	public TradeInformation info;
	
	public MissionEventTownStorageChanged( Town town, TradeInformation info ) : base (EventType.TownStorageChanged)
	{
		this.town = town;
		this.info = info;
    }
}

public class MissionEventShipStorageChanged : MissionEvent
{
	public Ship ship;
	public TradeInformation info;
	
	public MissionEventShipStorageChanged( Ship ship, TradeInformation info ) : base (EventType.ShipStorageChanged)
	{
		this.ship = ship;
		this.info = info;
    }
}

public class MissionCameraEvent : MissionEvent
{
	/// <summary>
	/// Seven move types, followed by the _Count sentinel.
	/// </summary>
	public enum CameraMoveType
	{
		CameraZoomIn,
		CameraZoomOut,
		CameraMoveLeft,
		CameraMoveRight,
		CameraMoveUp,
		CameraMoveDown,
		CameraPan,
		/// <summary>
		/// _Count must stay last. Its integer value, 7, equals the number of move types above it
		/// and sizes the movements array in MissionLearnGameInputs. A value placed after it would
		/// index past that array.
		/// </summary>
		_Count
	}
	
	/// <summary>
	/// Private, and exposed read-only through MoveType.
	/// </summary>
	CameraMoveType cameraMoveType;
	
	public MissionCameraEvent( CameraMoveType type ) : base( EventType.CameraMove )
	{
		cameraMoveType = type;
   	}
	
	/// <summary>
	/// MissionLearnGameInputs casts this to int to mark a slot, so valid values run from 0 to 6.
	/// </summary>
	public CameraMoveType MoveType
	{
		get { return cameraMoveType; }
	}
}

public class MissionEventCloseMissionWindow : MissionEvent
{
	/// <summary>
	/// MissionMissionWindow completes on this type whatever closeMissionWindow holds.
	/// </summary>
	public bool closeMissionWindow;
	public MissionEventCloseMissionWindow( bool closeMissionWindow ) : base( EventType.CloseMissionWindow )
	{
		this.closeMissionWindow = closeMissionWindow;
    }
}

public class MissionEventOpenMissionWindow : MissionEvent
{
    /// <summary>
    /// MissionBecomeCommercialAgent records this type without reading openMissionWindow.
    /// </summary>
    public bool openMissionWindow;
    public MissionEventOpenMissionWindow(bool openMissionWindow) : base(EventType.OpenMissionWindow)
    {
        this.openMissionWindow = openMissionWindow;
    }
}

public class MissionEventOpenTownTasks : MissionEvent
{
    public bool openTownTasks;
    public Town town;
    /// <summary>
    /// targetTown is stored as town; the other town view events below follow the same pattern.
    /// </summary>
    public MissionEventOpenTownTasks(bool openTownTasks, Town targetTown) : base(EventType.OpenTownTasks)
    {
        this.openTownTasks = openTownTasks;
        town = targetTown;
    }
}

public class MissionEventOpenTownProduction : MissionEvent
{
    public bool openTownProduction;
    public Town town;
    public MissionEventOpenTownProduction(bool openTownProduction, Town targetTown) : base(EventType.OpenTownProduction)
    {
        this.openTownProduction = openTownProduction;
        town = targetTown;
    }
}

public class MissionEventOpenTownConsumption : MissionEvent
{
    public bool openTownConsumption;
    public Town town;
    public MissionEventOpenTownConsumption(bool openTownConsumption, Town targetTown) : base(EventType.OpenTownConsumption)
    {
        this.openTownConsumption = openTownConsumption;
        town = targetTown;
    }
}

public class MissionEventOpenTownCouncil : MissionEvent
{
    public bool openTownCouncil;
    public Town town;
    public MissionEventOpenTownCouncil(bool openTownCouncil, Town targetTown) : base(EventType.OpenTownCouncil)
    {
        this.openTownCouncil = openTownCouncil;
        town = targetTown;
    }
}

public class MissionEventOpenIndividualView : MissionEvent
{
    public bool openIndividualView;
    public MissionEventOpenIndividualView(bool openIndividualView) : base(EventType.OpenIndividualView)
    {
        this.openIndividualView = openIndividualView;
    }
}

public class MissionEventShowFather : MissionEvent
{
    public bool showFather;
    /// <summary>
    /// MissionShowParents completes on this type; it does not read showFather.
    /// </summary>
    public MissionEventShowFather(bool showFather) : base(EventType.showFather)
    {
        this.showFather = showFather;
    }
}

public class MissionEventShowMother : MissionEvent
{
    public bool showMother;
    public MissionEventShowMother(bool showMother) : base(EventType.showMother)
    {
        this.showMother = showMother;
    }
}

public class MissionEventCloseLetter : MissionEvent
{
    /// <summary>
    /// MissionFindLetter treats true as closing the letter, which completes the mission, and false
    /// as opening it.
    /// </summary>
    public bool closeLetter;
    public MissionEventCloseLetter(bool closeLetter) : base(EventType.CloseLetter)
    {
        this.closeLetter = closeLetter;
    }
}

public class MissionEventOpenWorldMap : MissionEvent
{
    /// <summary>
    /// MissionBecomeCommercialAgent and MissionOpenWorldMap react to the type alone; neither reads
    /// openWorldmap.
    /// </summary>
    public bool openWorldmap;
    public MissionEventOpenWorldMap(bool openWorldmap) : base(EventType.OpenWorldMap)
    {
        this.openWorldmap = openWorldmap;
    }
}

public class MissionEventOpenShipyard : MissionEvent
{
    public bool openShipyard;
    public MissionEventOpenShipyard(bool openShipyard) : base(EventType.OpenShipyard)
    {
        this.openShipyard = openShipyard;
    }
}

public class MissionEventShowGoodTooltip : MissionEvent
{
    /// <summary>
    /// MissionGoodInfo counts each instance as one tooltip, regardless of showTooltip.
    /// </summary>
    public bool showTooltip;
    public MissionEventShowGoodTooltip(bool showTooltip) : base(EventType.ShowGoodToolTipp)
    {
        this.showTooltip = showTooltip;
    }
}

public class MissionEventPlayerChangeMoney : MissionEvent
{
    /// <summary>
    /// MissionEarnMoney uses the arrival of this type only as a cue to read the player's current
    /// money.
    /// </summary>
    public bool changeMoney;
    public MissionEventPlayerChangeMoney(bool changeMoney) : base(EventType.playerChangeMoney)
    {
        this.changeMoney = changeMoney;
    }
}

public class MissionEventPlayerByTransporter: MissionEvent
{
    public bool byTransporter;
    public PlayerTrader trader;

    public MissionEventPlayerByTransporter(bool byTransporter, PlayerTrader trader) : base(EventType.playerByTransporter)
    {
        this.byTransporter = byTransporter;
        this.trader = trader;
    }
}

public class MissionEventSelectConvoy : MissionEvent
{
    public bool showConvoy;
    public MissionEventSelectConvoy(bool showConvoy) : base(EventType.SelectAConvoy)
    {
		// Logs every time such an event is constructed.
		Debug.Log("Select a Convoy");
        this.showConvoy = showConvoy;
    }
}
