/*
 * Searches for a placement for a building prefab, optionally guided by a list of decorators, and
 * reports progress through a PlacementFinderState. Stop ends a search, HasResult and TryGetResult
 * read the outcome for a prefab and context, and Dispose releases a returned placement.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IPlacementFinder
	{
		PlacementFinderState state { get; }

		void FindPlacement(Building prefab, PlacementContext context, List<IPlacementFinderDecorator> decorators = null);

		void Stop();

		bool HasResult();

		bool TryGetResult(Building prefab, PlacementContext context, out Placement placement);

		void Dispose(Placement placement);
	}
}
