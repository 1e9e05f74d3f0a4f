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

		// The eyedropper: a click on the player's bakery starts placing another, which takes its settings (a destination slot paused);
		// with the settings-only button held, a click on the first and then on the second copies the first's settings again. A click on a
		// building that is not the player's (a town's) starts nothing.
		[Fact]
		public void EyedropperPlacesAnotherAndCopiesItsSettings()
		{
			try
			{
				NewGameWithHeadquarters();
				Open("FACTORIES", "Bakery");
				int first = Tile(false);
				ClickAt(first);
				GameStart.Press(KeyCode.Mouse1);
				Building bakery = BuildingManager.instance.GetBuilding(first);
				ManualDestinationSlot slot = bakery.GetComponent<ManualDestinationManager>().slots[0];
				slot.paused = true;
				GameStart.Click("EYEDROPPER");
				ClickAt(first);
				Assert.Equal(bakery.prefab, BuildBuildingMode.instance.currentPrefab);
				double before = Balance;
				int second = Tile(false);
				ClickAt(second);
				Building copy = BuildingManager.instance.GetBuilding(second);
				Assert.Equal(bakery.prefab, copy.prefab);
				Assert.Equal(before - 100000, Balance);
				Assert.True(copy.GetComponent<ManualDestinationManager>().slots[0].paused);

				GameStart.Press(KeyCode.Mouse1);
				slot.paused = false;
				GameStart.Click("EYEDROPPER");
				Input.SetKey(KeyCode.LeftControl, true);
				ClickAt(first);
				ClickAt(second);
				Input.SetKey(KeyCode.LeftControl, false);
				Assert.False(copy.GetComponent<ManualDestinationManager>().slots[0].paused);
				Assert.False(BuildBuildingMode.instance.enabled);

				Building town = BuildingManager.instance.buildingsList.First(b => !(b.buildingOwner is Player));
				CameraManager.instance.LookAt(town.tile);
				EngineLoop.RunFrames(2);
				ClickAt(town.tile);
				Assert.Equal(town, BuildingManager.instance.GetBuilding(MousePos.tileIndex));
				Assert.False(BuildBuildingMode.instance.enabled);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		// The bar's Query command: it takes no click before the headquarters; after them it opens the query tool, which shows the building
		// under the pointer, and closes it.
		[Fact]
		public void QueryCommandOpensAndClosesTheQueryTool()
		{
			try
			{
				GameStart.NewGame();
				GameStart.RunUntil(() => !float.IsNaN(Camera.main.transform.position.x), 200);
				GameStart.Click("QUERY");
				Assert.False(QueryToolUI.instance.active);
				Open(null, "Headquarters");
				int hq = Tile(false);
				ClickAt(hq);
				GameStart.Click("QUERY");
				Assert.True(QueryToolUI.instance.active);
				Building building = BuildingManager.instance.buildingsList.First(b => !(b.GetOwner() is State));
				Input.SetMousePosition(Camera.main.WorldToScreenPoint(building.transform.position));
				EngineLoop.RunFrames(20);
				Assert.Equal(building.buildingName, GameStart.Text("UI/QueryTool/QueryWindow/Title"));
				GameStart.Click("QUERY");
				Assert.False(QueryToolUI.instance.active);
			}
			finally
			{
				GameStart.Quit();
			}
		}
	}
}
