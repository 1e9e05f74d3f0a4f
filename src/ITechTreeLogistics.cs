/*
 * Actor component for logistics tech: whether tunnels and bridges are unlocked, which network
 * tiers are unlocked, movement coefficients per tile and network, cost multipliers for networks by
 * tier and for wormholes, and a try-form vehicle storage capacity override.
 */
namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface ITechTreeLogistics : IActorComponent
	{
		bool tunnelsAndBridgesUnlocked { get; }

		bool IsNetworkTierUnlocked(ConnectivityNetwork network, int tier);

		float GetMovementCoefficientOnTile(int tile, ConnectivityNetwork network);

		double GetNetworkCostMultiplier(ConnectivityNetwork network, int tier);

		double GetWormholeCostMultiplier();

		bool GetStorageCapacityOverride(Vehicle vehicle, out int capacity);
	}
}
