/*
 * For each ready industrial and rural zone, sizes the intake of the zone's newest warehouse and
 * routes goods to it from the other zones' newest warehouses. Amounts come from the zone's own
 * daily ingredient consumption plus the daily need of product goals already delivered from that
 * warehouse, each converted to units per recipe cycle. The warehouse's accepted maximums are reset
 * and then set from that map. Every other ready zone's warehouse then gets slots to this warehouse
 * for the mapped products it net produces, and slots for products no longer mapped or produced are
 * cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace ProjectAutomata {
	using BehaviorDesigner.Runtime.Tasks;

	[TaskCategory("Rise of Industry")]
	[TaskName("Setup Inter Zone Transport")]
	public class SetupInterZoneTransportAction : AiPlayerAction {

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			var player = state.player;
			var productGoals = state.productGoals;

			foreach (var region in player.ownedRegions) {
				RegionZones zones;
				if (!player.zones.TryGetZonesIfReady(region, out zones)) {
					continue;
				}
				SetupTransportToZone(player, productGoals, zones.industrialZone);
				SetupTransportToZone(player, productGoals, zones.ruralZone);
			}

			return TaskStatus.Success;
		}

		void SetupTransportToZone(AiPlayer player, ReadOnlyList<AiProductGoal> productGoals, RegionZone zone) {
			var warehouses = zone.warehouses;
			// A zone without a warehouse has no destination to route goods to.
			if (warehouses.count == 0) {
				return;
			}
			var destination = zone.lastWarehouse;

			var ingredients = HashSetPool<ProductDefinition>.Get();
			// Ingredients are gathered from every producer's current recipe; the set removes
			// duplicates.
			foreach (var producer in zone.producers) {
				foreach (var ingredient in producer.currentRecipe.ingredients) {
					ingredients.Add(ingredient.definition);
				}
			}
			var productAmountMap = DictionaryPool<ProductDefinition, int>.Get();
			foreach (var product in ingredients) {
				var dailyNetConsumption = zone.GetDailyConsumption(product);
				// Skips products that the zone does not consume, or that it net produces.
				if (dailyNetConsumption < 0 || Mathf.Approximately(dailyNetConsumption, 0)) {
					continue;
				}
				var recipes = RecipeDatabase.instance.GetRecipes(product);
				var recipe = recipes[0];
				// Units per recipe cycle, rounded up, using the ingredient's own first recipe. For
				// example, 1.5 per day × 3 days = 4.5, which becomes 5.
				productAmountMap[product] = Mathf.CeilToInt(dailyNetConsumption * recipe.gameDays);
			}
			HashSetPool<ProductDefinition>.Return(ingredients);

			var manualDestinations = destination.building.manualDestinations;

			foreach (var goal in productGoals) {
				// Only goals that this warehouse already serves through a slot add to its amounts.
				if (!manualDestinations.HasSlot(goal.product, goal.destination)) {
					continue;
				}
				int amount;
				if (!productAmountMap.TryGetValue(goal.product, out amount)) {
					amount = 0;
				}
				var dailyNeed = goal.GetDailyNeed(player);
				if (dailyNeed < 0 || Mathf.Approximately(dailyNeed, 0)) {
					continue;
				}
				var recipes = RecipeDatabase.instance.GetRecipes(goal.product);
				var recipe = recipes[0];
				// Added on top of local consumption. For example, 5 for local use plus ceil(2 per
				// day × 2 days) = 4 gives 9.
				amount += Mathf.CeilToInt(dailyNeed * recipe.gameDays);
				productAmountMap[goal.product] = amount;
			}


			// Reset first so that products dropped from the map do not keep an old limit.
			destination.storage.ResetMaxAccepted();
			foreach (var pair in productAmountMap) {
				var product = pair.Key;
				var amount = pair.Value;
				destination.storage.SetMaxAccepted(product, amount);
			}
			foreach (var region in player.ownedRegions) {
				RegionZones zones;
				if (!player.zones.TryGetZonesIfReady(region, out zones)) {
					continue;
				}
				SetupTransportToWarehouse(productAmountMap, destination, zones.industrialZone);
				SetupTransportToWarehouse(productAmountMap, destination, zones.ruralZone);
			}
			DictionaryPool<ProductDefinition, int>.Return(productAmountMap);

		}

		void SetupTransportToWarehouse(Dictionary<ProductDefinition, int> productMap, Warehouse destination, RegionZone zone) {
			var source = zone.lastWarehouse;
			// Skips zones without a warehouse and the destination warehouse itself.
			if (source == null || source == destination) {
				return;
			}
			var products = HashSetPool<ProductDefinition>.Get();
			foreach (var product in productMap.Keys) {
				products.Add(product);
			}
			var manualDestinations = source.building.manualDestinations;

			for (var slotIndex = manualDestinations.slots.Count - 1; slotIndex >= 0; slotIndex--) {
				var slot = manualDestinations.slots[slotIndex];
				if (slot.destination == destination.logistics) {
					// A slot to this destination is cleared when its product is no longer mapped
					// or this zone no longer net produces it.
					var shouldHaveSlot = products.Contains(slot.product) && zone.GetDailyNetProduction(slot.product) > 0;
					if (!shouldHaveSlot) {
						slot.Clear(true);
					}
				}
			}
			foreach (var product in products) {
				// The HasSlot check keeps repeated updates from adding a second slot for the same
				// product and destination.
				if (manualDestinations.HasSlot(product, destination.logistics)) {
					continue;
				}
				var productSupply = zone.GetDailyNetProduction(product);
				if (productSupply > 0) {
					var newSlot = manualDestinations.GetOrAddSlotWithoutDestination();
					newSlot.destination = destination.logistics;
					newSlot.product = product;
				}
			}
			HashSetPool<ProductDefinition>.Return(products);
		}
	}
}
