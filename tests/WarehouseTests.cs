using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
	/// <summary>
	/// Warehouses and destinations chosen by hand, in a new game with the player's buildings placed by the game's own code along a
	/// road: a grain farm, a warehouse and a bread factory that bakes from grain.
	/// </summary>
	public class WarehouseTests : System.IDisposable
	{
		readonly ITestOutputHelper output;
		public WarehouseTests(ITestOutputHelper output) { this.output = output; }
		public void Dispose() => GameStart.Quit();

		static Building Build(string name, int x, int y)
		{
			Building building = Building.Create(GameData.instance.GetAsset<Building>(name), x, y, Direction.South, Player.localPlayer);
			Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (r, b) => r.OnBuilt(b));
			return building;
		}

		static ProductDefinition Grain => GameData.instance.GetAsset<ProductDefinition>("grain");

		/// <summary>A new game with the buildings in a row on free land, three tiles apart, and a road along their connections.</summary>
		static Building[] Row(params string[] names)
		{
			GameStart.NewGame();
			int width = names.Length * 3 + 1;
			for (int y = 2; y < World.Size - 4; y++)
				for (int x = 2; x < World.Size - width - 2; x++)
					if (Enumerable.Range(x, width).All(tx => Enumerable.Range(y, 2).Select(ty => Tile.GetIndex(tx, ty)).All(t => !World.Block.IsBlocked(t) && !World.Water.IsWater(t))))
					{
						Building[] buildings = names.Select((n, i) => Build(n, x + 1 + 3 * i, y)).ToArray();
						Assert.True(ConnectivityNetworks.Road.realityLayer.PlacePathAndValidate(Enumerable.Range(x + 1, width - 2).Select(tx => Tile.GetIndex(tx, y + 1)).ToList(), Player.localPlayer));
						return buildings;
					}
			throw new System.InvalidOperationException("no free land");
		}

		[Fact]
		public void WarehouseTakesInAndHandsOut()
		{
			Building[] b = Row("grainfarm", "warehouse", "breadfactory");
			Building farm = b[0], warehouse = b[1], factory = b[2];
			farm.storage.Put(Grain, 4);
			int stored = 0;
			GameStart.RunUntil(() => { stored = Mathf.Max(stored, warehouse.storage.Count(Grain)); return factory.storage.Count(Grain) > 0; }, 3000);
			output.WriteLine($"farm {farm.storage.Count(Grain)} wh {warehouse.storage.Count(Grain)} factory {factory.storage.Count(Grain)} stored {stored}");

			Assert.True(stored > 0, "the warehouse took the grain in");
			Assert.True(factory.storage.Count(Grain) > 0, "the warehouse handed it out");
		}
	
		[Fact]
		public void DestinationChosenByHandGetsTheGoods()
		{
			Building[] b = Row("grainfarm", "breadfactory");
			Building farm = b[0], factory = b[1];
			farm.storage.Put(Grain, 4);
			foreach (string name in new[] { "Grain farm", "Storage", "ChooseDestination" })
			{
				GameStart.Click(name);
				EngineLoop.RunFrames(15);
			}
			Assert.True(farm.GetComponent<ManualDestinationManager>().slots[0].product == Grain);
			EngineLoop.RunFrames(30);
			GameStart.Click("To " + factory.buildingName);
			ManualDestinationSlot slot = farm.GetComponent<ManualDestinationManager>().slots[0];
			output.WriteLine($"slot {slot.product} -> {slot.destination}, options {farm.logistics.options}");
			GameStart.RunUntil(() => factory.storage.Count(Grain) > 0, 3000);
			output.WriteLine($"farm {farm.storage.Count(Grain)} factory {factory.storage.Count(Grain)}");

			Assert.Equal(factory.logistics, slot.destination);
			Assert.True(factory.storage.Count(Grain) > 0);
		}
	}
}
