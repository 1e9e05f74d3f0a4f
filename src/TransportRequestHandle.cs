/*
 * A small value that names a TransportRequest by its manager id and passes each property, event
 * and action through to it. The request object comes from TransportRequestManager on first use and
 * is cached in the copy that looked it up, while only the id is saved. Equality and hashing use
 * the id alone, so two handles with the same id are equal whether or not either has cached the
 * request.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    // Data handle for a TransportRequest. We prefer not keeping strong references to data objects.
    // NOTE: Please assume this object may become invalid in next tick, so do not store for long periods of time.
    // Either check IsValidHandle or use the TransportRequestManager.GetValidRequest method.
    [SavegameSpecialSerialized]
    public struct TransportRequestHandle : IEquatable<TransportRequestHandle>
    {
        /// <summary>
        /// Built from the manager's INVALID_ID with no cached request.
        /// </summary>
        public static TransportRequestHandle INVALID = new TransportRequestHandle(SequentialPooledEntityManager<TransportRequestHandle, TransportRequest>.INVALID_ID);

        [SavegameSerialized]
        private ulong _id;

        [NonSerialized]
        private TransportRequest _cache;

        public TransportRequestHandle(ulong id)
        {
            _id = id;
            _cache = null;
        }

        public TransportRequestHandle(ulong id, TransportRequest request)
        {
            _id = id;
            _cache = request;
        }

        public ulong id => _id;

        public bool IsValidHandle => TransportRequestManager.instance?.HasEntity(this) ?? false;

        private TransportRequest _request
        {
            get
            {
                // Because this is a struct, the cache is filled only in the copy this getter runs
                // on, and other copies do their own lookup. With no manager instance the cache
                // stays null, and every pass-through member below then dereferences null.
                if (_cache == null)
                {
                    _cache = TransportRequestManager.instance?.GetEntity(this);
                }
                return _cache;
            }
        }

        #region Data Pass-Through Properties
        public TransportRequestStatus status { get => _request.status; set => _request.status = value; }
        public TransportRequestType type { get => _request.type; set => _request.type = value; }
        public BuildingLogistics origin { get => _request.origin; set => _request.origin = value; }
        public BuildingLogistics destination { get => _request.destination; set => _request.destination = value; }
        public int distance { get => _request.distance; set => _request.distance = value; }
        public NetworkManager network { get => _request.network; set => _request.network = value; }
        public ProductDefinition product { get => _request.product; set => _request.product = value; }
        public int productAmount { get => _request.productAmount; set => _request.productAmount = value; }
        public ITransportRequestValidatorBehaviour validator { get => _request.validator; set => _request.validator = value; }
        public ITransportRequestPaymentHandlerBehaviour paymentHandler { get => _request.paymentHandler; set => _request.paymentHandler = value; }
        
        public event Action<TransportRequestHandle, Vehicle, float> paidForDispatch
        {
            add => _request.paidForDispatch += value;
            remove => _request.paidForDispatch -= value;
        }

        public event Action<TransportRequestHandle> deliveriesCompleted
        {
            add => _request.deliveriesCompleted += value;
            remove => _request.deliveriesCompleted -= value;
        }

        public event Action<TransportRequestHandle> completed
        {
            add => _request.completed += value;
            remove => _request.completed -= value;
        }

        #endregion

        public bool CanReserve(out bool canPut, out bool canPull)
        {
            return _request.CanReserve(out canPut, out canPull);
        }

        // Asks an outside system to validate if this request is still valid.
        public bool Validate()
        {
            // Passes this handle straight to the validator instead of asking the manager for one.
            // With no validator the request counts as valid.
            return validator?.ValidateRequest(this) ?? true;
        }

        // Charges the specified vehicle to this request if applicable.
        // Called by the TransportManager when a vehicle is dispatched.
        public float PayVehicleDispatch(Vehicle vehicle)
        {
            return _request.PayVehicleDispatch(vehicle);
        }

        public void NotifyDeliveriesCompleted()
        {
            _request.NotifyDeliveriesCompleted();
        }

        public void Complete()
        {
            _request.Complete();
        }

        public void Fail()
        {
            _request.Fail();
        }

        public override int GetHashCode()
        {
            // Folds the 64-bit id into int range. For example, id 2147483648 (int.MaxValue + 1)
            // hashes to 1.
            return (int)(_id % int.MaxValue);
        }

        public bool Equals(TransportRequestHandle other)
        {
            // Compares ids only and ignores the cached request.
            return other._id == _id;
        }

        public override string ToString()
        {
            // Checks validity first, so an invalid handle prints only its id without touching the
            // request.
            return IsValidHandle ?
                $"REQUEST: {_id}, origin: {origin} destination: {destination}, "
                + $" product: {product}, amount {productAmount}, state: {status}"
                : $"REQUEST: Invalid ID: {_id}";
        }
    }
}
