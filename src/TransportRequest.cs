/*
 * Holds one pooled transport request: its route, product and amount, status, validator and payment
 * handler. Its events are raised when a dispatch is paid, when deliveries finish, and when the
 * request completes or fails. Handles passed to listeners and validators come from
 * TransportRequestManager.instance.GetHandle. The network is saved by name and resolved again
 * after loading, and Clear resets the route, product, status, handlers and event subscribers for
 * reuse from the pool.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    // Data container class for the request manager.
    public class TransportRequest
    {
        [SavegameSerialized]
        public TransportRequestStatus status;
        [SavegameSerialized]
        public TransportRequestType type;
        [SavegameSerialized]
        public BuildingLogistics origin;
        [SavegameSerialized]
        public BuildingLogistics destination;
        [SavegameSerialized]
        public int distance;
        /// <summary>
        /// Not saved directly. OnSavegameSerialize stores its name in _networkName, and
        /// AfterSavegameLoad looks the network up again.
        /// </summary>
        public NetworkManager network;
        [SavegameSerialized]
        public ProductDefinition product;
        [SavegameSerialized]
        public int productAmount;
        [SavegameSerialized]
        public ITransportRequestValidatorBehaviour validator;
        [SavegameSerialized]
        public ITransportRequestPaymentHandlerBehaviour paymentHandler;

        [SavegameSerialized]
        private string _networkName;

        public event Action<TransportRequestHandle, Vehicle, float> paidForDispatch;
        public event Action<TransportRequestHandle> deliveriesCompleted;
        public event Action<TransportRequestHandle> completed;

        public void Clear()
        {
            type = TransportRequestType.INVALID;
            status = TransportRequestStatus.INVALID;
            origin = null;
            destination = null;
            distance = 0;
            network = null;
            product = null;
            productAmount = 0;
            validator = null;
            paymentHandler = null;

            paidForDispatch = null;
            deliveriesCompleted = null;
            completed = null;
        }

        /// <summary>
        /// The pull side is where the product leaves and the put side is where it arrives. For
        /// DELIVER_TO the origin supplies the destination, and for PICKUP_FROM the roles swap. Any
        /// other type throws.
        /// </summary>
        public bool CanReserve(out bool canPut, out bool canPull)
        {
            IProductStorage putDestination;
            IProductStorage pullDestination;
            switch (type)
            {
                case TransportRequestType.DELIVER_TO:
                    pullDestination = origin.building.storage;
                    putDestination = destination.building.storage;
                    break;
                case TransportRequestType.PICKUP_FROM:
                    pullDestination = destination.building.storage;
                    putDestination = origin.building.storage;
                    break;
                default:
                    throw new InvalidOperationException($"Invalid {nameof(TransportRequestType)} '{type}'.");
            }

            // Only the put reservation passes the origin's owner. Both checks always run, so the
            // caller learns each side's result even when one fails.
            canPut = putDestination.CanReserve(product, productAmount, StorageReservationType.PUT, origin.owner);
            canPull = pullDestination.CanReserve(product, productAmount, StorageReservationType.PULL);
            return canPut && canPull;
        }

        // Asks an outside system to validate if this request is still valid.
        public bool Validate()
        {
            // With no validator the request counts as valid.
            return validator?.ValidateRequest(TransportRequestManager.instance.GetHandle(this)) ?? true;
        }

        // Charges the specified vehicle to this request if applicable.
        // Called by the TransportManager when a vehicle is dispatched.
        public float PayVehicleDispatch(Vehicle vehicle)
        {
            if (paymentHandler == null)
            {
                return 0;
            }
            float charge = paymentHandler.PayVehicleDispatch(this, vehicle);
            // The event fires only for a positive charge, while zero or negative charges are still
            // returned.
            if (charge > 0)
            {
                paidForDispatch?.Invoke(TransportRequestManager.instance.GetHandle(this), vehicle, charge);
            }
            return charge;
        }
        public void OnSavegameSerialize()
        {
            _networkName = network.networkName;
        }

        public void AfterSavegameLoad()
        {
            network = World.instance.networks.GetNetwork(_networkName);
            _networkName = null;
        }

        public void NotifyDeliveriesCompleted()
        {
            deliveriesCompleted?.Invoke(TransportRequestManager.instance.GetHandle(this));
        }

        public void Complete()
        {
            // Complete and Fail share the completed event. Status is set before the event fires,
            // so listeners can tell the outcomes apart by reading it.
            status = TransportRequestStatus.SUCCEEDED;
            completed?.Invoke(TransportRequestManager.instance.GetHandle(this));
        }

        public void Fail()
        {
            status = TransportRequestStatus.FAILED;
            completed?.Invoke(TransportRequestManager.instance.GetHandle(this));
        }
    }
}
