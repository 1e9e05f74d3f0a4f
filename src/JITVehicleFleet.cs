/*
 * Building component that owns a set of vehicles created on demand from a shared vehicle pool, up
 * to a maximum unless the amount is infinite. PullVehicle creates and registers a vehicle.
 * ReturnVehicle deregisters it, sends it back to the pool and raises onVehicleReturned. Owner
 * changes and demolition send every vehicle to the pool. The vehicle set is saved as GuidMapper
 * references. Once the world is ready, vehicles that failed to load or have no fleet, job or
 * existing destination are returned, and the pool is prewarmed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Assertions;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class JITVehicleFleet : BuildingBehaviour, IWorldReadyListener
	{
		[SavegameSpecialSerialized]
		public class Vehicles : SavegameHashSet<Vehicle>
		{
			/// <summary>
			/// Vehicles are stored as GuidMapper references rather than their contents, and reading
			/// reports whether the reference could be resolved.
			/// </summary>
			public override void SerializeElement(BinaryWriter writer, Vehicle element)
			{
				GuidMapper.instance.Write(writer, element);
			}

			public override bool DeserializeElement(BinaryReader reader, out Vehicle vehicle)
			{
				return GuidMapper.instance.TryRead<Vehicle>(reader, out vehicle);
			}
		}

		[GameDataObjectProperty(typeof(Vehicle), null)]
		public Vehicle vehiclePrefab;
		public int maximumVehicleAmount = 100;
		public int initialAmount;
		public bool infiniteAmount;
		private LazyComponentRef<IActorOwned> _actorOwned;
		[SavegameSerialized]
		private Vehicles _vehicles = new Vehicles();
		/// <summary>
		/// With infiniteAmount both counts report int.MaxValue. Otherwise the inactive count is the
		/// maximum minus the registered vehicles, for example 100 - 30 = 70.
		/// </summary>
		public int vehicleAmount => infiniteAmount ? int.MaxValue : maximumVehicleAmount;
		public int inactiveVehicleCount => infiniteAmount ? int.MaxValue : maximumVehicleAmount - _vehicles.Count;
		public int activeVehicleCount => _vehicles.Count;
		public IActorOwned actorOwned => _actorOwned.Get(this);
		public IActor owner => actorOwned.GetOwner();
		public IConnectionManager connectionManager => building.connectionManager;

		public event Action<Vehicle> onVehicleReturned;

		public int GetVehicleCapacity(ProductDefinition product)
		{
			return GetVehicleCapacity(product, owner);
		}

		/// <summary>
		/// A tech-tree storage override for this prefab wins over the slot count the prefab's
		/// storage has for the product.
		/// </summary>
		public int GetVehicleCapacity(ProductDefinition product, IActor actor)
		{
			int storageCapacityOverride;

			if (actor.techTreeLogistics.GetStorageCapacityOverride(vehiclePrefab, out storageCapacityOverride))
			{
				return storageCapacityOverride;
			}

			return vehiclePrefab.productStorage.GetSlots(product);
		}

		/// <summary>
		/// Registering a vehicle that is already in the set changes nothing and returns false;
		/// otherwise this fleet also becomes the vehicle's fleet.
		/// </summary>
		public virtual bool RegisterVehicle(Vehicle vehicle)
		{
			if (ContainsVehicle(vehicle))
			{
				return false;
			}
			_vehicles.Add(vehicle);
			vehicle.fleet = this;
			return true;
		}

		public virtual bool ContainsVehicle(Vehicle vehicle)
		{
			return _vehicles.Contains(vehicle);
		}

		public virtual bool DeregisterVehicle(Vehicle vehicle)
		{
			if (!ContainsVehicle(vehicle))
			{
				return false;
			}
			_vehicles.Remove(vehicle);
			vehicle.fleet = null;
			return true;
		}

		/// <summary>
		/// Returns null once the registered count reaches the maximum.
		/// </summary>
		public virtual Vehicle PullVehicle()
		{
			if (inactiveVehicleCount == 0)
			{
				return null;
			}
			var vehicle = VehicleManager.instance.CreateFromPool(vehiclePrefab, owner);
			RegisterVehicle(vehicle);
			return vehicle;
		}

		/// <summary>
		/// Throws for a vehicle this fleet doesn't hold, so callers must return vehicles to the
		/// fleet that pulled them.
		/// </summary>
		public virtual void ReturnVehicle(Vehicle vehicle)
		{
			if (!ContainsVehicle(vehicle))
			{
				throw new InvalidOperationException("Cannot return vehicle from another fleet!");
			}
			DeregisterVehicle(vehicle);
			VehicleManager.instance?.ReturnToPool(vehicle);
			onVehicleReturned?.Invoke(vehicle);
		}

		/// <summary>
		/// Every vehicle goes back to the pool with its fleet cleared. The set is cleared only
		/// after the loop, so the loop never changes what it enumerates.
		/// </summary>
		protected virtual void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
		{
			foreach (var vehicle in _vehicles)
			{
				vehicle.fleet = null;
				VehicleManager.instance?.ReturnToPool(vehicle);
				onVehicleReturned?.Invoke(vehicle);
			}
			_vehicles.Clear();
		}

		/// <summary>
		/// Subscriptions made here are undone in OnDestroy.
		/// </summary>
		private void Awake()
		{
			building.onDemolish += OnDemolish;
			building.onOwnerChanged += OnOwnerChanged;
		}

		private void OnDestroy()
		{
			building.onOwnerChanged -= OnOwnerChanged;
			building.onDemolish -= OnDemolish;
		}

		/// <summary>
		/// Sends every vehicle back to the pool and leaves the set itself as it is.
		/// </summary>
		private void OnDemolish(Building building, IActor demolisher, IActor owner)
		{
			foreach (var vehicle in _vehicles)
			{
				VehicleManager.instance.ReturnToPool(vehicle);
			}
		}

		/// <summary>
		/// Invalid vehicles are cleaned up before the pool is prewarmed with initialAmount vehicles
		/// for the owner.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			CleanUpInvalidVehicles();
			VehicleManager.instance.Prewarm(initialAmount, vehiclePrefab, owner);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void CleanUpInvalidVehicles()
		{
			// Null entries are removed first so the validation below can read each remaining
			// vehicle's fields.
			var invalidVehicles = _vehicles.RemoveWhere(vehicle => vehicle == null);
			// Invalid vehicles are collected into a pooled list and returned afterwards, because
			// ReturnVehicle removes them from the set being enumerated.
			var vehiclesWithInvalidState = ListPool<Vehicle>.Get();
			foreach (var vehicle in _vehicles)
			{
				if (!ValidateSavegameVehicle(vehicle))
				{
					vehiclesWithInvalidState.Add(vehicle);
				}
			}
			foreach (var vehicle in vehiclesWithInvalidState)
			{
				ReturnVehicle(vehicle);
			}
			invalidVehicles += vehiclesWithInvalidState.Count;
			ListPool<Vehicle>.Return(vehiclesWithInvalidState);
			// Example: one null and two invalid vehicles give 3. Any count above zero releases the
			// building storage's PULL reservations and logs an error.
			if (invalidVehicles > 0)
			{
				storage.ReleaseReservations(StorageReservationType.PULL);
				Debug.LogError($"Found {invalidVehicles} invalid vehicles in '{buildingName}' owned by '{owner}'.");
			}
		}

		/// <summary>
		/// A loaded vehicle counts as valid only if it has a fleet, an active job, and a job whose
		/// destination still exists; GoHomeJob, for example, reports its destination gone once the
		/// vehicle has no fleet.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool ValidateSavegameVehicle(Vehicle vehicle)
		{
			return vehicle.fleet != null && vehicle.activeJob != null && vehicle.activeJob.DestinationExists();
		}
	}
}
