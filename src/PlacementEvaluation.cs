/*
 * Placement evaluation result, a float score and a discard flag, as written by
 * IPlacementEvaluator.
 */
namespace ProjectAutomata
{
	public struct PlacementEvaluation
	{
		public float score;

		public bool discard;
	}
}
