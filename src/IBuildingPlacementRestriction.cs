/*
 * Placement rule for a prefab at a tile and rotation for an owner, with error text when validation
 * fails.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface IBuildingPlacementRestriction
    {
        bool ValidatePlacement(Building prefab, IActor owner, PlacementContext context, int tile, Direction rotation, List<int> affectedTiles);
        string GetValidationError();
    }
}
