using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Warehouses and destinations chosen by hand, in a new game with the player's buildings placed by the game's own code in a row,
	/// three tiles apart, with a road along their connections: a grain farm, a warehouse, a bread factory that bakes from grain.
	/// </summary>
	public class WarehouseTests : System.IDisposable
	{
		public void Dispose() => GameStart.Quit();

		static ProductDefinition Grain => GameData.instance.GetAsset<ProductDefinition>("grain");

		/// <summary>A new game with the buildings in a row on free land, with the road or not; the farm has 4 grain.</summary>
		static Building[] Row(bool road, params string[] names)
		{
			GameStart.NewGame();
			int width = names.Length * 3 + 1;
			for (int y = 2; y < World.Size - 4; y++)
				for (int x = 2; x < World.Size - width - 2; x++)
					if (Enumerable.Range(x, width).All(tx => Enumerable.Range(y, 2).Select(ty => Tile.GetIndex(tx, ty)).All(t => !World.Block.IsBlocked(t) && !World.Water.IsWater(t))))
					{
						Building[] buildings = names.Select((name, i) => Building.Create(GameData.instance.GetAsset<Building>(name), x + 1 + 3 * i, y, Direction.South, Player.localPlayer)).ToArray();
						foreach (Building building in buildings)
							Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (r, b) => r.OnBuilt(b));
						if (road)
							Assert.True(ConnectivityNetworks.Road.realityLayer.PlacePathAndValidate(Enumerable.Range(x + 1, width - 2).Select(tx => Tile.GetIndex(tx, y + 1)).ToList(), Player.localPlayer));
						buildings[0].storage.Put(Grain, 4);
						return buildings;
					}
			throw new System.InvalidOperationException("no free land");
		}

		[Fact]
		public void WarehouseTakesInAndHandsOut()
		{
			Building[] b = Row(true, "grainfarm", "warehouse", "breadfactory");
			Building warehouse = b[1], factory = b[2];
			int stored = 0;
			GameStart.RunUntil(() => { stored = Mathf.Max(stored, warehouse.storage.Count(Grain)); return factory.storage.Count(Grain) > 0; }, 3000);

			Assert.True(stored > 0, "the warehouse took the farm's grain in");
			Assert.True(factory.storage.Count(Grain) > 0, "the warehouse handed it out");
		}

		[Fact]
		public void DestinationChosenByHandGetsTheGoods()
		{
			Building[] b = Row(true, "grainfarm", "breadfactory");
			Building farm = b[0], factory = b[1];
			// The farm's panel, its Storage tab and the grain's choice of a destination, which shows the choose-destination overlay;
			// then the factory in the list of destinations.
			foreach (string name in new[] { "Grain farm", "Storage", "ChooseDestination" })
			{
				GameStart.Click(name);
				EngineLoop.RunFrames(30);
			}
			int overlay = LayerMask.NameToLayer("TransportVisualisation");
			Assert.Equal(overlay, farm.gameObject.layer);
			Assert.Equal(overlay, factory.gameObject.layer);
			GameStart.Click("To " + factory.buildingName);
			Assert.NotEqual(overlay, farm.gameObject.layer);
			ManualDestinationSlot slot = farm.GetComponent<ManualDestinationManager>().slots[0];
			GameStart.RunUntil(() => factory.storage.Count(Grain) > 0, 3000);

			Assert.Equal(Grain, slot.product);
			Assert.Equal(factory.logistics, slot.destination);
			Assert.True(factory.storage.Count(Grain) > 0);
		}

		/// <summary>
		/// The grain's ChooseDestination clicked again, from the Storage tab, while a destination is being chosen: the choice goes on, so a click on the factory
		/// opens no panel of its own, and Escape ends the choice, leaving the farm's panel open.
		/// </summary>
		[Fact]
		public void ChoosingAgainKeepsTheChoiceUntilEscape()
		{
			Building[] b = Row(true, "grainfarm", "breadfactory");
			Building farm = b[0], factory = b[1];
			foreach (string name in new[] { "Grain farm", "Storage", "ChooseDestination", "Storage", "ChooseDestination" })
			{
				GameStart.Click(name);
				EngineLoop.RunFrames(30);
			}
			int overlay = LayerMask.NameToLayer("TransportVisualisation");
			Assert.Equal(overlay, farm.gameObject.layer);
			GameStart.Click("Bread factory");
			Assert.False(factory.GetComponent<OpenBuildingPanelOnClick>().alreadyExistingUI, "the factory's panel opened while choosing");
			GameStart.Press(KeyCode.Escape);

			Assert.NotEqual(overlay, farm.gameObject.layer);
			Assert.True(farm.GetComponent<OpenBuildingPanelOnClick>().alreadyExistingUI, "the farm's panel stays open");
		}

		/// <summary>The farm's and the train station's grain chosen for the factory, which no road or rail reaches: each posts No route.</summary>
		[Fact]
		public void ChosenDestinationWithNoRouteIsNotServed()
		{
			Building[] b = Row(false, "grainfarm", "trainstation", "breadfactory");
			Building[] senders = { b[0], b[1] };
			Building factory = b[2];
			b[1].storage.Put(Grain, 4);
			ManualDestinationSlot[] slots = senders.Select(s => s.GetComponent<ManualDestinationManager>().slots[0]).ToArray();
			foreach (ManualDestinationSlot slot in slots)
			{
				slot.product = Grain;
				slot.destination = factory.logistics;
			}
			var shown = new Dictionary<Building, Notification>();
			NotificationManager.instance.notificationAdded += (category, notification) => { if (notification.target) shown[notification.target] = notification; };
			GameStart.RunUntil(() => senders.All(shown.ContainsKey), 3000);

			Assert.All(senders, s => Assert.Equal("No route to the destination", shown.GetValueOrDefault(s)?.specification.message));
			Assert.All(slots, slot => Assert.True(slot.hasError));
			Assert.All(senders, s => Assert.True(s.storage.Count(Grain) >= 4, "the grain stays where it is"));
			Assert.Equal(0, factory.storage.Count(Grain));
		}
	}
}
