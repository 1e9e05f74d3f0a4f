/*
 * Demolishes the player's recipe-using buildings whose current recipe yields nothing any product
 * goal needs. The required set holds every goal product plus every ingredient down its
 * first-recipe chain. Each building whose recipe results all miss that set becomes a demolition
 * target, and the zone holding it has its can't-build cache cleared. All targets are demolished
 * together in one call after the scan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace ProjectAutomata {
	using BehaviorDesigner.Runtime.Tasks;

	[TaskCategory("Rise of Industry")]
	[TaskName("Demolish Unused Buildings")]
	public class DemolishUnusedBuildingsAction : AiPlayerAction {

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			var player = state.player;

			var requiredProducts = HashSetPool<ProductDefinition>.Get();
			// Built before the scan and returned to the pool right after it.
			CollectRequiredProducts(state.productGoals, requiredProducts);

			var demolitionTargets = ListPool<IDemolishable>.Get();
			foreach (var recipeUser in player.buildings.recipeUsers) {
				if (!IsUnusedRecipeUser(recipeUser, requiredProducts)) {
					continue;
				}
				demolitionTargets.Add(recipeUser.building);

				RegionZones zones;
				// When the region's zones are not ready, only the cache clearing is skipped; the
				// building was already added as a target.
				if (!player.zones.TryGetZonesIfReady(recipeUser.building.region, out zones)) {
					continue;
				}
				RegionZone zone;
				zones.FindBuildingZone(recipeUser.building, out zone);
				// If the building is not found in its own region's zones, the other owned regions
				// are searched.
				if (zone == null) {
					foreach (var region in player.ownedRegions) {
						if (ReferenceEquals(region, recipeUser.building.region)) {
							continue;
						}
						player.zones.TryGetZones(region, out zones);
						zones.FindBuildingZone(recipeUser.building, out zone);
						if (zone != null) {
							break;
						}
					}
				}
				if (zone == null) {
					Debug.LogError($"Could not find zone of '{recipeUser.buildingName}' for '{player.actorName}'!");
					continue;
				}
				// Clears cached results so later build checks in this zone do not reuse answers
				// from before the demolition.
				zone.ClearCantBuildCache();
			}
			HashSetPool<ProductDefinition>.Return(requiredProducts);

			if (demolitionTargets.Count > 0) {
				Demolish.All(demolitionTargets, player);
			}
			ListPool<IDemolishable>.Return(demolitionTargets);
			return TaskStatus.Success;
		}

		void CollectRequiredProducts(ReadOnlyList<AiProductGoal> productGoals, HashSet<ProductDefinition> requiredProducts) {
			foreach (var productGoal in productGoals) {
				CollectRequiredIngredients(productGoal.product, requiredProducts);
				requiredProducts.Add(productGoal.product);
			}
		}

		/// <summary>
		/// Depth-first walk over the first recipe of each product, adding ingredients at every
		/// depth. For example, if goal A is made from B and B from C, the set becomes {A, B, C}.
		/// </summary>
		void CollectRequiredIngredients(ProductDefinition product, HashSet<ProductDefinition> requiredIngredients) {
			var recipes = RecipeDatabase.instance.GetRecipes(product);
			var recipe = recipes[0];
			foreach (var ingredient in recipe.ingredients) {
				CollectRequiredIngredients(ingredient.definition, requiredIngredients);
				requiredIngredients.Add(ingredient.definition);
			}
		}

		/// <summary>
		/// A building counts as used as soon as any one of its recipe results is in the set.
		/// </summary>
		bool IsUnusedRecipeUser(RecipeUser recipeUser, HashSet<ProductDefinition> requiredIngredients) {
			var recipe = recipeUser.currentRecipe;
			foreach (var product in recipe.result) {
				if (requiredIngredients.Contains(product.definition)) {
					return false;
				}
			}
			return true;
		}
	}
}
