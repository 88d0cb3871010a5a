using System;
using Xunit;
using Place = MarketItemView.StorageLocation;

/// <summary>Trading at a town market, prices, the town's month and spoiling, as the host runs them.</summary>
public class TradeTests
{
	static readonly goodId Beer = 8u;
	static readonly goodId Herring = 5u;
	static readonly goodId Wood = 30u;

	static PlayerTrader Player => GameController.instance.ControlledPlayer;

	/// <summary>A new game; the player's convoy lies docked at Luebeck.</summary>
	static Town StartInLuebeck()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
		return GameHost.FindTown("id_name_luebeck");
	}

	static int Count(StorageRoom storage, goodId id)
	{
		return storage.storageRoom.ContainsKey(id) ? storage.storageRoom[id].count : 0;
	}

	static float Standing(Town town)
	{
		Diplomacy diplomacy = town.Council.CouncilTownData.CouncilDiplomacy;
		return diplomacy.GetStanding(factions.hanse) * 100 + diplomacy.GetSubStanding(factions.hanse);
	}

	[Fact]
	public void BuyAndSellAtTheMarketWithTheDockedConvoyAndTheKontor()
	{
		Town luebeck = StartInLuebeck();
		GameHost.ClickTown(luebeck);
		MarketMenuPage page = GameController.instance.ui.townMenuController.marketMenu;
		Assert.Equal(Place.Market, page.LeftMarketView.CurrentLocation);
		Assert.Equal(Place.Ship, page.RightMarketView.CurrentLocation);
		int stock = luebeck.market.stocklist[Beer].count;
		float buyPrice = luebeck.GetBuyPriceFor(Player, Beer).finalPrice;
		float standing = Standing(luebeck);

		// Packages of 10: the market row buys onto the ship, the ship row sells back.
		GameHost.ClickRow(GameHost.MarketRow(Place.Market, Beer));
		Assert.Equal(stock - 10, luebeck.market.stocklist[Beer].count);
		Assert.Equal(10, Count(page.CurrentShip.storage, Beer));
		Assert.Equal(5000 - 10 * buyPrice, Player.Money, 1);
		Assert.True(Standing(luebeck) > standing);

		float money = Player.Money;
		float sellPrice = luebeck.GetSellPriceFor(Player, Beer).finalPrice;
		GameHost.ClickRow(GameHost.MarketRow(Place.Ship, Beer));
		Assert.Equal(0, Count(page.CurrentShip.storage, Beer));
		Assert.Equal(stock, luebeck.market.stocklist[Beer].count);
		Assert.Equal(money + 10 * sellPrice, Player.Money, 1);

		// A kontor for 2500, shown in the right panel; the market row then buys into it.
		page.OnBuyKontorButtonClick();
		page.OnSwitchRightViewButtonClick();
		Assert.Equal(Place.Kontor, page.RightMarketView.CurrentLocation);
		GameHost.ClickRow(GameHost.MarketRow(Place.Market, Beer));
		Assert.Contains(luebeck, GameController.instance.playerFamily.townsWithKontor);
		Assert.Equal(10, Count(luebeck.kontorStorages[GameController.instance.playerFamily], Beer));
		Assert.Equal(money + 10 * sellPrice - 2500 - 10 * buyPrice, Player.Money, 1);
	}
}
