/*
 * Vehicle update step meant to run on the main thread.
 */
namespace ProjectAutomata
{
	public interface IVehicleMainThreadUpdate
	{
		void MainThreadUpdate();
	}
}
