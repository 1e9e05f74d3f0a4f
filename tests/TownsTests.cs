/*
 * Two town tests on a new game, each quitting in finally. In the first, a town sponsored with a
 * full permit starts advancing; its contract is opened from the player's contract list and from
 * the town center's icon, paid out, and a shop is chosen, lifting the town a tier. In the second,
 * bread put into a shop sells, and the sales screen is narrowed to that town, shop and product.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class TownsTests
	{
		[Fact]
		public void ASponsoredTownPaidOutAdvancesWithTheChosenShop()
		{
			try
			{
				GameStart.NewGame();
				Settlement town = SettlementManager.instance.settlements.OfType<Settlement>().First();
				TownCenter center = town.region.regionalBuilding.GetComponent<TownCenter>();
				// Not sponsored: the town's panel refuses its advancement tab.
				Assert.False(center.ValidateModule(center.advancementModule));
				// The player sponsors the town: its growth, at the population's limit, starts the advancement for the permit's owner.
				PermitManager.instance.GrantPermitToActor(town.region, PermitManager.instance.fullPermit, Player.localPlayer);
				town.advancement.StartAdvancement(Player.localPlayer);
				Assert.True(town.advancement.isAdvancing);
				// The contract in the player's contracts, and its icon over the town center, open the panel on its advancement tab.
				EngineLoop.RunFrames(15);
				Assert.Equal(town.actorName, GameStart.Text("UI/PlayerContracts/Advancement/Contract(Clone)/Destination"));
				GameStart.Click("UI/PlayerContracts/Advancement/Contract(Clone)");
				Assert.NotNull(Object.FindObjectOfType<SettlementAdvancementUIView>());
				GameStart.Click("AdvancementContract(Clone)");
				Assert.NotNull(Object.FindObjectOfType<SettlementAdvancementUIView>());
				// Paying out clears the contracts but leaves the tier at Village; only choosing
				// the shop moves it to Town.
				GameStart.Click("PayOut1");
				Assert.Empty(town.advancement.contracts);
				Assert.Equal("Village", town.tier.tierName);
				GameStart.Click("Shop1");
				Assert.Equal("Town", town.tier.tierName);
				// The chosen market may still be queued for building or already standing with a
				// MARKET name, so either is accepted.
				Assert.True(town.buildingQueue.HasRequestForBuilding(GameData.instance.GetAsset<Building>("market")) || town.buildings.shops.Any(s => s.building.buildingName.StartsWith("MARKET")));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void TheSalesScreenBreaksABreadSaleDownByTownShopAndProduct()
		{
			try
			{
				GameStart.NewGame();
				Shop shop = Object.FindObjectsOfType<Shop>().First();
				ProductDefinition bread = GameData.instance.GetAsset<ProductDefinition>("bread");
				// Ten loaves go straight into the first shop found, owned by the player, so a sale
				// can happen without any supply chain.
				shop.storage.Put(bread, 10, Player.localPlayer);
				GameStart.Click("Speed3");
				// At the fastest speed, the loop waits, with a cap of 3000, until at least one
				// loaf has left the shop's storage.
				GameStart.RunUntil(() => shop.storage.Count(bread) < 10, 3000);
				GameStart.Click("Sales");
				GameStart.Click("SalesTown");
				TotalSalesViewModel sales = Object.FindObjectOfType<TotalSalesViewModel>();
				Assert.Same(shop.settlement, sales.settlements.Single(t => t.selected).model);
				GameStart.Click("SalesShop");
				GameStart.Click("SalesProduct");
				EngineLoop.RunFrames(2);
				string line = GameStart.Text("UI/HUD/SalesPanel/Lines/Line0");
				Assert.StartsWith("Sales : Bread Sales: $", line);
				Assert.NotEqual("Sales : Bread Sales: $0", line);
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
