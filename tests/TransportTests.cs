using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Carrying goods in a new game, with the player's buildings placed by the game's own code: a building's manual destination makes
	/// its transport requests, which go through its transport manager to its vehicle dispatcher. A truck carries the mine's ore to a
	/// train station on a road, a train carries it on between two stations on a rail.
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

		static Building Build(string name, int x, int y)
		{
			Building building = Building.Create(GameData.instance.GetAsset<Building>(name), x, y, Direction.South, Player.localPlayer);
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

		static bool Driving<T>(System.Func<T, bool> loaded) where T : Vehicle => Object.FindObjectsOfType<T>().Any(v => v.isActiveAndEnabled && loaded(v));

		[Fact]
		public void TruckCarriesFromProducerToConsumer()
		{
			GameStart.NewGame();
			var (x, y) = FreeLand(9, 8);
			Building mine = Build("mine", x + 1, y + 1), station = Build("trainstation", x + 7, y + 5);
			Lay(ConnectivityNetworks.Road, x + 1, x + 7, y + 3);
			var handled = Send(mine, station, 5);
			int loaded = 0;
			GameStart.RunUntil(() => { if (Driving<Vehicle>(v => v.productStorage.Count(Ore) == 5)) loaded++; return handled.Count > 0; }, 2000);

			Assert.Equal(new[] { VehicleDispatchTicketState.DONE }, handled);
			Assert.True(loaded > 100, "the truck drove loaded");
			Assert.Equal(0, mine.storage.Count(Ore));
			Assert.Equal(5, station.storage.Count(Ore));
			Assert.False(Driving<Vehicle>(v => true));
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

		[Fact]
		public void RequestWithNoRouteIsNotServed()
		{
			GameStart.NewGame();
			var (x, y) = FreeLand(9, 8);
			Building mine = Build("mine", x + 1, y + 1), station = Build("trainstation", x + 7, y + 5);
			var handled = Send(mine, station, 5);
			GameStart.RunUntil(() => mine.manualDestinations.hasErrors, 1000);

			TransportError error = mine.manualDestinations.GetTransportErrors().Single();
			Assert.Equal("noroute-error", error.type.name);
			Assert.Equal("No route to the destination", error.type.notification.message);
			Assert.Empty(handled);
			Assert.Equal(5, mine.storage.Count(Ore));
			Assert.Equal(0, station.storage.Count(Ore));
			Assert.False(Driving<Vehicle>(v => true));
		}
	}
}
