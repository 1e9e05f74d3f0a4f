/*
 * Scores a building placement in two separate passes, one for the placement itself and one for its
 * paths. Each pass writes a PlacementEvaluation holding a score and a discard flag, given the
 * owner, prefab, context and affected tiles.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IPlacementEvaluator
	{
		void EvaluatePlacement(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation);

		void EvaluatePaths(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation);

		/// <summary>
		/// Takes both earlier results as inputs, so both evaluation passes must run first.
		/// </summary>
		void CombineEvaluations(Building prefab, PlacementEvaluation placement, PlacementEvaluation paths, out PlacementEvaluation combined);
	}
}
