using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ShipTests
{
	readonly ITestOutputHelper output;
	public ShipTests(ITestOutputHelper output) { this.output = output; }

	static void NewGame()
	{
		GameHost.Boot();
		GameHost.RunUntil(() => GameHost.MainMenuShown, 600);
		Assert.True(GameHost.StartNewGame("Anna"));
	}

	[Fact]
	public void Explore()
	{
		NewGame();
		Convoy convoy = GameHost.PlayerConvoy();
		output.WriteLine("convoy " + convoy.name + " docked=" + convoy.docked + " ships=" + convoy.shipList.Count + " money=" + convoy.owner.Money + " pos=" + convoy.transform.position + " supplies=" + convoy.SuppliesTotal + "/" + convoy.TotalSupplySpace);
		Town luebeck = GameHost.FindTown("id_name_luebeck");
		ShipyardMenuPage page = GameHost.OpenShipyard(luebeck);
		output.WriteLine("offers " + luebeck.offerList.Count + " items=" + page.contentShipyard1.GetComponentsInChildren<TownShipyardBuyItem>().Length);
		TownShipyardBuyItem item = page.contentShipyard1.GetComponentsInChildren<TownShipyardBuyItem>().First();
		item.ConfirmBuy();
		GameHost.ConfirmPopup();
		output.WriteLine("after buy ships=" + convoy.shipList.Count + " money=" + convoy.owner.Money);
		Ship ship = convoy.shipList[0];
		ship.shipData.hull -= 10; ship.shipData.sails -= 10;
		page.shipRepairItem.SetData(ship);
		output.WriteLine("repair price " + luebeck.GetTownSpecificRepairPrice(ship));
		page.shipRepairItem.RepairShip();
		output.WriteLine("after repair money=" + convoy.owner.Money + " hull " + ship.shipData.hull + "/" + ship.shipData.maxHull);
		page.shipRepairItem.EquipShip();
		output.WriteLine("after equip money=" + convoy.owner.Money + " cannons " + ship.shipData.cannons + "/" + ship.shipData.maxCannons);
		Ship last = convoy.shipList[convoy.shipList.Count - 1];
		page.shipRepairItem.SetData(last);
		output.WriteLine("sell price " + luebeck.GetTownSpecificSellPriceForShip(last));
		page.shipRepairItem.ConfirmSellShip();
		GameHost.ConfirmPopup();
		output.WriteLine("after sell ships=" + convoy.shipList.Count + " money=" + convoy.owner.Money);
		convoy.UpdateSupplies(10);
		output.WriteLine("supplies " + convoy.SuppliesTotal);
		page.suppliesSettings.UpdateValues();
		page.suppliesSettings.slider.value = page.suppliesSettings.slider.maxValue;
		page.suppliesSettings.OnSupplyBought();
		output.WriteLine("after supplies money=" + convoy.owner.Money + " supplies " + convoy.SuppliesTotal);
		GameController.instance.ui.townMenuController.CloseWindow();
		Town hamburg = GameHost.FindTown("id_name_hamburg");
		GameHost.ClickWorld(convoy);
		GameHost.ClickWorld(hamburg, true);
		output.WriteLine("target " + convoy.DockingTarget + " docked=" + convoy.docked + " dist " + Vector3.Distance(convoy.transform.position, hamburg.pierPosition));
		GameHost.Frame();
		var a = convoy.navAgent;
		output.WriteLine("agent en=" + a.enabled + " act=" + a.isActiveAndEnabled + " speed=" + a.speed + " stopped=" + a.isStopped + " path=" + a.hasPath + " dest=" + a.destination + " timescale=" + Time.timeScale + " dt=" + Time.deltaTime + " pos " + convoy.transform.position + " sel " + Selectable.currentlySelected[1]);
		bool arrived = GameHost.RunUntil(() => convoy.docked, 6000);
		output.WriteLine("arrived " + arrived + " day " + GameController.instance.GetRealIngameDate() + " pos " + convoy.transform.position + " supplies " + convoy.SuppliesTotal);
	}
}
