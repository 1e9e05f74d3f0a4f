using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Carrying goods in a new game, with the player's buildings placed by the game's own code: a building's transport requests go
	/// through its transport manager to its vehicle dispatcher. A harvester's truck carries its ore to its hub on a road; a station's
	/// destination chosen by hand sends a train with the goods to another station on a rail, a boat to another harbour on the sea and a
	/// plane to another airport through the air.
	/// </summary>
	public class TransportTests : System.IDisposable
	{
		public void Dispose() => GameStart.Quit();

		/// <summary>The corner of free land, width by height tiles, nearest the map's corner.</summary>
		static (int x, int y) FreeLand(int width, int height)
		{
			for (int y = 2; y < World.Size - height - 2; y++)
				for (int x = 2; x < World.Size - width - 2; x++)
					if (Enumerable.Range(x, width).All(tx => Enumerable.Range(y, height).Select(ty => Tile.GetIndex(tx, ty)).All(t => !World.Block.IsBlocked(t) && !World.Water.IsWater(t))))
						return (x, y);
			throw new System.InvalidOperationException("no free land");
		}

		static Building Build(string name, int x, int y, Building hub = null, Direction direction = Direction.South)
		{
			Building building = Building.Create(GameData.instance.GetAsset<Building>(name), x, y, direction, Player.localPlayer, hub?.gameObject);
			Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (r, b) => r.OnBuilt(b));
			return building;
		}

		static void Lay(ConnectivityNetwork network, int x0, int x1, int y) =>
			Assert.True(network.realityLayer.PlacePathAndValidate(Enumerable.Range(x0, x1 - x0 + 1).Select(x => Tile.GetIndex(x, y)).ToList(), Player.localPlayer));

		static ProductDefinition Ore => GameData.instance.GetAsset<ProductDefinition>("ore");

		/// <summary>Sends the origin's goods of the product to the destination, as a destination chosen by hand does.</summary>
		static List<VehicleDispatchTicketState> Send(Building origin, Building destination, int amount)
		{
			origin.storage.Put(Ore, amount);
			ManualDestinationSlot slot = origin.manualDestinations.slots[0];
			slot.destination = destination.logistics;
			slot.product = Ore;
			var handled = new List<VehicleDispatchTicketState>();
			origin.GetComponent<BuildingTransportManager>().requestHandled += (t, request, state) => handled.Add(state);
			return handled;
		}

		/// <summary>
		/// A warehouse with its port (a harbour or an airport) built in its context, the port at x y facing the direction, the
		/// warehouse two tiles on, facing it: both connect to the road tile between them.
		/// </summary>
		static Building Port(string port, int x, int y, Direction direction)
		{
			int road = GameData.instance.GetAsset<Building>(port).connectionManager.connections.Single(c => c.network == "Road").GetConnectionTile(x, y, direction);
			Tile.GetCoordinates(road, out int rx, out int ry);
			Building warehouse = Build("warehouse", 2 * rx - x, 2 * ry - y, null, direction);
			Build(port, x, y, warehouse, direction);
			Assert.True(ConnectivityNetworks.Road.realityLayer.PlacePathAndValidate(new List<int> { road }, Player.localPlayer));
			return warehouse;
		}

		/// <summary>
		/// Sends the first warehouse's goods to the second by its port: the slot's destination, then its source chosen among the
		/// warehouse's modules as the slot's view model in the Destinations tab chooses it.
		/// </summary>
		static List<VehicleDispatchTicketState> SendByPort(Building from, Building to, int amount)
		{
			from.storage.Put(Ore, amount);
			ManualDestinationSlot slot = from.manualDestinations.slots[0];
			slot.destination = to.logistics;
			slot.product = Ore;
			ManualDestinationSlotViewModel view = new GameObject("Slot").AddComponent<ManualDestinationSlotViewModel>();
			view.slot = slot;
			view.destinationsManager = from.manualDestinations;
			EngineLoop.RunFrame();
			view.SetSourcePrefab(view.sources.Single(s => s.canSelect && !s.isDefault).sourcePrefab);
			var handled = new List<VehicleDispatchTicketState>();
			slot.source.transport.requestHandled += (t, request, state) => handled.Add(state);
			return handled;
		}

		static bool Driving<T>(System.Func<T, bool> loaded) where T : Vehicle => Object.FindObjectsOfType<T>().Any(v => v.isActiveAndEnabled && loaded(v));

		/// <summary>A new game with an ore harvester next to an ore node and its hub two tiles on, joined by a road along their connections or not.</summary>
		internal static (Building harvester, Building hub) HarvesterAndHub(bool road)
		{
			GameStart.NewGame();
			bool Free(int x, int y) => !World.Block.IsBlocked(Tile.GetIndex(x, y)) && !World.Water.IsWater(Tile.GetIndex(x, y));
			foreach (ResourceNode node in Object.FindObjectsOfType<ResourceNode>().Where(n => n.resourceAmount > 0))
			{
				Tile.GetCoordinates(Tile.GetIndex(node.transform.position), out int x, out int y);
				if (!Enumerable.Range(x + 1, 3).All(tx => Free(tx, y) && Free(tx, y + 1)))
					continue;
				Building hub = Build("orehub", x + 3, y), harvester = Build("oreharvester", x + 1, y, hub);
				if (road)
					Lay(ConnectivityNetworks.Road, x + 1, x + 3, y + 1);
				return (harvester, hub);
			}
			throw new System.InvalidOperationException("no ore with free land beside it");
		}

		[Fact]
		public void TruckCarriesFromProducerToConsumer()
		{
			var (harvester, hub) = HarvesterAndHub(road: true);
			var handled = new List<VehicleDispatchTicketState>();
			harvester.GetComponent<BuildingTransportManager>().requestHandled += (t, request, state) => handled.Add(state);
			int loaded = 0;
			GameStart.RunUntil(() => { if (Driving<Vehicle>(v => v.productStorage.Count(Ore) > 0)) loaded++; return handled.Count > 0; }, 3000);

			Assert.Equal(new[] { VehicleDispatchTicketState.DONE }, handled);
			Assert.True(loaded > 10, "the truck drove loaded");
			Assert.True(hub.storage.Count(Ore) > 0);
			Assert.False(harvester.GetComponent<HarvesterTransportManagerUser>().hasErrors);
		}

		[Fact]
		public void TrainCarriesBetweenStations()
		{
			GameStart.NewGame();
			var (x, y) = FreeLand(13, 5);
			Building from = Build("trainstation", x + 1, y + 1), to = Build("trainstation", x + 11, y + 1);
			Lay(ConnectivityNetworks.Rail, x + 1, x + 11, y + 3);
			var handled = Send(from, to, 12);
			int wagons = 0;
			GameStart.RunUntil(() => { wagons = Mathf.Max(wagons, Object.FindObjectsOfType<TrainVehicle>().Select(t => t.wagons.count).DefaultIfEmpty().Max()); return handled.Count > 0; }, 3000);

			Assert.Equal(new[] { VehicleDispatchTicketState.DONE }, handled);
			Assert.Equal(12, wagons);
			Assert.Equal(0, from.storage.Count(Ore));
			Assert.Equal(12, to.storage.Count(Ore));
		}

		/// <summary>Two warehouses on the coast, each with its harbour facing its water connection in the same sea some tiles apart.</summary>
		static (Building from, Building to) Harbours()
		{
			GameStart.NewGame();
			Building harbour = GameData.instance.GetAsset<Building>("harbour");
			bool Land(int t) => Tile.IsValid(t) && !World.Block.IsBlocked(t) && !World.Water.IsWater(t);
			bool Fits(int x, int y, Direction d)
			{
				int road = harbour.connectionManager.connections[1].GetConnectionTile(x, y, d);
				Tile.GetCoordinates(road, out int rx, out int ry);
				return Land(Tile.GetIndex(x, y)) && Land(road) && Land(Tile.GetIndex(2 * rx - x, 2 * ry - y)) && World.Water.IsWater(harbour.connectionManager.connections[0].GetConnectionTile(x, y, d));
			}
			var shore = (from x in Enumerable.Range(3, World.Size - 6) from y in Enumerable.Range(3, World.Size - 6) from d in new[] { Direction.South, Direction.East, Direction.North, Direction.West }
				where Fits(x, y, d) select (x, y, d)).ToList();
			var a = shore[0];
			var b = shore.Where(t => Mathf.Abs(t.x - a.x) + Mathf.Abs(t.y - a.y) >= 6).OrderBy(t => Mathf.Abs(t.x - a.x) + Mathf.Abs(t.y - a.y)).First();
			return (Port("harbour", a.x, a.y, a.d), Port("harbour", b.x, b.y, b.d));
		}

		[Fact]
		public void BoatCarriesBetweenHarbours()
		{
			var (from, to) = Harbours();
			var handled = SendByPort(from, to, 8);
			int sailing = 0;
			GameStart.RunUntil(() => { if (Driving<Vehicle>(v => v.mover is BoatMover && v.productStorage.Count(Ore) > 0)) sailing++; return handled.Count > 0; }, 3000);

			Assert.Equal(new[] { VehicleDispatchTicketState.DONE }, handled);
			Assert.True(sailing > 10, "the boat sailed loaded");
			Assert.Equal(8, to.storage.Count(Ore));
		}

		[Fact]
		public void PlaneCarriesBetweenAirports()
		{
			GameStart.NewGame();
			var (x, y) = FreeLand(13, 4);
			Building from = Port("airport", x + 1, y + 1, Direction.South), to = Port("airport", x + 11, y + 1, Direction.South);
			var handled = SendByPort(from, to, 8);
			float height = 0f;
			GameStart.RunUntil(() => { foreach (Vehicle v in Object.FindObjectsOfType<Vehicle>().Where(v => v.isActiveAndEnabled && v.mover is AircraftMover)) height = Mathf.Max(height, v.transform.position.y - World.Pos(Tile.GetIndex(v.transform.position)).y); return handled.Count > 0; }, 3000);

			Assert.Equal(new[] { VehicleDispatchTicketState.DONE }, handled);
			Assert.True(height > 4f, "the plane flew");
			Assert.Equal(8, to.storage.Count(Ore));
		}

		[Fact]
		public void RequestWithNoRouteIsNotServed()
		{
			var (harvester, hub) = HarvesterAndHub(road: false);
			var handled = new List<VehicleDispatchTicketState>();
			harvester.GetComponent<BuildingTransportManager>().requestHandled += (t, request, state) => handled.Add(state);
			Notification shown = null;
			NotificationManager.instance.notificationAdded += (category, notification) => shown = notification;
			GameStart.RunUntil(() => shown != null, 3000);

			Assert.Equal("No route to the destination", shown?.specification.message);
			Assert.Equal(harvester, shown.target);
			Assert.Equal("noroute-error", harvester.GetComponent<HarvesterTransportManagerUser>().GetTransportErrors().Single().type.name);
			Assert.Empty(handled);
			Assert.True(harvester.storage.Count(Ore) > 0);
			Assert.Equal(0, hub.storage.Count(Ore));
			Assert.False(Driving<Vehicle>(v => true));
		}

		/// <summary>The hub across the road from its harvester, both connections on one road tile: the truck's road path is that one
		/// tile, and it drives out of the harvester and into the hub by their leaving and parking paths.</summary>
		[Fact]
		public void TruckCarriesAcrossOneRoadTile()
		{
			GameStart.NewGame();
			bool Free(int x, int y) => !World.Block.IsBlocked(Tile.GetIndex(x, y)) && !World.Water.IsWater(Tile.GetIndex(x, y));
			ResourceNode node = Object.FindObjectsOfType<ResourceNode>().First(n => { Tile.GetCoordinates(Tile.GetIndex(n.transform.position), out int nx, out int ny);
				return n.resourceAmount > 0 && Enumerable.Range(nx + 1, 2).All(tx => Enumerable.Range(ny, 3).All(ty => Free(tx, ty))); });
			Tile.GetCoordinates(Tile.GetIndex(node.transform.position), out int x, out int y);
			Building hub = Build("orehub", x + 1, y + 2, null, Direction.North), harvester = Build("oreharvester", x + 1, y, hub);
			Lay(ConnectivityNetworks.Road, x + 1, x + 2, y + 1);
			var handled = new List<VehicleDispatchTicketState>();
			harvester.GetComponent<BuildingTransportManager>().requestHandled += (t, request, state) => handled.Add(state);
			GameStart.RunUntil(() => handled.Count > 0, 3000);

			Assert.Equal(new[] { VehicleDispatchTicketState.DONE }, handled);
			Assert.True(hub.storage.Count(Ore) > 0);
		}

		/// <summary>The hub's last harvester placed with the keep button held (Left Shift here): the mode goes on with another hub.</summary>
		[Fact]
		public void KeepButtonInAFullHubGoesOnWithAnotherHub()
		{
			var (harvester, hub) = HarvesterAndHub(road: false);
			typeof(BuildBuildingMode).GetField("keepBuildingButton", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(BuildBuildingMode.instance, InputManager.instance.GetInputButton("FlybyRun"));
			GameStart.RunUntil(() => !float.IsNaN(Camera.main.transform.position.x), 200);
			CameraManager.instance.LookAt(hub.tile);
			hub.moduleOwner.StartBuildNode();
			EngineLoop.RunFrames(2);
			Tile.GetCoordinates(hub.tile, out int x, out int y);
			Start.Program.PointAtTile(x - 1, y);
			EngineLoop.RunFrames(3);
			Input.SetKey(KeyCode.LeftShift, true);
			GameStart.Press(KeyCode.Mouse0);
			EngineLoop.RunFrames(60);
			Input.SetKey(KeyCode.LeftShift, false);

			Assert.Equal(2, hub.moduleOwner.moduleCount);
			Assert.Equal(hub.prefab, BuildBuildingMode.instance.currentPrefab);
		}

		/// <summary>A truck stopped on the main thread (as a cancelled job stops it) while its update on a movement worker thread waits
		/// for the mover's lock: the update finds it stopped and moves it no more.</summary>
		[Fact]
		public void TruckStoppedWhileItsUpdateWaitsIsNotMoved()
		{
			HarvesterAndHub(road: true);
			GameStart.RunUntil(() => Driving<Vehicle>(v => v.mover.isMoving), 3000);
			VehicleMovementManager.instance.WaitParallelUpdate();
			IMover mover = Object.FindObjectsOfType<Vehicle>().First(v => v.mover.isMoving).mover;
			object updateLock = typeof(WaypointMover).GetField("_updateLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mover);
			System.Exception thrown = null;
			Thread worker = new Thread(() => { try { mover.ParallelFixedUpdate(); } catch (System.Exception e) { thrown = e; } });
			lock (updateLock)
			{
				worker.Start();
				while ((worker.ThreadState & ThreadState.WaitSleepJoin) == 0)
					Thread.Yield();
				mover.Stop();
			}
			worker.Join();

			Assert.Null(thrown);
			Assert.False(mover.isMoving);
		}
	}
}
