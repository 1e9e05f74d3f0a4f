/*
 * Common shape of game data objects: a group name and a DataCategory; IDataCategoryProvider
 * constrains its type argument to this interface.
 */
namespace ProjectAutomata
{
	public interface IGameDataObject
	{
		string groupName { get; }

		DataCategory category { get; }
	}
}
