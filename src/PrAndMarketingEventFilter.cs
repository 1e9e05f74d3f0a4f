/*
 * Filter for PR and marketing events: none, only owned, or only non-owned.
 */
namespace ProjectAutomata
{
	public enum PrAndMarketingEventFilter
	{
		NONE,
		ONLY_OWNED,
		ONLY_NON_OWNED
	}
}
