/*
 * Builds production buildings on a new world through the same creation and built callback the
 * build mode uses. It then runs the game until ore is mined, a factory produces and pays upkeep,
 * or a factory without its ingredients reports why. xUnit makes a new instance for each test and
 * disposes it afterwards, so the game is quit after every test.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	public class ProduceTests : System.IDisposable
	{
		readonly ITestOutputHelper output;
		public ProduceTests(ITestOutputHelper output) { this.output = output; }
		public void Dispose() => GameStart.Quit();

		// A building placed as the build mode places it: created at the tile for the local player, then told it is built.
		internal static Building Build(string prefab, int x, int y, Building hub = null)
		{
			Building building = Building.Create(GameData.instance.GetAsset<Building>(prefab), x, y, Direction.South, Player.localPlayer, hub?.gameObject);
			// The building's IBuildingBuiltCallbackReceiver components get OnBuilt, as after a
			// placement in the build mode.
			Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (r, b) => r.OnBuilt(b));
			return building;
		}

		[Fact]
		public void HarvesterMinesOreNextToItsNode()
		{
			GameStart.NewGame();
			// Takes the first node with ore left, so mining can lower its amount.
			ResourceNode node = Object.FindObjectsOfType<ResourceNode>().First(n => n.resourceAmount > 0);
			Tile.GetCoordinates(Tile.GetIndex(node.transform.position), out int x, out int y);
			int before = node.resourceAmount;
			// The hub stands two tiles east of the node, and the harvester between them is
			// attached to the hub.
			Building hub = Build("orehub", x + 2, y);
			Building harvester = Build("oreharvester", x + 1, y, hub);
			GameStart.RunUntil(() => harvester.GetComponent<IProductStorage>().Count(node.resourceProduct) > 0, 2000);
			output.WriteLine($"{before} -> {node.resourceAmount}, flags {harvester.buildingStateFlags} {hub.buildingStateFlags}");
			Assert.True(harvester.GetComponent<IProductStorage>().Count(node.resourceProduct) > 0);
			Assert.True(node.resourceAmount < before);
			// Mined out, the site's ore nodes are removed (ore can't be harvested once depleted).
			ResourceSite site = node.resourceSite;
			// Mining the site's whole remaining amount in one call depletes it, which must leave
			// it with no nodes.
			site.MineResource(site.resourceAmount);
			Assert.Empty(site.nodes);
		}

		[Fact]
		public void FactoryRunsItsRecipeAndPaysUpkeep()
		{
			GameStart.NewGame();
			Building factory = Build("cardboardfactory", 20, 20);
			IMoneyAgent money = Player.localPlayer.Get<IMoneyAgent>();
			double balance = MoneyManager.instance.GetBalance(money);
			int month = TimeManager.instance.today.Month;
			// Runs until the calendar month changes, up to 4000, so a month of running costs lies
			// behind the balance check even with cardboard produced.
			GameStart.RunUntil(() => TimeManager.instance.today.Month != month, 4000);
			output.WriteLine($"{balance} -> {MoneyManager.instance.GetBalance(money)}, {factory.recipeUser.totalProduced}");
			Assert.True(factory.GetComponent<IProductStorage>().Count(GameData.instance.GetAsset<ProductDefinition>("cardboard")) > 0);
			Assert.True(MoneyManager.instance.GetBalance(money) < balance);
		}

		[Fact]
		public void FactoryWithoutItsIngredientsProducesNothingAndShowsWhy()
		{
			GameStart.NewGame();
			Building factory = Build("cardboardfactory", 20, 20);
			// Clicking the factory by its object name opens its panel, whose recipe buttons are
			// named after the recipes.
			GameStart.Click(factory.name);
			GameStart.RunUntil(() => GameObject.Find("cardboardgrain"), 30);
			GameStart.Click("cardboardgrain");
			Assert.Equal("cardboardgrain", factory.recipeUser.currentRecipe.name);
			TMPro.TextMeshProUGUI notifications = Object.FindObjectOfType<BuildingPanelViewModel>().transform.Find("Notifications").GetComponent<TMPro.TextMeshProUGUI>();
			// The notifications label fills in later than the recipe is chosen, so the test waits
			// for it.
			GameStart.RunUntil(() => notifications.text.Contains("Missing"), 3000);
			Assert.Equal("Notifications: Missing ingredients", notifications.text);
			Assert.Equal(0, factory.recipeUser.totalProduced);
		}
	}
}
