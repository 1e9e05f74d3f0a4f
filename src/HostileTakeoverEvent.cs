/*
 * Carries the taken-over company and its acquiring actor to event receivers.
 */
namespace ProjectAutomata
{
	public struct HostileTakeoverEvent
	{
		public IActor originalOwner;

		public IActor newOwner;

		public HostileTakeoverEvent(IActor originalOwner, IActor newOwner)
		{
			this.originalOwner = originalOwner;
			this.newOwner = newOwner;
		}
	}
}
