/*
 * Exposes an enabled flag that is read through a property and changed only through SetEnabled.
 */
namespace ProjectAutomata
{
	public interface IDisableController
	{
		bool IsEnabled { get; }

		void SetEnabled(bool enabled);
	}
}
