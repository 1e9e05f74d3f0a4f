/*
 * Base for restrictions that need an unreserved, harvestable resource node within a range of the
 * tile. Subclasses choose the recipe and the range. The recipe is stored in a field so that the
 * cached delegate and the error message can read it after ValidatePlacement, which means both
 * reflect the most recent call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class ResourceWithinRange : BuildingPlacementRestriction
	{
		protected Recipe _recipe;

		private Func<ResourceNode, bool> _validateResourceDelegate;

		/// <summary>
		/// Definition of the first result entry of the stored recipe; _recipe must have been set by
		/// an earlier ValidatePlacement.
		/// </summary>
		protected ProductDefinition harvestedResource => _recipe.result.entries[0].definition;

		protected abstract Recipe GetRecipe(Building building, ModuleOwner hub);

		protected abstract float GetValidationRange(Building building, ModuleOwner hub);

		public override bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles)
		{
			ModuleOwner hub = context.hub?.moduleOwner;
			_recipe = GetRecipe(prefab, hub);
			// The delegate is created once and reused, so later calls don't allocate a new one.
			if (_validateResourceDelegate == null)
			{
				_validateResourceDelegate = ValidateResource;
			}
			return ResourceNode.All.Any(tile, GetValidationRange(prefab, hub), _validateResourceDelegate);
		}

		public override string GetValidationError()
		{
			try
			{
				return string.Format(validationError, harvestedResource.productName);
			}
			catch
			{
			}
			return base.GetValidationError();
		}

		private bool ValidateResource(ResourceNode resource)
		{
			// A node must match the recipe's water or land kind, produce the harvested product, be
			// harvestable and not be reserved.
			return _recipe.usedByWaterResourceHarvester == resource.generation.canSpawnOnWater && harvestedResource == resource.resourceProduct && resource.canBeHarvested && !resource.reserved;
		}
	}
}
