/*
 * Placement connection target, either a tile or a state road; DEFAULT is 0, the same value as
 * TILE.
 */
namespace ProjectAutomata
{
	public enum PlacementConnectionTargetType
	{
		TILE,
		STATE_ROAD,
		DEFAULT = 0
	}
}
