/*
 * Sends a building's stock to the nearest warehouse that has discovered it, by queueing road
 * delivery requests. Warehouses arrive through RegisterDiscoverer and leave through
 * UnregisterDiscoverer; each change updates the road paths and sorts the list by distance, so the
 * first entry is always the nearest. Send and CanSend use that nearest warehouse only. The class
 * also acts as the request validator for its own deliveries, letting them through only while that
 * warehouse is still reachable by road.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class SendToWarehouseOperation : BuildingBehaviour, IDiscoverable, ITransportRequestValidatorBehaviour
	{
		/// <summary>
		/// Kept sorted by distance from this building, nearest first.
		/// </summary>
		private readonly List<Warehouse> _warehouses = new List<Warehouse>();

		/// <summary>
		/// Resolved from the building on first use through Get.
		/// </summary>
		private LazyComponentRef<BuildingTransportManager> _transport;
		private LazyComponentRef<JITVehicleFleet> _fleet;
		private LazyComponentRef<DefaultTransportRequestPaymentHandlerBehaviour> _defaultPaymenetHandler;
		
		private DefaultTransportRequestPaymentHandlerBehaviour defaultPaymenetHandler => _defaultPaymenetHandler.Get(building);
		private JITVehicleFleet fleet => _fleet.Get(building);
		
		public bool canSend => targetWarehouse != null;

		private Warehouse targetWarehouse
		{
			get
			{
				if (_warehouses.Count > 0)
					return _warehouses[0];
				
				return null;
			}
		}

		/// <summary>
		/// Only discoverers belonging to the same owner as this building can find it.
		/// </summary>
		public bool CanBeDiscovered(IActor owner)
		{
			return owner == building.GetOwner();
		}

		/// <summary>
		/// Checks only the target warehouse's free space, not how much this building holds.
		/// </summary>
		public bool CanSend(ProductDefinition product, int amount)
		{
			if (!canSend)
				return false;

			return targetWarehouse.storage.FreeSpace(product) >= amount;
		}
		
		/// <summary>
		/// Sends whatever fits: 12 in stock with 8 free at the warehouse queues a delivery of 8. An
		/// empty stock or a full warehouse queues nothing.
		/// </summary>
		public void Send(ProductDefinition product)
		{
			if (!canSend)
				return;
			
			var productAmount = building.storage.Count(product);
			productAmount = Mathf.Min(productAmount, targetWarehouse.storage.FreeSpace(product));

			if (productAmount <= 0)
				return;

			_transport.Get(building).EnqueueRequest(TransportRequestType.DELIVER_TO, building.logistics, targetWarehouse.logistics, fleet.vehiclePrefab.networkManager, product, productAmount, this, defaultPaymenetHandler);
		}
		
		/// <summary>
		/// Discoverers without a Warehouse component are ignored. Each added warehouse gets a road
		/// path before the list is re-sorted.
		/// </summary>
		public void RegisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
		{
            Warehouse warehouse = buildingDiscoverer.GetComponent<Warehouse>();
            if (warehouse)
            {
                _warehouses.Add(warehouse);
                _transport.Get(building).AddPath(warehouse.logistics, ConnectivityNetworks.Road);
                _warehouses.Sort((wh1, wh2) => Vector3.Distance(wh1.transform.position, transform.position).CompareTo(Vector3.Distance(wh2.transform.position, transform.position)));
            }
		}

		public void UnregisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
		{
            Warehouse warehouse = buildingDiscoverer.GetComponent<Warehouse>();
            if (warehouse != null)
            {
                _warehouses.Remove(warehouse);
                _transport.Get(building).RemovePath(warehouse.logistics, ConnectivityNetworks.Road);
                _warehouses.Sort((wh1, wh2) => Vector3.Distance(wh1.transform.position, transform.position).CompareTo(Vector3.Distance(wh2.transform.position, transform.position)));
            }
        }

		/// <summary>
		/// Rejects the request when no warehouse is currently available to receive it.
		/// </summary>
		public bool ValidateRequest(TransportRequestHandle request)
		{
			// Both out values from CanReserve are discarded; only whether the request can reserve
			// matters.
			if (canSend && _transport.Get(building).HasPath(targetWarehouse.logistics, ConnectivityNetworks.Road)
			 && request.CanReserve(out var _, out var _))
				return true;
			else
				return false;
		}
	}
}
