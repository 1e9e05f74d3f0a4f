/*
 * Requires a non-settlement owner to hold the required permit for every region touched by the
 * chosen tiles. The permit comes from the prefab itself or else from its category. The chosen
 * tiles are connection tiles when enabled, untagged footprint tiles when enabled, and footprint
 * tiles carrying each listed tag. Without the permit, a region still passes while the owner has
 * fewer copies of this prefab there than the category's allowedWithoutPermit. The permit type and
 * whether that allowance was hit are stored in fields, which GetValidationError then reads for the
 * most recent call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Owns Permit", menuName = "Rise of Industry/Restrictions/Owns Permit")]
	public class OwnsPermitRestriction : BuildingPlacementRestriction
	{
		/// <summary>
		/// Message used instead of validationError when the failure came from reaching
		/// allowedWithoutPermit.
		/// </summary>
		[FormerlySerializedAs("validationErrorCountLimit")]
		[TextArea]
		public string limitExceededValidationError;

		[FormerlySerializedAs("_validateConnectionTiles")]
		public bool validateConnectionTiles = true;

		[FormerlySerializedAs("_validateAffectedTilesWithNoTag")]
		public bool validateAffectedTilesWithNoTag = true;

		/// <summary>
		/// Footprint tiles with each of these tags are checked as well; the array is iterated
		/// unconditionally, so it must not be null.
		/// </summary>
		[FormerlySerializedAs("_validateAffectedTilesWithTags")]
		public string[] validateAffectedTilesWithTags;

		/// <summary>
		/// When set, an owner who holds no permit of the required type anywhere is let through.
		/// </summary>
		public bool ignoreIfNoPermitsOwned;

		/// <summary>
		/// Recorded during ValidatePlacement and read afterwards by GetValidationError.
		/// </summary>
		private PermitType _requiredPermitType;

		private bool _limitExceeded;

		private List<int> _tilesToValidate = new List<int>();

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			if (owner is SettlementBase)
			{
				return true;
			}
			// Reset on each non-settlement call, so an earlier limit failure does not change this
			// call's message.
			_limitExceeded = false;
			BuildingTopology topology = prefab.topology;
			BuildingCategory buildingCategory = prefab.category as BuildingCategory;
			// A permit set on the prefab takes precedence over the category's; if neither gives
			// one, the placement passes.
			_requiredPermitType = prefab.buildPermit ?? buildingCategory?.GetRequiredPermit();
			if (!_requiredPermitType)
			{
				return true;
			}
			if (ignoreIfNoPermitsOwned && !ManagerBehaviour<PermitManager>.instance.HasAnyPermits(owner, _requiredPermitType))
			{
				return true;
			}
			// The order is connection tiles, then untagged footprint tiles, then each tag, and the
			// first failing group stops validation.
			if (validateConnectionTiles && !ValidateConnectionTiles(owner, prefab, tile, rotation, topology, _requiredPermitType))
			{
				return false;
			}
			if (!ValidateAffectedTiles(owner, prefab, tile, rotation, topology, _requiredPermitType))
			{
				return false;
			}
			return true;
		}

		private bool ValidateConnectionTiles(IActor owner, Building prefab, int tile, Direction rotation, BuildingTopology topology, PermitType requiredPermit)
		{
			_tilesToValidate.Clear();
			topology.GetConnectionTiles(_tilesToValidate, tile, rotation);
			return ValidateTiles(_tilesToValidate, owner, prefab, requiredPermit);
		}

		private bool ValidateAffectedTiles(IActor owner, Building prefab, int tile, Direction rotation, BuildingTopology topology, PermitType requiredPermit)
		{
			if (validateAffectedTilesWithNoTag)
			{
				_tilesToValidate.Clear();
				topology.GetAffectedTilesWithNoTag(tile, rotation, _tilesToValidate);
				if (!ValidateTiles(_tilesToValidate, owner, prefab, requiredPermit))
				{
					return false;
				}
			}
			string[] array = validateAffectedTilesWithTags;
			foreach (string tag in array)
			{
				_tilesToValidate.Clear();
				topology.GetAffectedTilesWithTag(tile, rotation, tag, _tilesToValidate);
				if (!ValidateTiles(_tilesToValidate, owner, prefab, requiredPermit))
				{
					return false;
				}
			}
			return true;
		}

		public bool ValidateTiles(List<int> tiles, IActor owner, Building prefab, PermitType requiredPermit)
		{
			// Tiles are collapsed into a pooled set of regions, so each region is judged once.
			HashSet<Region> regions = HashSetPool<Region>.Get();
			foreach (int tile in tiles)
			{
				regions.Add(ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tile));
			}
			bool result = ValidateRegions(regions, owner, prefab, requiredPermit);
			HashSetPool<Region>.Return(regions);
			return result;
		}

		public bool ValidateRegions(HashSet<Region> regions, IActor owner, Building prefab, PermitType requiredPermit)
		{
			foreach (Region region in regions)
			{
				if (ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(owner, region, requiredPermit))
				{
					continue;
				}
				BuildingCategory buildingCategory = prefab.category as BuildingCategory;
				// Without a category, or with an allowance of 0, an unpermitted region fails
				// outright and _limitExceeded stays false, which selects the permit message.
				if (!buildingCategory || buildingCategory.allowedWithoutPermit == 0)
				{
					return false;
				}
				int countInRegion = 0;
				foreach (Building item in owner.buildings.Filter(prefab))
				{
					if (!object.ReferenceEquals(item.region, region))
					{
						continue;
					}
					// With allowedWithoutPermit 2, one existing building in the region passes, but
					// a second brings the count to 2 and fails.
					if (++countInRegion >= buildingCategory.allowedWithoutPermit)
					{
						// Only a positive allowance marks the failure as a limit failure.
						_limitExceeded = buildingCategory.allowedWithoutPermit > 0;
						return false;
					}
				}
			}
			return true;
		}

		public override string GetValidationError()
		{
			try
			{
				// If formatting throws, for example when no permit type was recorded, control
				// falls through to the base message.
				return _limitExceeded ? limitExceededValidationError : string.Format(validationError, _requiredPermitType.displayName);
			}
			catch
			{
			}
			return base.GetValidationError();
		}
	}
}
