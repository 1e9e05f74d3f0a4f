/*
 * Decides whether a settlement house can be placed over existing buildings as an upgrade. Every
 * footprint tile must be free of the listed terrain blocks and be either empty or occupied by a
 * building of the same owner that matches the tags or categories. Any house tier on such a
 * building must be below the settlement's tier. At least one building must be replaced, and when
 * replaceWholeBuildingsOnly is set, each replaced building must lie entirely inside the footprint.
 * The pooled set and list are returned to their pools on every exit path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Restrictions/Valid House Upgrade Location")]
	public class ValidHouseUpgradeLocationRestriction : BuildingPlacementRestriction
	{
		[GameDataObjectProperty(typeof(BuildingTag))]
		public List<BuildingTag> tags;

		[GameDataObjectProperty(typeof(BuildingCategory))]
		public List<BuildingCategory> categories;

		public bool replaceWholeBuildingsOnly = true;

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			// The owner must be a SettlementBase; the hard cast throws InvalidCastException
			// otherwise.
			SettlementTier tier = ((SettlementBase)owner).tier;
			HashSet<Building> replacedBuildings = HashSetPool<Building>.Get();
			foreach (int affectedTile in affectedTiles)
			{
				if (World.Block.IsBlocked(affectedTile, BlockReason.Water | BlockReason.DiagonalSlope | BlockReason.ResourceNode | BlockReason.GroundLayer | BlockReason.GroundLayer2 | BlockReason.SlopeStoN | BlockReason.SlopeEtoW | BlockReason.SlopeNtoS | BlockReason.SlopeWtoE))
				{
					HashSetPool<Building>.Return(replacedBuildings);
					return false;
				}
				if (!CanBuildOver(owner, affectedTile, out var building))
				{
					HashSetPool<Building>.Return(replacedBuildings);
					return false;
				}
				if ((bool)building)
				{
					SettlementTier existingTier = building.house?.tier;
					// Equal tiers fail: a settlement whose tierId is 2 can replace a tier 1 house
					// but not another tier 2 house. Buildings without a house tier skip this
					// check.
					if ((bool)existingTier && tier.tierId <= existingTier.tierId)
					{
						HashSetPool<Building>.Return(replacedBuildings);
						return false;
					}
					replacedBuildings.Add(building);
				}
			}
			// A footprint made only of empty tiles fails, because the upgrade must replace
			// something.
			if (replacedBuildings.Count == 0)
			{
				HashSetPool<Building>.Return(replacedBuildings);
				return false;
			}
			if (replaceWholeBuildingsOnly)
			{
				List<int> buildingTiles = ListPool<int>.Get();
				foreach (Building replacedBuilding in replacedBuildings)
				{
					buildingTiles.Clear();
					replacedBuilding.topology.GetAffectedTiles(buildingTiles);
					foreach (int buildingTile in buildingTiles)
					{
						// For example, a footprint covering 3 of a 2x2 house's 4 tiles fails.
						if (!affectedTiles.Contains(buildingTile))
						{
							ListPool<int>.Return(buildingTiles);
							HashSetPool<Building>.Return(replacedBuildings);
							return false;
						}
					}
				}
				ListPool<int>.Return(buildingTiles);
			}
			HashSetPool<Building>.Return(replacedBuildings);
			return true;
		}

		private bool CanBuildOver(IActor owner, Building building)
		{
			// Only buildings with the same owner can be built over, and then only when they carry
			// a listed tag or fall in a listed category.
			if (owner == (IActor)building.GetOwner())
			{
				if (building.HasAnyTag(tags))
				{
					return true;
				}
				foreach (BuildingCategory category in categories)
				{
					if (building.category.IsInCategory(category))
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool CanBuildOver(IActor owner, int tile, out Building building)
		{
			if (ManagerBehaviour<BuildingManager>.instance.TryGetBuilding(tile, out building))
			{
				return CanBuildOver(owner, building);
			}
			// An empty tile counts as buildable and leaves building null.
			return true;
		}
	}
}
