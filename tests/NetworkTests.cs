using System;
using System.Linq;
using System.Threading;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Roads laid and terraforming through the construction bar's menus and the pointer on the world, once the headquarters stand (the bar's
	/// other menus take no click before): a road dragged from tile to tile is built and paid for, one dragged onto water is refused; raise and
	/// flatten change the heights and pay, in the region whose permit the headquarters give.
	/// </summary>
	public class NetworkTests : IDisposable
	{
		public void Dispose() => GameStart.Quit();

		static double Balance => ManagerBehaviour<MoneyManager>.instance.GetBalance(Player.localPlayer.Get<IMoneyAgent>());

		// The first tile of a row of free, dry, flat land tiles of the given length, with free land for the given margin around it.
		static int FreeRow(int length, int margin = 0, Region region = null)
		{
			for (int y = 20; y < World.Size - 20; y++)
				for (int x = 20; x < World.Size - 20 - length; x++)
					if (Enumerable.Range(x - margin, length + 2 * margin).All(i => Enumerable.Range(y - margin, 2 * margin + 1).All(j => Free(Tile.GetIndex(i, j)))))
						if (!region || RegionManager.instance.GetRegionByTile(Tile.GetIndex(x, y)) == region && RegionManager.instance.GetRegionByTile(Tile.GetIndex(x + length, y)) == region)
							return Tile.GetIndex(x, y);
			return -1;
		}

		static bool Free(int tile) => !World.Water.IsWater(tile) && !World.Block.IsBlocked(tile, BlockReason.CantBuildNetwork | BlockReason.CantTerraform | BlockReason.NonFlat);

		// The heights of a tile's corners, summed.
		static int Corners(int tile)
		{
			Tile.GetCoordinates(tile, out int x, out int y);
			return World.Height.GetHeight(TileEdge.GetIndex(x, y)) + World.Height.GetHeight(TileEdge.GetIndex(x + 1, y)) + World.Height.GetHeight(TileEdge.GetIndex(x, y + 1)) + World.Height.GetHeight(TileEdge.GetIndex(x + 1, y + 1));
		}

		// A new game, once the camera has come to the world (it moves in over the frames after the world is ready), with the headquarters
		// placed from the bar's administrative menu on free ground; the bar's menu of the command is then opened.
		static int NewGame(string command)
		{
			GameStart.NewGame();
			GameStart.RunUntil(() => !float.IsNaN(Camera.main.transform.position.x), 300);
			GameStart.Click("Headquarters");
			int hq = FreeRow(3, 2) + 1;
			Tile.GetCoordinates(hq, out int x, out int y);
			Start.Program.PointAtTile(x, y);
			EngineLoop.RunFrames(3);
			GameStart.Press(KeyCode.Mouse0);
			GameStart.RunUntil(() => Player.localPlayer.hqBuilt, 120);
			Assert.True(Player.localPlayer.hqBuilt);
			GameStart.Click(command);
			GameStart.RunUntil(() => GameObject.Find("Menu/Groups") && GameObject.Find("Menu/Groups").transform.childCount > 0, 30);
			EngineLoop.RunFrames(10);
			return hq;
		}

		static void Drag(int from, int to)
		{
			Tile.GetCoordinates(from, out int x, out int y);
			Start.Program.PointAtTile(x, y);
			EngineLoop.RunFrames(2);
			Input.SetKey(KeyCode.Mouse0, true);
			EngineLoop.RunFrames(2);
			Tile.GetCoordinates(to, out x, out y);
			Start.Program.PointAtTile(x, y);
			EngineLoop.RunFrames(2);
			Input.SetKey(KeyCode.Mouse0, false);
			EngineLoop.RunFrames(2);
		}

		[Fact]
		public void RoadLaidAndPaid()
		{
			NewGame("NETWORKS");
			int start = FreeRow(8);
			double before = Balance;
			GameStart.Click("Road");
			Drag(start, start + 7);
			ConnectivityNetworkLayer road = ConnectivityNetworks.Road.realityLayer;
			Assert.True(Enumerable.Range(start, 8).All(t => road.At(t)));
			Assert.Equal(8 * 1000.0, before - Balance, 1);
		}

		// A road piece is drawn at the scale of its prefab (a piece taken from the pool keeps the scale it was first drawn at).
		[Fact]
		public void RoadPieceDrawnAtItsPrefabsScale()
		{
			NewGame("NETWORKS");
			int start = FreeRow(3);
			ConnectivityNetworkLayerVisualizations viz = ConnectivityNetworks.Road.realityLayer.viz;
			foreach (ulong state in viz.GetMainVisualizationStates()) viz.GetVisualizationPrefab(state).transform.localScale = new Vector3(1f, 2f, 1f);
			GameStart.Click("Road");
			Drag(start, start + 2);
			Assert.Contains(new Vector3(1f, 2f, 1f), Enumerable.Range(start, 3).Select(t => viz.GetVisualization(t).transform.GetChild(0).localScale));
		}

		[Fact]
		public void PieceOntoWaterRefused()
		{
			NewGame("NETWORKS");
			int start = FreeRow(2);
			int water = Enumerable.Range(0, World.SizeIndex).First(t => World.Water.IsWater(t));
			double before = Balance;
			GameStart.Click("Road");
			Drag(start, water);
			Assert.False(ConnectivityNetworks.Road.realityLayer.At(start));
			Assert.Equal(before, Balance);
		}

		// The camera on the map's corner tile and the pointer past the edge, where the ray meets only the water plane: the road mode takes no
		// tile there and throws nothing, hovering or pressed.
		[Fact]
		public void PointerPastTheEdgeTakesNoTile()
		{
			NewGame("NETWORKS");
			GameStart.Click("Road");
			ManagerBehaviour<CameraManager>.instance.LookAt(0);
			EngineLoop.RunFrames(2);
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(-8f, World.Water.waterLevel, -8f)));
			string exception = null;
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) exception = text; };
			Application.logMessageReceived += log;
			EngineLoop.RunFrames(2);
			Input.SetKey(KeyCode.Mouse0, true);
			EngineLoop.RunFrames(2);
			Input.SetKey(KeyCode.Mouse0, false);
			EngineLoop.RunFrames(2);
			Application.logMessageReceived -= log;
			Assert.Equal(-8, MousePos.tileY);
			Assert.Null(exception);
		}

		[Fact]
		public void TerraformRaisesFlattensAndPays()
		{
			int hq = NewGame("TERRAFORMING");
			Region region = RegionManager.instance.GetRegionByTile(hq);
			Assert.True(ManagerBehaviour<PermitManager>.instance.CanTerraformAt(Player.localPlayer, hq));
			Assert.True(GameParametersManager.instance.difficulty.terraforming && !GameParametersManager.instance.difficulty.infiniteMoney);
			int start = FreeRow(6, 4, region);
			int ground = Corners(start);
			double before = Balance;

			// Raise: a drag selects the ground, the pointer going up the screen raises it, a click applies it (above $10k, once confirmed).
			GameStart.Click("Raise or Lower");
			Drag(start, start + 2);
			Input.SetMousePosition(Input.mousePosition + Vector3.up * 40f);
			EngineLoop.RunFrames(3);
			GameStart.Press(KeyCode.Mouse0);
			Confirm();
			int raised = Corners(start);
			Assert.True(raised > ground);
			Assert.True(Balance < before);

			// Flatten: a drag from the untouched ground back over the raised levels it to the height where it began.
			double paid = Balance;
			GameStart.Press(KeyCode.Mouse1);
			GameStart.Click("TERRAFORMING");
			GameStart.RunUntil(() => GameObject.Find("Flatten"), 30);
			GameStart.Click("Flatten");
			Drag(start + 5, start);
			Confirm();
			Assert.True(Corners(start) < raised);
			Assert.True(Balance < paid);

			// Raise again: a press released on the next frame selects the corner under the pointer, which the pointer going up raises.
			int flat = Corners(start);
			GameStart.Press(KeyCode.Mouse1);
			GameStart.Click("TERRAFORMING");
			GameStart.RunUntil(() => GameObject.Find("Raise or Lower"), 30);
			GameStart.Click("Raise or Lower");
			Tile.GetCoordinates(start, out int x, out int y);
			Start.Program.PointAtTile(x, y);
			EngineLoop.RunFrames(2);
			GameStart.Press(KeyCode.Mouse0);
			Input.SetMousePosition(Input.mousePosition + Vector3.up * 40f);
			EngineLoop.RunFrames(3);
			GameStart.Press(KeyCode.Mouse0);
			Confirm();
			Assert.True(Corners(start) > flat);
		}

		// A road laid north to south across the middle of a flat square, and the bridges and tunnels menu opened.
		static int RoadAcrossFlatSquare()
		{
			NewGame("NETWORKS");
			int c = Start.BarCommands.FlatSquare();
			ManagerBehaviour<CameraManager>.instance.LookAt(c);
			GameStart.Click("Road");
			Drag(c - 2 * World.Size, c + 2 * World.Size);
			GameStart.Press(KeyCode.Mouse1);
			GameStart.Click("OVERPASSES");
			GameStart.RunUntil(() => GameObject.Find("Road overpass"), 30);
			return c;
		}

		// The road's bridges and tunnels after an overpass dragged from one tile to another.
		static TunnelBridgeModule Overpass(int from, int to)
		{
			GameStart.Click("Road overpass");
			Drag(from, to);
			return ConnectivityNetworks.Road.realityLayer.GetModule<TunnelBridgeModule>();
		}

		static void ClickTile(int tile)
		{
			ManagerBehaviour<CameraManager>.instance.LookAt(tile);
			EngineLoop.RunFrames(2);
			Tile.GetCoordinates(tile, out int x, out int y);
			Start.Program.PointAtTile(x, y);
			EngineLoop.RunFrames(2);
			GameStart.Press(KeyCode.Mouse0);
		}

		// An overpass from the bridges and tunnels menu over a road (a piece on ramps: approach, ramp, ramp, departure) and a road tunnel
		// through a hill (a click on its mouth), each built and paid for; a truck's way goes over the one and through the other.
		[Fact]
		public void OverpassAndTunnelBuiltAndPaid()
		{
			int c = RoadAcrossFlatSquare();
			double before = Balance;
			TunnelBridgeModule bridges = Overpass(c - 2, c + 2);
			Assert.True(bridges.TryGetBridgeExit(c - 1, out int exit) && exit == c + 1);
			Assert.True(ConnectivityNetworks.Road.realityLayer.At(c - 2) && ConnectivityNetworks.Road.realityLayer.At(c + 2));
			Assert.Equal(10000.0, before - Balance, 1);
			Assert.True(Route(c - 2, c + 2));

			var (mouth, end) = Start.BarCommands.Tunnel(t => !World.Water.IsWater(t) && !World.Block.IsBlocked(t, BlockReason.CantBuildNetwork | BlockReason.NonFlat));
			before = Balance;
			GameStart.Click("Road tunnel");
			ClickTile(mouth);
			Assert.True(bridges.TryGetBridgeOrTunnelExit(mouth, out exit) && exit == end);
			Assert.True(Balance < before);
			Assert.True(Route(mouth, end));
		}

		// The tunnel mode on a tunnel along the map's top row: its highlight takes the tiles' corners there and throws nothing.
		[Fact]
		public void TunnelHighlightAtTheMapsEdge()
		{
			RoadAcrossFlatSquare();
			int mouth = WormholeManager.instance.wormholes.GetSafe(WormholeType.TUNNEL)
				.First(w => Tile.GetCoordinates(w.Key).y == World.Size - 1 && Tile.GetCoordinates(w.Value).y == World.Size - 1).Key;
			string exception = null;
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) exception = text; };
			Application.logMessageReceived += log;
			GameStart.Click("Road tunnel");
			ClickTile(mouth);
			Application.logMessageReceived -= log;
			Assert.Null(exception);
		}

		// An overpass whose ramp would stand on the road is refused, as is a tunnel whose way in lies in the water; neither costs anything.
		[Fact]
		public void OverpassOnTheRoadAndTunnelFromTheWaterRefused()
		{
			int c = RoadAcrossFlatSquare();
			double before = Balance;
			TunnelBridgeModule bridges = Overpass(c - 1, c + 3);
			Assert.False(bridges.TryGetBridgeExit(c, out _));
			Assert.False(ConnectivityNetworks.Road.realityLayer.At(c + 3));

			int mouth = Start.BarCommands.Tunnel(World.Water.IsWater).mouth;
			GameStart.Click("Road tunnel");
			ClickTile(mouth);
			Assert.False(bridges.TryGetBridgeOrTunnelExit(mouth, out _));
			Assert.Equal(before, Balance);
		}

		// The Networks menu's one-way entry (the road's one-way config) lays a road whose traffic goes the way that it was dragged: a truck's
		// way finds it from its first tile to its last, not back.
		[Fact]
		public void OneWayRoadKeepsItsDirection()
		{
			NewGame("NETWORKS");
			int c = Start.BarCommands.FlatSquare();
			ManagerBehaviour<CameraManager>.instance.LookAt(c);
			GameStart.Click("One-way road");
			Drag(c - 2, c + 2);
			ConnectivityNetworkLayer road = ConnectivityNetworks.Road.realityLayer;
			Assert.True(road.GetModule<OneWayTraversabilityModule>().IsOneWayTile(c));
			Assert.True(Route(c - 2, c + 2));
			Assert.False(Route(c + 2, c - 2));
		}

		// Whether a truck finds a way on the roads (the search may run on another thread).
		static bool Route(int from, int to)
		{
			Path path = ConnectivityNetworks.Road.vehiclePathfinder.FindPath(from, to);
			SpinWait.SpinUntil(() => path.isReady, 5000);
			return path.wasFound;
		}

		static void Confirm()
		{
			EngineLoop.RunFrames(20);
			if (GameObject.Find("ConfirmTerraform"))
				GameStart.Click("ConfirmTerraform");
		}
	}
}
