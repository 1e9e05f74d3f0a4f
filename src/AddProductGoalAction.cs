/*
 * Keeps the AI's product goals in step with its contracts and, when nothing else is pending, adds
 * one shop delivery goal. Each update first drops contract goals whose contract no longer exists.
 * It then adds a goal for each active contract that is not already pursued or on hold. Only when
 * this pass added no contract goal and every existing goal is satisfied does it score shop
 * products and add the best one. The task always reports success, so the tree moves on whether or
 * not a goal was added.
 */
namespace ProjectAutomata {
	using BehaviorDesigner.Runtime.Tasks;


	[TaskCategory("Rise of Industry")]
	[TaskName("Add Product Goal")]
	public class AddProductGoalAction : AiPlayerAction {

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			RemoveObsoleteContractGoals(state);
			// Short-circuit: NeedsNewShopDeliveryGoal is only evaluated when no contract goal was
			// added on this pass, so at most one kind of goal is added per update.
			if (!AddGoalsForAllContracts(state) && NeedsNewShopDeliveryGoal(state)) {
				AddShopDeliveryGoal(state);
			}
			return TaskStatus.Success;
		}

		void RemoveObsoleteContractGoals(BehaviourTreeAiPlayerBrainState state) {
			var contracts = state.player.contracts;
			// Walks backwards so that removing a goal does not shift the indices still to be
			// visited.
			for (var goalIndex = state.productGoals.count - 1; goalIndex >= 0; goalIndex--) {
				var contractGoal = state.productGoals[goalIndex] as AiContractProductGoal;
				// Shop delivery goals and any other non-contract goals are left untouched here.
				if (contractGoal == null) {
					continue;
				}
				var destination = contractGoal.destination.settlement;
				Contract contract;
				// A contract goal is kept only while the player still holds a contract for the
				// same product and destination settlement.
				if (!contracts.TryGetContract(contractGoal.product, destination, out contract)) {
					state.RemoveProductGoal(contractGoal);
				}
			}
		}

		bool AddGoalsForAllContracts(BehaviourTreeAiPlayerBrainState state) {
			var contracts = state.player.contracts;
			var added = false;
			foreach (var contract in contracts.activeContracts) {
				// Contracts already pursued or on hold for the same product and target are
				// skipped, so repeated updates never add duplicate goals.
				if (state.IsProductGoalPursuedOrOnHold(contract.product, contract.target.logistics)) {
					continue;
				}
				state.AddProductGoal(new AiContractProductGoal(contract));
				added = true;
			}
			return added;
		}

		/// <summary>
		/// Returns true for an empty goal list, so a player with no goals at all gets a shop goal.
		/// </summary>
		bool NeedsNewShopDeliveryGoal(BehaviourTreeAiPlayerBrainState state) {
			foreach (var goal in state.productGoals) {
				if (!goal.IsSatisfied(state.player)) {
					return false;
				}
			}
			return true;
		}

		void AddShopDeliveryGoal(BehaviourTreeAiPlayerBrainState state) {
			ProductDefinition bestProduct = null;
			Shop bestDestination = null;
			// Negative infinity marks that there is no candidate yet; any finite score beats it.
			var bestValue = float.NegativeInfinity;
			foreach (var region in state.player.ownedRegions) {
				foreach (var shop in region.settlement.buildings.shops) {
					foreach (var product in shop.sold) {
						// Products under any contract are left to contract goals.
						if (state.player.contracts.HasContract(product)) {
							continue;
						}
						if (state.IsProductGoalPursuedOrOnHold(product, shop.logistics)) {
							continue;
						}
						if (!state.player.zones.HasRequiredResources(product)) {
							continue;
						}
						// Score = price × demand / consumption interval. For example, price 10,
						// demand 3 and interval 2 give 15. The highest score wins, and a tie keeps
						// the first shop and product found.
						var value = shop.GetPrice(product, state.player);
						value *= shop.GetDemand(product, state.player);
						value /= shop.settlement.config.growth.consumeProductsInterval;
						if (value > bestValue) {
							bestProduct = product;
							bestDestination = shop;
							bestValue = value;
						}
					}
				}
			}
			// Stays at negative infinity only when no product passed the filters, and then no goal
			// is added.
			if (!float.IsNegativeInfinity(bestValue)) {
				state.AddProductGoal(new AiShopDeliveryProductGoal(bestProduct, bestDestination));
			}
		}
	}
}
