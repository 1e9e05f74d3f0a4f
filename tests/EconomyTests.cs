/*
 * Checks where money and growth come from in a new game. Bread put into a town's shop is sold,
 * bringing trade income and town growth. With a fixed seed, every town center stands inside the
 * map. Bread sent to the state is paid at the market price times the player's modifier. Loans are
 * taken, repaid and refused through the Loans panel. money is read from the local player on each
 * use, so it always belongs to the current game.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class EconomyTests
	{
		static IMoneyAgent money => Player.localPlayer.Get<IMoneyAgent>();

		[Fact]
		public void BreadDeliveredToATownsShopIsSoldAndTheTownGrows()
		{
			try
			{
				GameStart.NewGame();
				Shop shop = Object.FindObjectsOfType<Shop>().First();
				ProductDefinition bread = GameData.instance.GetAsset<ProductDefinition>("bread");
				Assert.Contains(bread, shop.sold);
				int population = shop.settlement.population;
				// A delivery by the player, as a truck's unloading puts it.
				Assert.Equal(10, shop.storage.Put(bread, 10, Player.localPlayer));
				GameStart.Click("Speed3");
				GameDate start = TimeManager.instance.today;
				// The loop waits for both things, a sale and a population rise, up to 3000 frames.
				GameStart.RunUntil(() => shop.storage.Count(bread) < 10 && shop.settlement.population > population, 3000);
				Assert.True(money.GetIncome(start, TimeManager.instance.today, MoneyManager.instance.productTradeCategory) > 0);
				Assert.True(shop.settlement.population > population);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void EveryTownCenterStandsInsideTheMap()
		{
			// Seed is shared with every other test. It is saved here and put back in finally.
			int seed = GameStart.Seed;
			try
			{
				// A world whose region centres once took the lattice's column at x == World.Size, a town at the west border.
				GameStart.Seed = 17838825;
				GameStart.NewGame();
				Assert.All(SettlementManager.instance.settlements, s =>
				{
					Tile.GetCoordinates(s.region.regionalBuilding.tile, out int x, out int y);
					// InRange includes both ends, so two tiles are kept clear on each side. With a
					// Size of 64, x must be between 2 and 61.
					Assert.InRange(x, 2, World.Size - 3);
					Assert.InRange(y, 2, World.Size - 3);
				});
			}
			finally
			{
				GameStart.Seed = seed;
				GameStart.Quit();
			}
		}

		[Fact]
		public void BreadCarriedToTheStateIsBoughtAtTheMarketPrice()
		{
			try
			{
				GameStart.NewGame();
				Building state = State.instance.stateBuilding;
				Assert.True(state);
				// A bakery beside a road of the state, to which its truck carries its bread, as a destination chosen by hand sends it.
				ConnectivityNetworkLayer roads = ConnectivityNetworks.Road.realityLayer;
				bool Free(int x, int y) => Tile.IsValid(x, y) && !World.Block.IsBlocked(Tile.GetIndex(x, y)) && !World.Water.IsWater(Tile.GetIndex(x, y));
				// This finds the first tile whose 3x3 block of neighbours is all free land, and
				// sets the headquarters there for the player.
				Int2 hq = Enumerable.Range(0, World.Size * World.Size).Select(t => Tile.GetCoordinates(t))
					.First(c => Enumerable.Range(-1, 3).All(d => Free(c.x + d, c.y - 1) && Free(c.x + d, c.y) && Free(c.x + d, c.y + 1)));
				Player.localPlayer.hq = Building.Create(GameData.instance.GetAsset<Building>("headquarters"), hq.x, hq.y, Direction.South, Player.localPlayer);
				// Only roads owned by the state count, with two free tiles below for the bakery.
				Int2 road = Enumerable.Range(0, World.Size * World.Size).Where(t => roads.At(t) && roads.GetOwner(t) == State.instance).Select(t => Tile.GetCoordinates(t))
					.First(c => Free(c.x, c.y - 1) && Free(c.x, c.y - 2));
				Building bakery = Building.Create(GameData.instance.GetAsset<Building>("bakery"), road.x, road.y - 1, Direction.South, Player.localPlayer);
				Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(bakery, (r, b) => r.OnBuilt(b));
				ProductDefinition bread = GameData.instance.GetAsset<ProductDefinition>("bread");
				bakery.storage.Put(bread, 5);
				ManualDestinationSlot slot = bakery.manualDestinations.slots[0];
				// The bread is sent to the state by setting the slot's destination and product in
				// code, not through the panel.
				slot.destination = state.logistics;
				slot.product = bread;
				GameStart.Click("Speed3");
				GameDate start = TimeManager.instance.today;
				GameStart.RunUntil(() => State.instance.GetSoldCount(bread, start, TimeManager.instance.today) >= 5, 3000);

				// Each unit is paid at the global market's price, as the state buys it from the player.
				int sold = State.instance.GetSoldCount(bread, start, TimeManager.instance.today);
				Assert.True(sold >= 5);
				float price = state.GetComponent<StateTradingHandler>().GetPurchasePrice(bread, Player.localPlayer);
				// The state's purchase price must equal the market price times the player's
				// modifier, with no tolerance. For example, a price of 10 with a modifier of 1.2
				// gives 12.
				Assert.Equal(GlobalMarket.instance.GetPricingInfo(bread).price * Player.localPlayer.modifiers.GetStateBoughtProductsPriceModifier(), price);
				// Total income must be the number sold times the price. For example, 5 sold at 12
				// gives 60.
				Assert.Equal(sold * price, money.GetIncome(start, TimeManager.instance.today, MoneyManager.instance.productTradeCategory), 0);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void LoanTakenFromATownRepaidAndRefusedPastTheLimit()
		{
			try
			{
				GameStart.NewGame();
				ILoansAgent loans = Player.localPlayer.loans;
				// A new game starts with exactly one loan, the starter.
				Assert.Single(loans.loans);
				GameStart.Click("Loans");
				for (int i = 0; i < 3; i++)
				{
					GameStart.Click("Offers");
					GameStart.Click("Offer1");
					GameStart.Click("TakeLoan");
				}
				// The starter loan and two towns' fill the three slots; the third town's is refused.
				Assert.Equal(3, loans.loans.Count);
				double balance = MoneyManager.instance.GetBalance(money);
				Loan starter = loans.loans.OrderBy(l => l.apr).First();
				GameStart.Click("Repay1");
				Assert.Equal(2, loans.loans.Count);
				Assert.DoesNotContain(starter, loans.loans);
				Assert.Equal(balance - starter.amount, MoneyManager.instance.GetBalance(money), 0);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void RepayingWithTooLittleMoneyIsRefused()
		{
			try
			{
				GameStart.NewGame();
				// A balance of 1000 leaves the repayment refused, with the loan and the balance
				// untouched.
				MoneyManager.instance.SetBalance(money, 1000);
				GameStart.Click("Loans");
				GameStart.Click("Repay1");
				Assert.Single(Player.localPlayer.loans.loans);
				Assert.Equal(1000, MoneyManager.instance.GetBalance(money), 0);
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
