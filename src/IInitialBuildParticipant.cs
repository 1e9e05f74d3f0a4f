/*
 * Takes part in the initial build by adding work to an ActorBuildingQueue, and exposes an integer
 * priority alongside.
 */
namespace ProjectAutomata
{
	public interface IInitialBuildParticipant
	{
		int priority { get; }

		void PerformInitialBuild(ActorBuildingQueue buildingQueue);
	}
}
