/*
 * Notification priority ordered Low = 0 through Critical = 3, so values compare by severity.
 */
namespace ProjectAutomata
{
	public enum NotificationPriority
	{
		Low,
		Medium,
		High,
		Critical
	}
}
