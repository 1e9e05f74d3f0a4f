/*
 * Supplies a replacement DataCategory for a game data object; because T is contravariant, a
 * provider written for IGameDataObject also serves any more specific type.
 */
namespace ProjectAutomata
{
	public interface IDataCategoryProvider<in T> where T : IGameDataObject
	{
		DataCategory GetOverrideCategory(T obj);
	}
}
