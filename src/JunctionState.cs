/*
 * Kinds of junction a tile can form, from no connection to a cross, plus an illegal state; the
 * values are explicit and non-sequential, so any stored number must match them exactly.
 */
namespace ProjectAutomata
{
	public enum JunctionState
	{
		NO_CONNECTION = 46,
		DEAD_END = 105,
		STRAIGHT = 73,
		CORNER = 76,
		T_JUNCTION = 84,
		CROSS = 88,
		ILLEGAL = 63
	}
}
