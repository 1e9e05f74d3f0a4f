/*
 * Answers the logistics questions of the tech-tree interface from data rows, each tied to a
 * generic unlock. On each call the actor's tech-tree agent is asked whether that unlock is owned.
 * Network tiers, movement speed, network cost and the wormhole cost multiplier are all computed
 * this way. Vehicle capacity instead comes from a dictionary that OnUnlocked fills as unlock
 * events arrive, so an override exists only if its unlock fired while this component was
 * subscribed. Subscription starts in OnActorAwake and ends in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class TechTreeLogistics : global::ProjectAutomata.ActorComponent, global::ProjectAutomata.ITechTreeLogistics
	{
		[global::System.Serializable]
		public class VehicleCapacityUnlock
		{
			[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.TechTreeGenericUnlock), null)]
			public global::ProjectAutomata.TechTreeGenericUnlock unlock;

			[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.Vehicle), null)]
			public global::ProjectAutomata.Vehicle vehicle;

			public int capacityOverride;
		}

		[global::System.Serializable]
		public class ConnectivityNetworkTierUnlock
		{
			[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.TechTreeGenericUnlock), null)]
			public global::ProjectAutomata.TechTreeGenericUnlock unlock;

			public string network;

			public int tier;
		}

		[global::System.Serializable]
		public class ConnectivityNetworkTierSpeedUnlock
		{
			[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.TechTreeGenericUnlock), null)]
			public global::ProjectAutomata.TechTreeGenericUnlock unlock;

			public string network;

			public int tier;

			public float speedMultiplicator;
		}

		[global::System.Serializable]
		public class ConnectivityNetworkTierCostUnlock
		{
			[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.TechTreeGenericUnlock), null)]
			public global::ProjectAutomata.TechTreeGenericUnlock unlock;

			public string network;

			public int tier;

			public float costMultiplicator;
		}

		public global::ProjectAutomata.TechTreeLogistics.ConnectivityNetworkTierUnlock[] networkTierUnlocks;

		public global::ProjectAutomata.TechTreeLogistics.ConnectivityNetworkTierSpeedUnlock[] networkSpeedUnlocks;

		public global::ProjectAutomata.TechTreeLogistics.ConnectivityNetworkTierCostUnlock[] networkCostUnlocks;

		[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.TechTreeGenericUnlock), null)]
		public global::ProjectAutomata.TechTreeGenericUnlock tunnelsAndBridgesUnlock;

		[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.TechTreeGenericUnlock), null)]
		public global::ProjectAutomata.TechTreeGenericUnlock tunnelsBridgesSpeedUnlock;

		/// <summary>
		/// Returned as the whole movement coefficient on bridge or tunnel tiles, so no tier speed
		/// row applies there.
		/// </summary>
		public float tunnelsBridgesSpeedUnlockMultiplier;

		[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.TechTreeGenericUnlock), null)]
		public global::ProjectAutomata.TechTreeGenericUnlock tunnelsBridgesCostUnlock;

		/// <summary>
		/// Returned by GetWormholeCostMultiplier, not by the network cost lookup.
		/// </summary>
		public float tunnelsBridgesCostUnlockMultiplier;

		public global::System.Collections.Generic.List<global::ProjectAutomata.TechTreeLogistics.VehicleCapacityUnlock> vehicleCapacityUnlocks;

		/// <summary>
		/// Filled only by OnUnlocked and never cleared here.
		/// </summary>
		private global::System.Collections.Generic.Dictionary<global::ProjectAutomata.Vehicle, int> _vehicleCapacityOverrides = new global::System.Collections.Generic.Dictionary<global::ProjectAutomata.Vehicle, int>();

		/// <summary>
		/// Resolved from the actor on every access, not cached.
		/// </summary>
		private global::ProjectAutomata.ITechTreeAgent techTree => actor.Get<global::ProjectAutomata.ITechTreeAgent>();

		public bool tunnelsAndBridgesUnlocked
		{
			get
			{
				// ReferenceEquals compares the raw reference and bypasses Unity's overloaded ==.
				// With no unlock assigned, tunnels and bridges are available without research.
				if (!object.ReferenceEquals(tunnelsAndBridgesUnlock, null))
				{
					return techTree.IsUnlocked(tunnelsAndBridgesUnlock);
				}
				return true;
			}
		}

		public bool IsNetworkTierUnlocked(global::ProjectAutomata.ConnectivityNetwork network, int tier)
		{
			global::ProjectAutomata.TechTreeLogistics.ConnectivityNetworkTierUnlock[] array = networkTierUnlocks;
			// The first row matching both network name and tier decides, whether or not it is
			// owned. A tier with no row counts as unlocked.
			foreach (global::ProjectAutomata.TechTreeLogistics.ConnectivityNetworkTierUnlock connectivityNetworkTierUnlock in array)
			{
				if (string.Equals(network.networkName, connectivityNetworkTierUnlock.network, global::System.StringComparison.OrdinalIgnoreCase) && connectivityNetworkTierUnlock.tier == tier)
				{
					return techTree.IsUnlocked(connectivityNetworkTierUnlock.unlock);
				}
			}
			return true;
		}

		/// <summary>
		/// Once the tunnel and bridge speed unlock is owned, bridge or tunnel tiles get its
		/// multiplier; every other tile goes on to the tier speed entries.
		/// </summary>
		public float GetMovementCoefficientOnTile(int tile, global::ProjectAutomata.ConnectivityNetwork network)
		{
			if (techTree.IsUnlocked(tunnelsBridgesSpeedUnlock))
			{
				global::ProjectAutomata.TunnelBridgeModule module = network.realityLayer.GetModule<global::ProjectAutomata.TunnelBridgeModule>();
				if (module != null && module.HasBridgeOrTunnel(tile))
				{
					return tunnelsBridgesSpeedUnlockMultiplier;
				}
			}
			// Without a TierModule on the network's layer, tiles have no tier, so the coefficient
			// stays 1 and speed rows are not consulted.
			global::ProjectAutomata.TierModule module2 = network.realityLayer.GetModule<global::ProjectAutomata.TierModule>();
			if (object.ReferenceEquals(module2, null))
			{
				return 1f;
			}
			// Rows are checked in array order and the first owned match wins. Unowned rows are
			// skipped, so a later row can still match. For example, owned rows (rail, -1, 1.2)
			// then (rail, 2, 1.5) give 1.2 on a tier-2 rail tile.
			for (int i = 0; i < networkSpeedUnlocks.Length; i++)
			{
				global::ProjectAutomata.TechTreeLogistics.ConnectivityNetworkTierSpeedUnlock connectivityNetworkTierSpeedUnlock = networkSpeedUnlocks[i];
				// A tier of -1 matches every tile tier. Only entries whose unlock is owned count.
				if (string.Equals(network.networkName, connectivityNetworkTierSpeedUnlock.network, global::System.StringComparison.OrdinalIgnoreCase) && (connectivityNetworkTierSpeedUnlock.tier == -1 || connectivityNetworkTierSpeedUnlock.tier == module2.GetTier(tile)) && techTree.IsUnlocked(connectivityNetworkTierSpeedUnlock.unlock))
				{
					return connectivityNetworkTierSpeedUnlock.speedMultiplicator;
				}
			}
			return 1f;
		}

		public double GetNetworkCostMultiplier(global::ProjectAutomata.ConnectivityNetwork network, int tier)
		{
			global::ProjectAutomata.TechTreeLogistics.ConnectivityNetworkTierCostUnlock[] array = networkCostUnlocks;
			// Only owned rows count. The first one matching network and tier returns its
			// multiplier; with no match, cost stays at 1.
			foreach (global::ProjectAutomata.TechTreeLogistics.ConnectivityNetworkTierCostUnlock connectivityNetworkTierCostUnlock in array)
			{
				if (string.Equals(network.networkName, connectivityNetworkTierCostUnlock.network, global::System.StringComparison.OrdinalIgnoreCase) && connectivityNetworkTierCostUnlock.tier == tier && techTree.IsUnlocked(connectivityNetworkTierCostUnlock.unlock))
				{
					return connectivityNetworkTierCostUnlock.costMultiplicator;
				}
			}
			return 1.0;
		}

		public double GetWormholeCostMultiplier()
		{
			// Unity's bool conversion is false for a missing or destroyed asset. An unset unlock
			// therefore counts as owned, and the multiplier applies from the start.
			if (!tunnelsBridgesCostUnlock || techTree.IsUnlocked(tunnelsBridgesCostUnlock))
			{
				return tunnelsBridgesCostUnlockMultiplier;
			}
			return 1.0;
		}

		public bool GetStorageCapacityOverride(global::ProjectAutomata.Vehicle vehicle, out int capacity)
		{
			// False until OnUnlocked has stored an override for this vehicle; capacity is then 0.
			return _vehicleCapacityOverrides.TryGetValue(vehicle, out capacity);
		}

		public override void OnActorAwake(global::ProjectAutomata.IActor actor)
		{
			base.OnActorAwake(actor);
			// Only unlocks raised after this subscription reach OnUnlocked.
			actor.techTree.onUnlocked += OnUnlocked;
		}

		private void OnDestroy()
		{
			// Unsubscribes so the agent's event stops calling this component once it is destroyed.
			actor.techTree.onUnlocked -= OnUnlocked;
		}

		private void OnUnlocked(global::ProjectAutomata.TechTreeUnlock unlock)
		{
			for (int i = 0; i < vehicleCapacityUnlocks.Count; i++)
			{
				global::ProjectAutomata.TechTreeLogistics.VehicleCapacityUnlock vehicleCapacityUnlock = vehicleCapacityUnlocks[i];
				// Rows are matched by reference. Several rows may share one unlock, and each adds
				// its own vehicle.
				if (object.ReferenceEquals(vehicleCapacityUnlock.unlock, unlock))
				{
					// Dictionary.Add throws if the vehicle already has an entry. A vehicle may
					// therefore gain an override from only one fired unlock, and each unlock may
					// fire only once.
					_vehicleCapacityOverrides.Add(vehicleCapacityUnlock.vehicle, vehicleCapacityUnlock.capacityOverride);
				}
			}
		}
	}
}
