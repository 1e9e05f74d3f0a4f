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
			float days = bakery.recipeUser.GetFinalProductionTime(ProductionSpeedModifierType.ALL), monthly = upkeep.totalMonthlyUpkeep;
			GameStart.Click(bakery.name);
			GameStart.RunUntil(() => GameObject.Find("Efficiency"), 30);
			GameStart.Click("Efficiency");
			GameStart.RunUntil(() => GameObject.Find("150"), 30);
			GameStart.Click("150");
			Assert.Equal(days / 1.5f, bakery.recipeUser.GetFinalProductionTime(ProductionSpeedModifierType.ALL), 3);
			Assert.Equal(monthly * 1.5f, upkeep.totalMonthlyUpkeep, 3);

			// 200% needs Overtime from the tech tree: refused until it is unlocked.
			GameStart.Click("200");
			Assert.Equal(2, efficiency.efficiencyIndex);
			Player.localPlayer.GetComponent<TechTreeAgent>().Unlock(GameData.instance.GetAsset<TechTreeUnlock>("overtime"));
			GameStart.Click("200");
			Assert.Equal(3, efficiency.efficiencyIndex);
			Assert.Equal(days / 2f, bakery.recipeUser.GetFinalProductionTime(ProductionSpeedModifierType.ALL), 3);
		}
	}
}
