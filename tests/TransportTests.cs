using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Carrying goods in a new game: a mine and the cardboard factory, placed as the player's buildings, the mine's goods sent to the
	/// factory by the mine's manual destination; its transport request goes through the mine's transport manager to its truck dispatcher.
	/// </summary>
	public class TransportTests : System.IDisposable
	{
		public void Dispose() => GameStart.Quit();

		static bool Free(int x0, int y0, int x1, int y1)
		{
			for (int x = x0; x <= x1; x++)
				for (int y = y0; y <= y1; y++)
				{
					int tile = Tile.GetIndex(x, y);
					if (!Tile.IsValidAndNotBorder(tile) || World.Block.IsBlocked(tile) || World.Water.IsWater(tile))
						return false;
				}
			return true;
		}

		static Building Build(string name, int x, int y)
		{
			Building building = Building.Create(GameData.instance.GetAsset<Building>(name), x, y, Direction.South, Player.localPlayer);
			Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (r, b) => r.OnBuilt(b));
			return building;
		}

		/// <summary>A new game with a mine holding 5 ore and the cardboard factory on free land, the mine sending ore to the factory; joined by a road or not.</summary>
		static (Building mine, Building factory, ProductDefinition ore) Setup(bool road)
		{
			GameStart.NewGame();
			int bx = -1, by = -1;
			for (int y = 2; y < World.Size - 6 && bx < 0; y++)
				for (int x = 2; x < World.Size - 10 && bx < 0; x++)
					if (Free(x - 1, y - 1, x + 7, y + 3)) { bx = x; by = y; }
			Building mine = Build("mine", bx, by), factory = Build("cardboardfactory", bx + 6, by);
			if (road)
				Assert.True(ConnectivityNetworks.Road.realityLayer.PlacePathAndValidate(Enumerable.Range(bx, 7).Select(x => Tile.GetIndex(x, by + 2)).ToList(), Player.localPlayer));
			ProductDefinition ore = GameData.instance.GetAsset<ProductDefinition>("ore");
			mine.storage.Put(ore, 5);
			ManualDestinationSlot slot = mine.manualDestinations.slots[0];
			slot.destination = factory.logistics;
			slot.product = ore;
			return (mine, factory, ore);
		}

		[Fact]
		public void TruckCarriesFromProducerToConsumer()
		{
			var (mine, factory, ore) = Setup(road: true);
			var handled = new List<VehicleDispatchTicketState>();
			mine.GetComponent<BuildingTransportManager>().requestHandled += (t, request, state) => handled.Add(state);
			int unloaded = 0, loadedTrucks = 0;
			factory.storage.onPut += (product, amount, actor) => { if (product == ore) unloaded += amount; };
			GameStart.RunUntil(() =>
			{
				if (Object.FindObjectsOfType<Vehicle>().Any(v => v.productStorage.Count(ore) == 5)) loadedTrucks++;
				return handled.Count > 0;
			}, 2000);

			Assert.Equal(new[] { VehicleDispatchTicketState.DONE }, handled);
			Assert.True(loadedTrucks > 100, "the truck drove loaded");
			Assert.Equal(5, unloaded);
			Assert.Equal(0, mine.storage.Count(ore));
			Assert.DoesNotContain(Object.FindObjectsOfType<Vehicle>(), v => v.isActiveAndEnabled);
			Assert.False(mine.manualDestinations.hasErrors);
		}

		[Fact]
		public void TrainCarriesBetweenStations()
		{
			GameStart.NewGame();
			int bx = -1, by = -1;
			for (int y = 2; y < World.Size - 6 && bx < 0; y++)
				for (int x = 2; x < World.Size - 14; x++)
					if (Free(x - 1, y - 1, x + 11, y + 3)) { bx = x; by = y; break; }
			Building from = Build("trainstation", bx, by), to = Build("trainstation", bx + 10, by);
			Assert.True(ConnectivityNetworks.Rail.realityLayer.PlacePathAndValidate(Enumerable.Range(bx, 11).Select(x => Tile.GetIndex(x, by + 2)).ToList(), Player.localPlayer));
			ProductDefinition ore = GameData.instance.GetAsset<ProductDefinition>("ore");
			from.storage.Put(ore, 12);
			ManualDestinationSlot slot = from.manualDestinations.slots[0];
			slot.destination = to.logistics;
			slot.product = ore;
			var handled = new List<VehicleDispatchTicketState>();
			from.GetComponent<BuildingTransportManager>().requestHandled += (t, request, state) => handled.Add(state);
			int wagons = 0;
			GameStart.RunUntil(() =>
			{
				foreach (TrainVehicle train in Object.FindObjectsOfType<TrainVehicle>()) wagons = Mathf.Max(wagons, train.wagons.count);
				return handled.Count > 0;
			}, 3000);

			Assert.Equal(new[] { VehicleDispatchTicketState.DONE }, handled);
			Assert.Equal(12, wagons);
			Assert.Equal(12, to.storage.Count(ore));
			Assert.Equal(0, from.storage.Count(ore));
		}

		[Fact]
		public void RequestWithNoRouteIsNotServed()
		{
			var (mine, factory, ore) = Setup(road: false);
			GameStart.RunUntil(() => mine.manualDestinations.hasErrors, 1000);

			TransportError error = mine.manualDestinations.GetTransportErrors().Single();
			Assert.Equal("noroute-error", error.type.name);
			Assert.Equal("No route to the destination", error.type.notification.message);
			Assert.Equal(5, mine.storage.Count(ore));
			Assert.Equal(0, factory.storage.Count(ore));
			Assert.DoesNotContain(Object.FindObjectsOfType<Vehicle>(), v => v.isActiveAndEnabled);
		}
	}
}
