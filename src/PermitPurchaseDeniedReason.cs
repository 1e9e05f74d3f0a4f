/*
 * Reasons a permit purchase is refused, with NONE = 0 as the first value.
 */
namespace ProjectAutomata
{
	public enum PermitPurchaseDeniedReason
	{
		NONE,
		OWNED_ALREADY,
		CANNOT_AFFORD,
		NO_HEADQUARTERS,
		ALREADY_TAKEN
	}
}
