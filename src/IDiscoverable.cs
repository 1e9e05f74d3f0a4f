/*
 * Lets BuildingDiscoverer instances register and unregister on an object, and asks whether a given
 * owner can discover it.
 */
namespace ProjectAutomata
{
	public interface IDiscoverable
	{
		bool CanBeDiscovered(IActor owner);

		void RegisterDiscoverer(BuildingDiscoverer buildingDiscoverer);

		void UnregisterDiscoverer(BuildingDiscoverer buildingDiscoverer);
	}
}
