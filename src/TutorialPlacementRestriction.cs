/*
 * Only the local player's placements are constrained; they are delegated to the tutorial manager's
 * check for the tile and rotation. Every other actor passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Tutorial Placement", menuName = "Rise of Industry/Restrictions/Tutorial Placement")]
	public class TutorialPlacementRestriction : BuildingPlacementRestriction
	{
		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			if (object.ReferenceEquals(owner, Player.localPlayer))
			{
				return ManagerBehaviour<TutorialManager>.instance.CanBuildAt(tile, rotation);
			}
			return true;
		}
	}
}
