/*
 * Appends the tiles it suggests for placing a prefab to a caller-supplied list.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IPlacementFinderDecorator
	{
		void GetSuggestedTiles(Building prefab, PlacementContext context, IActor owner, List<int> suggestedTiles);
	}
}
