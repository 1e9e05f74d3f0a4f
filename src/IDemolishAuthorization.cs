/*
 * Per-actor permission checks for demolishing a building, removing a network on a tile, or
 * changing a tile's traversability on a network; IPlayer extends this interface, so every player
 * answers these checks.
 */
namespace ProjectAutomata
{
	public interface IDemolishAuthorization
	{
		bool CanDemolishBuilding(IActor actor, Building building);

		bool CanDemolishNetwork(IActor actor, ConnectivityNetwork network, int tile);

		bool CanChangeTraversability(IActor actor, ConnectivityNetwork network, int tile);
	}
}
