/*
 * Passes when the owner's money agent can pay the cost the prefab reports for that owner at that
 * tile; rotation, context and affected tiles play no part.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Can Afford", menuName = "Rise of Industry/Restrictions/Can Afford")]
	public class CanAffordRestriction : BuildingPlacementRestriction
	{
		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			return owner.Get<IMoneyAgent>().CanPay(prefab.GetCostForActor(owner, tile));
		}
	}
}
