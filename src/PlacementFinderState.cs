/*
 * Search state of an IPlacementFinder; STOPPED is 0, so a default value reads as stopped.
 */
namespace ProjectAutomata
{
	public enum PlacementFinderState
	{
		STOPPED,
		STOPPING,
		SEARCHING
	}
}
