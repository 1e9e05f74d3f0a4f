/*
 * Tracks active vehicles, hands out vehicle ids and recycles vehicle objects in pools keyed first
 * by owner, then by prefab. CreateFromPool reuses a pooled vehicle or creates one, gives it a
 * fresh id and registers it. ReturnToPool unregisters the vehicle, clears it and deactivates it.
 * After the world reports ready, Update advances each active vehicle that is not in a queue every
 * frame, and the active set is copied into a list before saving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

[SavegameManagerObject(queue = 110)]
public class VehicleManager : ManagerBehaviour<VehicleManager>, IWorldReadyListener
{
    private class VehiclePool : Dictionary<Vehicle, Stack<Vehicle>>
    {
    }

    [SavegameSerialized]
    private ushort vehicleIdCounter;
    private HashSet<Vehicle> _vehicles = new HashSet<Vehicle>();
    private bool _worldReady;
    private Dictionary<IActor, VehiclePool> prefabPool = new Dictionary<IActor, VehiclePool>();

    public int activeVehicles => this._vehicles.Count;

    private List<Vehicle> _toUpdate = new();

    [SavegameEntityList] private List<Vehicle> _savegameVehicles;

    public HashSet<Vehicle> vehicles => this._vehicles;

    public event Action<Vehicle> onVehicleActivated;

    public event Action<Vehicle> onVehicleDeactivated;

    public Vehicle CreateFromPool(Vehicle prefab, IActor owner)
    {
        Stack<Vehicle> pool = this.prefabPool
        .GetSafe(owner)
        .GetSafe(prefab);

        Vehicle vehicle = null;
        if (pool.Count == 0)
        {
            vehicle = Vehicle.Create(prefab, owner);
        }
        else
        {
            vehicle = pool.Pop();
            vehicle.gameObject.SetActive(true);
        }

        // Every vehicle handed out, whether new or reused, gets a new id.
        vehicle.SetId(NextVehicleIndex());
        this.Register(vehicle);

        return vehicle;
    }

    public void Prewarm(int amount, Vehicle prefab, IActor owner)
    {
        for (int i = 0; i < amount; i++)
        {
            this.ReturnToPool(Vehicle.Create(prefab, owner));
        }
    }

    public void ReturnToPool(Vehicle vehicle)
    {
        // The deactivation event fires only if the vehicle was active, so returning a prewarmed
        // vehicle raises nothing.
        if (this._vehicles.Remove(vehicle))
        {
            this.onVehicleDeactivated?.Invoke(vehicle);
        }
        vehicle.CancelJob();
        vehicle.productStorage.Clear(null);
        // The pool is chosen by the vehicle's own owner and prefab, which are the same keys that
        // CreateFromPool looks up.
        this.GetPool(vehicle).Push(vehicle);
        vehicle.queue?.RemoveFromQueue(vehicle);
        vehicle.gameObject.SetActive(false);
    }

    public void Register(Vehicle vehicle)
    {
        if (!this._vehicles.Contains(vehicle))
        {
            this._vehicles.Add(vehicle);
            this.onVehicleActivated?.Invoke(vehicle);
        }
    }

    public void VehicleWasDestroyed(Vehicle vehicle)
    {
        if (this._vehicles.Remove(vehicle))
        {
            this.onVehicleDeactivated?.Invoke(vehicle);
        }
    }

    public ushort NextVehicleIndex()
    {
        this.vehicleIdCounter++;
        // Zero is skipped when the counter wraps, so after 65535 the next id is 1.
        if (this.vehicleIdCounter == 0)
        {
            this.vehicleIdCounter++;
        }
        return this.vehicleIdCounter;
    }

    private Stack<Vehicle> GetPool(Vehicle vehicle)
    {
        VehiclePool pool = this.prefabPool
        .GetSafe(vehicle.GetOwner());

        return pool
        .GetSafe(vehicle.prefab);
    }

    private void Update()
    {
        if (!_worldReady)
        {
            return;
        }

        // Copying into _toUpdate first lets a vehicle's update add vehicles to, or remove them
        // from, _vehicles without breaking the enumeration.
        foreach (Vehicle vehicle in _vehicles)
        {
            _toUpdate.Add(vehicle);
        }

        for (int i = 0, count = _toUpdate.Count; i < count; i++)
        {
            Vehicle vehicle = _toUpdate[i];
            // Vehicles waiting in a queue are skipped here.
            if (ReferenceEquals(vehicle.queue, null))
            {
                vehicle.UpdateVehicle();
            }
        }
        _toUpdate.Clear();

        TrafficManager.instance.UpdateDebugVisualization();
    }

    public void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
        TrafficManager.instance.Initialize(isLoadedFromSavegame);
        // TrafficManager is initialized before the flag is set, so Update never runs vehicles
        // ahead of that initialization.
        _worldReady = true;
    }

    public void OnSavegameSerialize()
    {
        // Snapshot of the active set for the savegame entity list; pooled, inactive vehicles are
        // not included.
        this._savegameVehicles = new List<Vehicle>(this._vehicles);
    }
}
