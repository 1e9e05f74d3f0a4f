/*
 * Priority queue element with a read-only priority plus settable index and enqueueIndex integers
 * for the queue to keep.
 */
namespace ProjectAutomata
{
	public interface IPriorityQueueValue<TPriority>
	{
		int index { get; set; }

		int enqueueIndex { get; set; }

		TPriority priority { get; }
	}
}
