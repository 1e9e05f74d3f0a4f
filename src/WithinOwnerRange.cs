/*
 * Requires every affected tile to lie within the hub module owner's range, and one out-of-range
 * tile rejects the placement. Placements with no hub, or a hub without a module owner, pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Within Owner Range", menuName = "Rise of Industry/Restrictions/Within Owner Range")]
	public class WithinOwnerRange : BuildingPlacementRestriction
	{
		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			if (object.ReferenceEquals(context.hub, null))
			{
				return true;
			}
			ModuleOwner moduleOwner = context.hub.moduleOwner;
			if (object.ReferenceEquals(moduleOwner, null))
			{
				return true;
			}
			foreach (int affectedTile in affectedTiles)
			{
				if (!moduleOwner.IsWithinRange(affectedTile))
				{
					return false;
				}
			}
			return true;
		}
	}
}
