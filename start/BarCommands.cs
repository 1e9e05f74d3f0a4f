using System;
using System.Linq;
using ProjectAutomata;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The construction bar's other commands (start/Building.cs registers them): Overpasses opens the bridges and tunnels menu (the
	/// networks' bridge and tunnel tiers, data/base/content/net-*-ui.json), whose entries start the overpass mode (a piece of network
	/// dragged over another, on ramps) and the tunnel mode (a click on a tunnel's mouth, which the wormhole manager finds under hills).
	/// The road's one-way config adds a one-way entry to the Networks menu and to this one: a one-way road lets traffic go the way
	/// that it was dragged only (the road's one-way module, start/Transport.cs). Eyedropper: a click on one of the player's buildings
	/// starts placing another of it, which takes its settings; with Left Ctrl held, a click on one and then on another of its kind
	/// copies the first one's settings (its name, its destinations) to the second. Pollution (with pollution on) lists the buildings of
	/// the pollution category: the soil cleaner takes a water a day and, while it has it, cleans the ground under it (the CPU strategy
	/// paints its tiles clean each day); its panel's Cleaning tab (PollutionUIView) shows its water and its cleaning.
	/// </summary>
	public static class BarCommands
	{
		/// <summary>The road's one-way config, a field that the content model leaves out.</summary>
		public static void Register()
		{
			ConnectivityNetworkUiConfig roads = Data<ConnectivityNetworkUiConfig>("roads");
			roads.oneWay = new ConnectivityNetworkUiConfig.OneWayConfig { enabled = true, displayName = "One-way road", description = "Traffic goes the way that the road was dragged." };
			roads.oneWayBridges = new ConnectivityNetworkUiConfig.OneWayConfig { enabled = true, displayName = "One-way road overpass" };
			roads.oneWayTunnels = new ConnectivityNetworkUiConfig.OneWayConfig { enabled = true, displayName = "One-way road tunnel" };
			GameObject cleaner = Data<ProjectAutomata.Building>("cleaner").gameObject;
			cleaner.AddComponent<BuildingEfficiency>();
			PollutionManagementBuilding cleaning = cleaner.AddComponent<PollutionManagementBuilding>();
			cleaning.products = new ProductList(new[] { new Product { _definition = Data<ProductDefinition>("water"), amount = 1 } });
			cleaning.daysToCleanup = 1;
			cleaning.terrain = PollutionManager.Terrain.GROUND;
			GameScene.Set(cleaning, "cleanAmount", 1f);
			cleaner.AddComponent<CleanerWarehouseClient>();
			GameData.instance.RegisterObject(CleaningModule());
			GameData.instance.RegisterObject(Asset<InputButton>("EyedropperSettings", b => { b.displayName = "Copy settings only"; b.keys = new[] { new Key { keyCode = KeyCode.LeftControl } }; }));
		}

		public static void Setup(GameObject modes, GameObject ui)
		{
			Child(nameof(BuildModeOverPasses), modes).AddComponent<BuildModeOverPasses>();
			BuildModeConnectivityWormholes tunnels = Child(nameof(BuildModeConnectivityWormholes), modes).AddComponent<BuildModeConnectivityWormholes>();
			tunnels.highlightMaterial = new Material((Shader)null) { name = "TunnelHighlight" };
			BuildEyedropperMode eyedropper = Child(nameof(BuildEyedropperMode), modes).AddComponent<BuildEyedropperMode>();
			GameScene.Set(eyedropper, "eyeDropperSettingsOnlyModeButton", Data<InputButton>("EyedropperSettings"));
			eyedropper.replaceMaterial = new Material((Shader)null) { name = "Eyedropper" };
		}

		// The building panel's Cleaning tab: the cleaner's water, its use a cleaning, the days that a cleaning takes and those left.
		static BuildingPanelModule CleaningModule()
		{
			BuildingPanelModule module = Warehouses.Module("Cleaning", 3, typeof(PollutionManagementBuilding));
			PollutionUIView view = module.gameObject.AddComponent<PollutionUIView>();
			module.gameObject.AddComponent<DataBindingStaticRoot>().boundObject = view;
			foreach (string member in new[] { nameof(PollutionUIView.resourceAmount), nameof(PollutionUIView.resourceUsage), nameof(PollutionUIView.daysToCleanup), nameof(PollutionUIView.cleanDaysRemaining) })
				Tools.Text(module.gameObject, member, typeof(PollutionUIView), member, member + ": ");
			return module;
		}

		/// <summary>
		/// The script's `spot` verb, the player's eye on a random world: `spot flat DX DY` moves the pointer DX, DY tiles off the centre
		/// of the first square of free land at one height (3 tiles around it), `spot tunnel` onto the mouth of the first tunnel that the
		/// wormhole manager found with free land before it and past its other end (a short one from west to east with room for buildings on both
		/// sides, 8 tiles apart at most, where there is one; `spot tunnel west` and `spot tunnel east`: 2 tiles west of its mouth and east of its other end, where
		/// a building's road connection is on the tunnel's road), `spot shoretunnel` of the first with water before it,
		/// `spot hq` (or `spot hq DX DY`, DX, DY tiles off it) onto the centre of another square of flat land, where the headquarters fit, `spot hq away` onto one outside
		/// the region of the town that `click Town center` opens, `spot bare DX DY` DX, DY tiles off the centre of a third, with no ore within a harvester's reach (2 tiles)
		/// of it, `spot nooffer` onto one in a region whose town has no contract offer now, `spot wide DX DY` DX, DY tiles off the centre of a square of flat free land
		/// 6 tiles around, away from the headquarters' (where the world has none, onto the map's corner tile); where the tile is off the screen (or at its edge, where
		/// the pointer scrolls) or at another place than the last spot's, the camera looks at it first and the pointer is right on the next spot, as with `coast`.
		/// </summary>
		public static void Spot(string arg)
		{
			string[] args = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (spotWorld != World.instance)
			{
				// Found once a world, before the player builds on it.
				spotWorld = World.instance;
				lastPlace = null;
				flat = FlatSquare();
				hq = FlatSquare(flat);
				bare = FlatSquare(hq, t => Tile.Distance(t, flat) > 5f && !ResourceNode.All.Any(t, 2f));
				Region town = GameObject.Find("Town center")?.GetComponent<ProjectAutomata.Building>().region;
				away = FlatSquare(flat, t => town == null || !RegionManager.instance.TileBelongsToRegion(t, town));
				wide = FlatSquare(hq, around: 6);
				tunnel = Tunnel(Free, true);
				if (tunnel.mouth < 0)
					tunnel = Tunnel(Free);
			}
			int centre = args[0] == "flat" ? flat : args[0] == "bare" ? bare : args[0] == "wide" ? wide : args[0] == "hq" ? (args.Length == 2 ? away : hq)
				: args[0] == "nooffer" ? FlatSquare(flat, t => RegionManager.instance.GetRegionByTile(t) is Region region && region.settlement && !region.settlement.contracts.hasContract)
				: args[0] == "shoretunnel" ? Tunnel(World.Water.IsWater).mouth
				: tunnel.mouth < 0 ? -1 : args.Length == 1 ? tunnel.mouth : args[1] == "west" ? tunnel.mouth - 2 : tunnel.exit + 2;
			int tile = centre < 0 ? -1 : centre + (args.Length > 2 ? int.Parse(args[1]) + int.Parse(args[2]) * World.Size : 0);
			if (tile < 0)
			{
				Debug.Log("spot " + arg + ": none in this world, the map's corner instead");
				tile = 0;
			}
			Tile.GetCoordinates(tile, out int x, out int y);
			Debug.Log("spot " + arg + ": tile " + x + " " + y);
			Vector3 screen = Camera.main.WorldToScreenPoint(Tile.GetPositionTileCenter(tile) + Vector3.up * World.Height.GetTileHeightFloat(tile, 0f, false));
			// Within the screen's edge border (8 pixels, start/GameTools.cs) the pointer would scroll the camera: off the screen too.
			string place = args[0] == "hq" && args.Length == 2 ? arg : args[0];
			if (place != lastPlace || screen.z <= 0f || screen.x < 8f || screen.y < 8f || screen.x > Screen.width - 8 || screen.y > Screen.height - 8)
			{
				// The camera looks at it, so that what is laid around it stays on the screen; the pointer waits in the middle, as the tile is there once the camera has moved.
				CameraManager.instance.LookAt(tile);
				Input.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f));
			}
			else
				Program.PointAtTile(x, y);
			lastPlace = place;
		}

		static World spotWorld;
		static int flat, hq, bare, away, wide;
		static (int mouth, int exit) tunnel;
		static string lastPlace;

		public static bool Free(int tile) => !World.Water.IsWater(tile) && !World.Block.IsBlocked(tile, BlockReason.CantBuildNetwork | BlockReason.CantTerraform | BlockReason.NonFlat);

		/// <summary>The centre of the first square of free land at one height, 3 tiles around it (or more), 20 tiles off the map's edges (and 5 more than that off another's centre; each tile passing the test, where given).</summary>
		public static int FlatSquare(int other = -1, Func<int, bool> test = null, int around = 3)
		{
			for (int y = 20; y < World.Size - 20; y++)
				for (int x = 20; x < World.Size - 20; x++)
				{
					if (other >= 0 && Mathf.Abs(x - Tile.GetCoordinates(other).x) <= 5 + around && Mathf.Abs(y - Tile.GetCoordinates(other).y) <= 5 + around)
						continue;
					int height = World.Height.GetMaxHeight(Tile.GetIndex(x, y));
					if (Enumerable.Range(-around, 2 * around + 1).All(i => Enumerable.Range(-around, 2 * around + 1).All(j => Free(Tile.GetIndex(x + i, y + j)) && (test == null || test(Tile.GetIndex(x + i, y + j))) && World.Height.GetMaxHeight(Tile.GetIndex(x + i, y + j)) == height)))
						return Tile.GetIndex(x, y);
				}
			return -1;
		}

		/// <summary>The first tunnel (its mouth and its other end) that the wormhole manager found whose tile before it passes the test, with free land past its other end, 10 tiles off the map's edges
		/// (eastward: a short one from west to east, at most 4 tiles, no road yet before or past it, with room for a building on the tile before its way in and on the tile past its way out).</summary>
		public static (int mouth, int exit) Tunnel(Func<int, bool> before, bool eastward = false)
		{
			foreach (var (mouth, exit) in WormholeManager.instance.wormholes.GetSafe(WormholeType.TUNNEL).OrderBy(w => w.Key))
			{
				byte dir = Tile.GetDirectionNonAdjacent(mouth, exit);
				int ahead = Tile.Move(mouth, Tile.InvertDirection(dir)), past = Tile.Move(exit, dir);
				Tile.GetCoordinates(mouth, out int x, out int y);
				if (x > 10 && y > 10 && x < World.Size - 10 && y < World.Size - 10 && Tile.IsValid(ahead) && Tile.IsValid(past) && before(ahead) && Free(past)
					&& (!eastward || dir == (byte)Direction.East && exit - mouth <= 4 && !World.Block.IsBlocked(ahead, BlockReason.Road) && !World.Block.IsBlocked(past, BlockReason.Road)
					&& !World.Block.IsBlocked(ahead - 1, BlockReason.CantBuild) && !World.Block.IsBlocked(past + 1, BlockReason.CantBuild)))
					return (mouth, exit);
			}
			return (-1, -1);
		}
	}
}
