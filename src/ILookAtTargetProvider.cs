/*
 * Returns the tile index that a look-at action targets.
 */
namespace ProjectAutomata
{
	public interface ILookAtTargetProvider
	{
		int GetLookAtTargetTile();
	}
}
