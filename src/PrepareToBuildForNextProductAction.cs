/*
 * Decides which building to put up for the chosen product and in which zone, writing them to
 * whatToBuild, moduleOwner and whereToBuild. It collects candidate zones across the owned regions
 * and sorts them by preference. It then tries the product's first origin building, as a module on
 * an existing module owner when it has one, and otherwise as a standalone building. If nothing
 * fits, the goal is put on hold and the task fails.
 */
using System;
using UnityEngine;
namespace ProjectAutomata {
	using BehaviorDesigner.Runtime.Tasks;


	[TaskCategory("Rise of Industry")]
	[TaskName("Prepare To Build For Next Product")]
	public class PrepareToBuildForNextProductAction : AiPlayerAction {
		public ProductCategory rawResourceCategory;
		public SharedAiProductGoal productGoal;
		public SharedRegionZone productGoalZone;
		public SharedProductDefinition product;
		public SharedProductDefinition parentProduct;
		public SharedBuilding whatToBuild;
		public SharedBuilding moduleOwner;
		public SharedRegionZone whereToBuild;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			// Cleared first so outputs from an earlier run cannot be mistaken for this run's
			// choice.
			whatToBuild.Value = null;
			moduleOwner.Value = null;
			whereToBuild.Value = null;

			var isProductGoalProduct = ReferenceEquals(product.Value, productGoal.Value.product);
			var isRawResource = product.Value.category.IsInCategory(rawResourceCategory);
			// A raw resource needed as an ingredient may go into any ready industrial or rural
			// zone. The goal product itself, or a processed ingredient, must go into its region's
			// production zone for that product.
			var isBuildingToProduceProductGoal = isProductGoalProduct || !isRawResource;
			var zones = ListPool<RegionZone>.Get();
			foreach (var region in state.player.ownedRegions) {
				// Raw resources are only considered in regions where that resource is available.
				if (isRawResource && !region.IsResourceAvailable(product.Value)) {
					continue;
				}
				if (isBuildingToProduceProductGoal) {
					RegionZone zone;
					if (!state.player.zones.TryGetProductionZone(region, product.Value, out zone)) {
						continue;
					}
					zones.Add(zone);
				} else {
					RegionZones regionZones;
					if (!state.player.zones.TryGetZonesIfReady(region, out regionZones)) {
						continue;
					}
					zones.Add(regionZones.industrialZone);
					zones.Add(regionZones.ruralZone);
				}
			}
			// With no candidate zone the task fails here without putting the goal on hold.
			if (zones.Count == 0) {
				ListPool<RegionZone>.Return(zones);
				return TaskStatus.Failure;
			}

			var productionRegion = productGoalZone.Value.region;
			var productionZoneCenter = productGoalZone.Value.center;
			// Order: first, zones in the goal's production region. Then, for a raw resource with a
			// parent, zones that are the parent's production zone in their region. Finally, zones
			// nearest the goal's production zone centre by squared tile distance.
			zones.Sort((zone, otherZone) => {
				var region = zone.region;
				var otherRegion = otherZone.region;
				if (ReferenceEquals(region, productionRegion) && !ReferenceEquals(otherRegion, productionRegion)) {
					return -1;
				}
				if (!ReferenceEquals(region, productionRegion) && ReferenceEquals(otherRegion, productionRegion)) {
					return 1;
				}

				RegionZone regionParentProductionZone;
				RegionZone otherRegionParentProductionZone;

				if (isRawResource && !ReferenceEquals(parentProduct.Value, null)) {
					state.player.zones.TryGetProductionZone(region, parentProduct.Value, out regionParentProductionZone);
					state.player.zones.TryGetProductionZone(otherRegion, parentProduct.Value, out otherRegionParentProductionZone);

					if (ReferenceEquals(zone, regionParentProductionZone) && !ReferenceEquals(otherZone, otherRegionParentProductionZone)) {
						return -1;
					}
					if (!ReferenceEquals(zone, regionParentProductionZone) && ReferenceEquals(otherZone, otherRegionParentProductionZone)) {
						return 1;
					}
				}
				// Squared distance gives the same ordering as true distance.
				var dist = Tile.DistanceSq(zone.center, productionZoneCenter);
				var otherDist = Tile.DistanceSq(otherZone.center, productionZoneCenter);
				return dist.CompareTo(otherDist);
			});

			var buildingOriginsOfProduct = RecipeDatabase.instance.GetOriginsOfProduct(product.Value);
			// Only the first origin building of the product is considered.
			var building = buildingOriginsOfProduct[0];
			// A module building is first tried on an existing owner in each zone in sorted order.
			// On success, whatToBuild becomes the owner's module prefab and moduleOwner the
			// owner's building.
			if (!ReferenceEquals(building.moduleOwner, null)) {
				foreach (var zone in zones) {
					ModuleOwner moduleOwner;
					if (zone.CanBuildModule(building, zone.lastWarehouse, out moduleOwner)) {
						whatToBuild.Value = building.moduleOwner.modulePrefab;
						this.moduleOwner.Value = moduleOwner.building;
						whereToBuild.Value = zone;
						break;
					}
				}
			}
			// The standalone placement runs when the building is not a module or when no zone
			// could take it as a module.
			if (whatToBuild.Value == null) {
				foreach (var zone in zones) {
					if (zone.CanBuild(building)) {
						whatToBuild.Value = building;
						whereToBuild.Value = zone;
						break;
					}
				}
			}
			ListPool<RegionZone>.Return(zones);

			{
				bool status;
				// Only this path puts the goal on hold through the shared brain state before
				// failing.
				if (ReferenceEquals(whatToBuild.Value, null) || ReferenceEquals(whereToBuild.Value, null)) {
					this.state.Value.PutProductGoalOnHold(productGoal.Value);
					status = false;
                }
                else
                {
                    status = true;
                }

				return status ? TaskStatus.Success : TaskStatus.Failure;
			}
		}
	}
}
