/*
 * Exposes the WorldData it holds.
 */
namespace ProjectAutomata
{
	public interface IWorldDataProvider
	{
		WorldData world { get; }
	}
}
