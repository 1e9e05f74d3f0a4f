/*
 * Caps how many of this prefab an owner may have, either in total or in each region the footprint
 * touches. With maxAmount 2 and perRegion off, an owner who already has 2 fails; with perRegion
 * on, a touched region that already holds 2 of the owner's copies fails.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Limited Amount", menuName = "Rise of Industry/Restrictions/Limited Amount")]
	public class LimitedAmountRestriction : BuildingPlacementRestriction
	{
		public int maxAmount;

		public bool perRegion;

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			bool result;
			if (perRegion)
			{
				// The pooled set removes duplicate regions, so each region is checked once however
				// many tiles fall in it; the set goes back to the pool afterwards.
				HashSet<Region> hashSet = HashSetPool<Region>.Get();
				foreach (int affectedTile in affectedTiles)
				{
					hashSet.Add(ManagerBehaviour<RegionManager>.instance.GetRegionByTile(affectedTile));
				}
				result = ValidateRegions(hashSet, owner, prefab);
				HashSetPool<Region>.Return(hashSet);
			}
			else
			{
				result = owner.buildings.Count(prefab) < maxAmount;
			}
			return result;
		}

		private bool ValidateRegions(HashSet<Region> regions, IActor owner, Building prefab)
		{
			foreach (Region region in regions)
			{
				int countInRegion = 0;
				foreach (Building item in owner.buildings.Filter(prefab))
				{
					// The count increments only for matching-region buildings; with maxAmount 2,
					// the second existing building found in a region makes the count 2 and fails.
					if (object.ReferenceEquals(item.region, region) && ++countInRegion >= maxAmount)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
}
