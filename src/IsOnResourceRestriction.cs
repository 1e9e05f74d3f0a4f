/*
 * Passes only when the anchor tile holds no building and its resource node was created from the
 * configured resource prefab. Only that single tile is checked, not the rest of the footprint.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Is On Resource", menuName = "Rise of Industry/Restrictions/Is On Resource")]
	public class IsOnResourceRestriction : BuildingPlacementRestriction
	{
		[GameDataObjectProperty(typeof(ResourceNode))]
		public ResourceNode resource;

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			if (World.instance.block.IsBlocked(tile, BlockReason.Building))
			{
				return false;
			}
			// resourceNodes is indexed directly by tile; a null entry means the tile has no node.
			ResourceNode resourceNode = World.ResourceNodes.resourceNodes[tile];
			return !object.ReferenceEquals(resourceNode, null) && object.ReferenceEquals(resourceNode.prefab, resource);
		}
	}
}
