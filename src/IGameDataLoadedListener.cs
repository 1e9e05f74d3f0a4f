/*
 * Callback for when game data has finished loading.
 */
namespace ProjectAutomata
{
	public interface IGameDataLoadedListener
	{
		void OnGameDataLoaded();
	}
}
