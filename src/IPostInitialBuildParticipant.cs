/*
 * Callback for after the initial build has completed.
 */
namespace ProjectAutomata
{
	public interface IPostInitialBuildParticipant
	{
		void OnInitialBuildCompleted();
	}
}
