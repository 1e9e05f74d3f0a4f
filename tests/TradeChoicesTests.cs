/*
 * Five tests of the player's production and trade choices, each on a new game that Dispose quits
 * after it. They cover a bakery's efficiency level scaling production time and upkeep, research
 * stopped and then sped up, a distributor delivering grain with its widest range locked, and a
 * wholesaler's requests, what it accepts and what it pays. Each choice is made by clicking in its
 * panel, with RunUntil waiting for the next button to appear. A locked choice shows up as the
 * index staying where it was.
 */
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The player's production and trade choices, made in their panels (start/Choices.cs).</summary>
	public class TradeChoicesTests : System.IDisposable
	{
		public void Dispose() => GameStart.Quit();

		[Fact]
		public void EfficiencyLevelChangesUpkeepAndDaysAndALockedLevelIsRefused()
		{
			GameStart.NewGame();
			Building bakery = ProduceTests.Build("largebakery", 20, 20);
			BuildingEfficiency efficiency = bakery.GetComponent<BuildingEfficiency>();
			Upkeep upkeep = bakery.GetComponent<Upkeep>();
			// Baselines taken before any choice. At 150% the days divide by 1.5 and the upkeep
			// multiplies by 1.5: 9 days become 6 and a monthly 1000 becomes 1500.
			float days = bakery.recipeUser.GetFinalProductionTime(ProductionSpeedModifierType.ALL), monthly = upkeep.totalMonthlyUpkeep;
			GameStart.Click(bakery.name);
			GameStart.RunUntil(() => GameObject.Find("Efficiency"), 30);
			GameStart.Click("Efficiency");
			GameStart.RunUntil(() => GameObject.Find("150"), 30);
			GameStart.Click("150");
			Assert.Equal(days / 1.5f, bakery.recipeUser.GetFinalProductionTime(ProductionSpeedModifierType.ALL), 3);
			Assert.Equal(monthly * 1.5f, upkeep.totalMonthlyUpkeep, 3);

			// 200% needs Overtime from the tech tree: refused until it is unlocked.
			GameStart.RunUntil(() => GameObject.Find("200"), 30);
			GameStart.Click("200");
			// The refused 200 leaves index 2, the 150 level picked before. After Overtime is
			// unlocked, the same click gives index 3 and halves the days.
			Assert.Equal(2, efficiency.efficiencyIndex);
			Player.localPlayer.GetComponent<TechTreeAgent>().Unlock(GameData.instance.GetAsset<TechTreeUnlock>("overtime"));
			GameStart.Click("200");
			Assert.Equal(3, efficiency.efficiencyIndex);
			Assert.Equal(days / 2f, bakery.recipeUser.GetFinalProductionTime(ProductionSpeedModifierType.ALL), 3);
		}

		[Fact]
		public void ResearchStopsAndRunsFasterAtItsSpeedAndALockedSpeedIsRefused()
		{
			GameStart.NewGame();
			Player.localPlayer.hq = Building.Create(GameData.instance.GetAsset<Building>("headquarters"), 60, 60, Direction.North, Player.localPlayer);
			GameStart.Click("TechTree");
			GameStart.Click("pumps");
			GameStart.Click("Research");
			TechTreeAgentResearchState research = Player.localPlayer.GetComponent<TechTreeAgent>().research;
			TechTreeUnlock pumps = GameData.instance.GetAsset<TechTreeUnlock>("pumps");
			// ResearchSpeed1 is the stopped speed: progress read after 100 frames must not move
			// over 300 more, and the daily cost is zero.
			GameStart.Click("ResearchSpeed1");
			// (What was researched today counts at the day's end.)
			EngineLoop.RunFrames(100);
			float progress = research.GetResearchProgress(pumps);
			EngineLoop.RunFrames(300);
			Assert.Equal(progress, research.GetResearchProgress(pumps));
			Assert.Equal(0f, research.GetResearchDailyCost(pumps));

			// The fastest speed needs Research labs: refused.
			GameStart.Click("ResearchSpeed6");
			// Index 0 after the refusal is the stopped speed set before.
			Assert.Equal(0, research.efficiencyIndex);
			GameStart.Click("ResearchSpeed4");
			// At ResearchSpeed4, pumps take half a day at 10000 a day, and the unlock follows
			// within the cap of 200.
			Assert.Equal(0.5f, research.GetResearchTime(pumps), 3);
			Assert.Equal(10000f, research.GetResearchDailyCost(pumps));
			TechTreeAgent agent = Player.localPlayer.GetComponent<TechTreeAgent>();
			GameStart.RunUntil(() => agent.IsUnlocked(pumps), 200);
			Assert.True(agent.IsUnlocked(pumps));
		}

		[Fact]
		public void DistributorHandsTheFarmsGrainToTheFactoriesInRangeAndALockedRangeIsRefused()
		{
			GameStart.NewGame();
			Building farm = ProduceTests.Build("grainfarm", 20, 20);
			Building distributor = ProduceTests.Build("graindistributor", 20, 23);
			Building[] users = { ProduceTests.Build("breadfactory", 23, 23), ProduceTests.Build("breadfactory", 17, 23) };
			ProductDefinition grain = GameData.instance.GetAsset<ProductDefinition>("grain");
			// The two bread factories stand three tiles east and west of the distributor; both
			// must receive grain, with a cap of 4000.
			GameStart.RunUntil(() => System.Array.TrueForAll(users, u => u.storage.Count(grain) > 0), 4000);
			Assert.All(users, u => Assert.True(u.storage.Count(grain) > 0));

			// The widest range needs Wide distribution: refused.
			GameStart.Click(distributor.name);
			GameStart.RunUntil(() => GameObject.Find("Distribution"), 30);
			GameStart.Click("Distribution");
			GameStart.RunUntil(() => GameObject.Find("Range8"), 30);
			GameStart.Click("Range8");
			// The index reads 1 after Range8 is clicked: the widest range was not taken.
			Assert.Equal(1, distributor.GetComponent<BuildingAoEModifier>().modifierValueIndex);
		}

		[Fact]
		public void WholesalerBuysItsRequestsFromOthersAtTheMarkedUpPriceAndRefusesTheRest()
		{
			GameStart.NewGame();
			Building building = ProduceTests.Build("wholesaler", 20, 20);
			Wholesaler wholesaler = building.GetComponent<Wholesaler>();
			GameStart.Click(building.name);
			GameStart.RunUntil(() => GameObject.Find("Choose New request"), 30);
			GameStart.Click("Choose New request");
			GameStart.RunUntil(() => GameObject.Find("Pick Bread"), 30);
			GameStart.Click("Pick Bread");
			ProductDefinition bread = GameData.instance.GetAsset<ProductDefinition>("bread");
			Assert.True(wholesaler.HasRequestForProduct(bread));
			// Bread again: refused, already requested.
			GameStart.RunUntil(() => GameObject.Find("Choose New request"), 30);
			GameStart.Click("Choose New request");
			GameStart.RunUntil(() => GameObject.Find("Pick Bread"), 30);
			GameStart.Click("Pick Bread");
			// Still one request: the second pick of bread added none.
			Assert.Single(wholesaler.requests);
			// A request takes deliveries up to its amount: More asks for one loaf.
			GameStart.RunUntil(() => GameObject.Find("More Request Bread"), 30);
			GameStart.Click("More Request Bread");
			Assert.Equal(1, wholesaler.requests[0].amount);

			// Another company's bread is paid at the market's price with the markup; its owner's, or what it has not asked for, it refuses.
			Assert.True(building.logistics.Accepts(State.instance, bread));
			Assert.False(building.logistics.Accepts(Player.localPlayer, bread));
			Assert.False(building.logistics.Accepts(State.instance, GameData.instance.GetAsset<ProductDefinition>("grain")));
			IMoneyAgent money = Player.localPlayer.Get<IMoneyAgent>();
			double balance = MoneyManager.instance.GetBalance(money);
			building.storage.Put(bread, 1, State.instance);
			// One loaf costs the market's final price times 1.25, compared to whole units: at a
			// price of 40 the balance drops by 50.
			Assert.Equal(balance - GlobalMarket.instance.GetFinalPrice(bread) * 1.25, MoneyManager.instance.GetBalance(money), 0);
		}

		[Fact]
		public void WholesalerPaysForEveryUnitOfADelivery()
		{
			GameStart.NewGame();
			Wholesaler wholesaler = ProduceTests.Build("wholesaler", 20, 20).GetComponent<Wholesaler>();
			ProductDefinition bread = GameData.instance.GetAsset<ProductDefinition>("bread");
			// A request for five leaves room for the three delivered.
			wholesaler.MakeRequest(bread, 5);
			IMoneyAgent money = Player.localPlayer.Get<IMoneyAgent>();
			double balance = MoneyManager.instance.GetBalance(money);
			// A truckload of three loaves is paid as three.
			wholesaler.storage.Put(bread, 3, State.instance);
			// The drop must be three times the per-loaf price, not one: at 50 a loaf the balance
			// falls by 150.
			Assert.Equal(balance - wholesaler.GetProductPrice(bread) * 3, MoneyManager.instance.GetBalance(money), 0);
		}
	}
}
