/*
 * Implements the logistics tech-tree interface with every answer fixed at its unrestricted value.
 * Tunnels, bridges and every network tier count as unlocked, movement and cost multipliers are 1,
 * and no vehicle gets a capacity override.
 */
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
	[global::ProjectAutomata.SavegameEntityComponent]
	public class FullyUnlockedTechTreeLogistics : global::ProjectAutomata.ActorComponent, global::ProjectAutomata.ITechTreeLogistics
	{
		public bool tunnelsAndBridgesUnlocked => true;

		public bool IsNetworkTierUnlocked(global::ProjectAutomata.ConnectivityNetwork network, int tier)
		{
			return true;
		}

		public float GetMovementCoefficientOnTile(int tile, global::ProjectAutomata.ConnectivityNetwork network)
		{
			return 1f;
		}

		public double GetNetworkCostMultiplier(global::ProjectAutomata.ConnectivityNetwork network, int tier)
		{
			return 1.0;
		}

		public double GetWormholeCostMultiplier()
		{
			return 1.0;
		}

		public bool GetStorageCapacityOverride(global::ProjectAutomata.Vehicle vehicle, out int capacity)
		{
			capacity = 0;
			// False means there is no override; capacity is set to 0 only because an out parameter
			// must be assigned.
			return false;
		}
	}
}
