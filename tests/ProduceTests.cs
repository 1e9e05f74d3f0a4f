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
		static Building Build(string prefab, int x, int y, Building hub = null)
		{
			Building building = Building.Create(GameData.instance.GetAsset<Building>(prefab), x, y, Direction.South, Player.localPlayer, hub?.gameObject);
			Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (r, b) => r.OnBuilt(b));
			return building;
		}

		[Fact]
		public void HarvesterMinesOreNextToItsNode()
		{
			GameStart.NewGame();
			ResourceNode node = Object.FindObjectsOfType<ResourceNode>().First(n => n.resourceAmount > 0);
			Tile.GetCoordinates(Tile.GetIndex(node.transform.position), out int x, out int y);
			int before = node.resourceAmount;
			Building hub = Build("orehub", x + 2, y);
			Building harvester = Build("oreharvester", x + 1, y, hub);
			GameStart.RunUntil(() => harvester.GetComponent<IProductStorage>().Count(node.resourceProduct) > 0, 2000);
			output.WriteLine($"{before} -> {node.resourceAmount}, flags {harvester.buildingStateFlags} {hub.buildingStateFlags}");
			Assert.True(harvester.GetComponent<IProductStorage>().Count(node.resourceProduct) > 0);
			Assert.True(node.resourceAmount < before);
		}
	}
}
