/*
 * Keeps warehouse delivery slots in line with the AI's contracts and product goals. First, every
 * warehouse in each ready zone gets a slot sending each active contract's product to the contract
 * target, and slots sending that product elsewhere are cleared. Next, each goal without a contract
 * gets a slot from the newest warehouse of the production zone for its product in the
 * destination's region. Last, slots to destinations that are not warehouses and match no pursued
 * goal are cleared.
 */
using UnityEngine;
namespace ProjectAutomata {
	using BehaviorDesigner.Runtime.Tasks;

	[TaskCategory("Rise of Industry")]
	[TaskName("Setup Product Goals Deliveries")]
	public class SetupProductGoalsDeliveriesAction : AiPlayerAction {

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			SetupContractDeliveries(state.player);
			SetupShopDeliveries(state);
			ClearUnusedSlots(state);
			return TaskStatus.Success;
		}

		void SetupContractDeliveries(AiPlayer player) {
			var contracts = player.contracts;
			foreach (var contract in contracts.activeContracts) {
				SetupContractDeliveries(player, contract);
			}
		}

		void SetupContractDeliveries(AiPlayer player, Contract contract) {
			foreach (var region in player.ownedRegions) {
				RegionZones zones;
				if (!player.zones.TryGetZonesIfReady(region, out zones)) {
					continue;
				}
				SetupContractDeliveries(contract, zones.industrialZone);
				SetupContractDeliveries(contract, zones.ruralZone);
			}
		}

		void SetupContractDeliveries(Contract contract, RegionZone zone) {
			foreach (var warehouse in zone.warehouses) {
				var manualDestinations = warehouse.GetComponent<ManualDestinationManager>();
				// A contract product may only leave toward the contract target; slots sending the
				// same product to any other destination are cleared.
				for (var slotIndex = manualDestinations.slots.Count - 1; slotIndex >= 0; slotIndex--) {
					var slot = manualDestinations.slots[slotIndex];
					if (ReferenceEquals(slot.product, contract.product) && !ReferenceEquals(slot.destination, contract.target.logistics)) {
						slot.Clear(true);
					}
				}
				// Every warehouse in the zone gets the slot, whether or not it holds the product.
				SetupSlot(manualDestinations, contract.product, contract.target.logistics);
			}
		}

		void SetupShopDeliveries(BehaviourTreeAiPlayerBrainState state) {
			var contracts = state.player.contracts;
			foreach (var goal in state.productGoals) {
				var product = goal.product;
				// Contract products are handled by SetupContractDeliveries.
				if (contracts.HasContract(product)) {
					continue;
				}
				var destination = goal.destination;
				RegionZone productionZone;
				if (!state.player.zones.TryGetProductionZone(destination.building.region, product, out productionZone)) {
					continue;
				}
				var warehouse = productionZone.lastWarehouse;
				if (ReferenceEquals(warehouse, null)) {
					continue;
				}
				SetupSlot(warehouse.building.manualDestinations, product, destination.logistics);
			}
		}

		void SetupSlot(ManualDestinationManager manualDestinations, ProductDefinition product, BuildingLogistics destinaton) {
			// Returning when the slot already exists keeps repeated updates from adding
			// duplicates.
			if (manualDestinations.HasSlot(product, destinaton)) {
				return;
			}
			var newSlot = manualDestinations.GetOrAddSlotWithoutDestination();
			newSlot.product = product;
			newSlot.destination = destinaton;
		}

		void ClearUnusedSlots(BehaviourTreeAiPlayerBrainState state) {
			foreach (var region in state.player.ownedRegions) {
				RegionZones zones;
				if (!state.player.zones.TryGetZonesIfReady(region, out zones)) {
					continue;
				}
				ClearUnusedSlots(state, zones.industrialZone);
				ClearUnusedSlots(state, zones.ruralZone);
			}
		}

		void ClearUnusedSlots(BehaviourTreeAiPlayerBrainState state, RegionZone zone) {
			foreach (var warehouse in zone.warehouses) {
				var manualDestinations = warehouse.building.manualDestinations;
				for (var slotIndex = manualDestinations.slots.Count - 1; slotIndex >= 0; slotIndex--) {
					var slot = manualDestinations.slots[slotIndex];
					// Skips incomplete slots and slots into warehouses, so transfers between
					// warehouses, as set up by SetupInterZoneTransportAction, are left alone.
					if (!slot.hasValidDestinationAndProduct || slot.destination.GetComponent<Warehouse>() != null) {
						continue;
					}
					// Any remaining slot whose product and destination match no pursued goal is
					// cleared.
					if (!state.IsPursuingProductGoal(slot.product, slot.destination)) {
						slot.Clear(true);
					}
				}
			}
		}
	}
}
