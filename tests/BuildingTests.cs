using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Building placement from the construction bar with the pointer, the refused placements, the undo, and demolishing a building with its refund and a piece of road.</summary>
	public class BuildingTests
	{
		// The first tile whose 3x3 footprint is all free, flat land (or, with water, all sea).
		static int Tile(bool water)
		{
			for (int y = 4; y < World.Size - 4; y++)
				for (int x = 4; x < World.Size - 4; x++)
				{
					int[] around = Enumerable.Range(0, 9).Select(i => ProjectAutomata.Tile.GetIndex(x + i % 3 - 1, y + i / 3 - 1)).ToArray();
					bool fits = water ? around.All(World.Water.IsWater) : around.All(t => !World.Block.IsBlocked(t, BlockReason.CantBuild));
					if (fits)
						return ProjectAutomata.Tile.GetIndex(x, y);
				}
			return -1;
		}

		// Points at the tile, clicks and waits for the building to fall into place.
		static void ClickAt(int tile)
		{
			ProjectAutomata.Tile.GetCoordinates(tile, out int x, out int y);
			Start.Program.PointAtTile(x, y);
			EngineLoop.RunFrames(3);
			GameStart.Press(KeyCode.Mouse0);
			EngineLoop.RunFrames(60);
		}

		// Clicks the bar's command and then, once its menu shows it, the entry.
		static void Open(string command, string entry)
		{
			if (command != null) GameStart.Click(command);
			GameStart.RunUntil(() => GameObject.Find(entry), 30);
			GameStart.Click(entry);
		}

		static void Drag(int from, int to)
		{
			ProjectAutomata.Tile.GetCoordinates(from, out int x, out int y);
			Start.Program.PointAtTile(x, y);
			EngineLoop.RunFrames(2);
			Input.SetKey(KeyCode.Mouse0, true);
			EngineLoop.RunFrames(2);
			ProjectAutomata.Tile.GetCoordinates(to, out x, out y);
			Start.Program.PointAtTile(x, y);
			EngineLoop.RunFrames(2);
			Input.SetKey(KeyCode.Mouse0, false);
			EngineLoop.RunFrames(2);
		}

		static double Balance => MoneyManager.instance.GetBalance(Player.localPlayer.money);

		static string Tooltip => SimpleTooltip.instance.gameObject.activeSelf ? SimpleTooltip.instance.Text.text : null;

		// A new game with the headquarters placed from the menu that the new world opens; returns its tile.
		static int NewGameWithHeadquarters()
		{
			GameStart.NewGame();
			// The camera takes its place a moment after the world is ready.
			GameStart.RunUntil(() => !float.IsNaN(Camera.main.transform.position.x), 200);
			Open(null, "Headquarters");
			int hq = Tile(false);
			ClickAt(hq);
			Assert.True(Player.localPlayer.hqBuilt);
			Assert.Equal("headquarters", BuildingManager.instance.GetBuilding(hq).prefab.name);
			return hq;
		}

		[Fact]
		public void PlacesBuildingsFromTheConstructionBar()
		{
			try
			{
				NewGameWithHeadquarters();
				Open("GATHERERS", "Mine");
				int tile = Tile(false), before = (int)Balance;
				ClickAt(tile);
				Assert.Equal("mine", BuildingManager.instance.GetBuilding(tile).prefab.name);
				Assert.Equal(before - 50000, (int)Balance);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void RefusesWaterATakenPlaceAndTooLittleMoney()
		{
			try
			{
				int hq = NewGameWithHeadquarters();
				Open("GATHERERS", "Mine");
				int count = BuildingManager.instance.buildingsList.Count;
				// The map's corner too, where the footprint reaches off the map; the held mine follows the pointer there.
				foreach (int tile in new[] { Tile(true), hq, 0 })
				{
					ClickAt(tile);
					Assert.Equal("Invalid placement: The ground must be free, flat land", Tooltip);
					Vector3 held = Object.FindObjectOfType<BuildBuildingMode>().currentVisual.transform.position;
					Assert.Equal(World.Pos(tile).x, held.x);
					Assert.Equal(World.Pos(tile).z, held.z);
				}
				MoneyManager.instance.SetBalance(Player.localPlayer.money, 10000);
				ClickAt(Tile(false));
				Assert.Equal("Invalid placement: Not enough money", Tooltip);
				Assert.Equal(count, BuildingManager.instance.buildingsList.Count);
				Assert.Equal(10000, Balance);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void UndoesThePlacementAndDemolishesABuildingWithARefundAndARoadPiece()
		{
			try
			{
				NewGameWithHeadquarters();
				GameStart.Click("Pause");
				double before = Balance;
				Open("FACTORIES", "Cardboard factory");
				int tile = Tile(false);
				ClickAt(tile);
				Assert.Equal(before - 100000, Balance);
				// While paused, the bar's undo takes the placement back with all its cost.
				GameStart.Click("UNDO");
				EngineLoop.RunFrames(2);
				Assert.False(BuildingManager.instance.GetBuilding(tile));
				Assert.Equal(before, Balance);

				Open("FACTORIES", "Cardboard factory");
				ClickAt(tile);
				GameStart.Click("Speed1");
				GameStart.Click("DEMOLISH");
				ClickAt(tile);
				GameStart.RunUntil(() => GameObject.Find("Demolish it"), 30);
				Assert.Equal("Demolish for a refund of $75k", GameStart.Text("Refund"));
				double paid = Balance;
				GameStart.Click("Demolish it");
				EngineLoop.RunFrames(2);
				Assert.False(BuildingManager.instance.GetBuilding(tile));
				Assert.Equal(paid + 75000, Balance, 0);

				// A piece of road, laid from the bar's networks menu, goes with no popup and no refund.
				Open("NETWORKS", "Road");
				Drag(tile - 1, tile + 1);
				Assert.True(ConnectivityNetworks.Road.realityLayer.At(tile));
				GameStart.Press(KeyCode.Mouse1);
				GameStart.Click("DEMOLISH");
				paid = Balance;
				ClickAt(tile);
				Assert.False(ConnectivityNetworks.Road.realityLayer.At(tile));
				Assert.True(ConnectivityNetworks.Road.realityLayer.At(tile + 1));
				Assert.Equal(paid, Balance, 0);
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
