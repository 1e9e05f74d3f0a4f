/*
 * Whether a look-at move is animated or immediate.
 */
namespace ProjectAutomata
{
	public enum LookAtMovementType
	{
		ANIMATED,
		IMMEDIATE
	}
}
