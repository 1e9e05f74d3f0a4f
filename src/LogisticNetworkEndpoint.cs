/*
 * Acts as a building's endpoint on its owner's logistic network. It tracks the logistic users
 * among the building's modules and the set of their building prefabs, and refreshes the graphs of
 * its open requests when modules come or go. Requests are made through the owner's network and
 * kept locally so they can be cancelled on owner change or destruction. Stock queries can subtract
 * what is already requested, and providing is blocked when pull is disabled or transport priority
 * blocks the product.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class LogisticNetworkEndpoint : TransportManagerUser, ITransportRequestValidatorBehaviour, IBuildingCreatedCallbackReceiver, IBuildingBuiltCallbackReceiver, IWorldReadyListener
    {
        /// <summary>
        /// Set in OnCreated from the building owner's network and replaced when the owner changes.
        /// While it is null, CancelRequest and CancelAllRequests do nothing.
        /// </summary>
        ILogisticNetworkAgent _logisticNetwork;
        LazyComponentRef<TransportPriorityResolver> _transportPriority = new LazyComponentRef<TransportPriorityResolver>();

        [SavegameSerialized]
        bool _isPullDisabled;

        [SavegameSerialized]
        List<LogisticRequest> _requests = new List<LogisticRequest>();

        public ReadOnlyList<LogisticRequest> requests => new ReadOnlyList<LogisticRequest>(_requests);

        public bool isPullDisabled => _isPullDisabled;

        /// <summary>
        /// Holds the prefabs of the connected users' buildings. Because it is a set, users that
        /// share a prefab count once here.
        /// </summary>
        public HashSet<Building> connectedGraphs { get; } = new HashSet<Building>();
        public List<LogisticNetworkUser> connectedUsers { get; private set; }
        private TransportPriorityResolver transportPriority => _transportPriority.Get(this);


        /// <summary>
        /// Called from OnBuilt for a new building and from OnWorldBecameReady for a loaded one. It
        /// takes the current modules, then subscribes so later module changes update the same
        /// lists.
        /// </summary>
        void Initialize()
        {
            connectedUsers = new List<LogisticNetworkUser>(building.moduleOwner.modules.Count);

            foreach (Module module in building.moduleOwner.modules)
            {
                if (module.GetComponent<LogisticNetworkUser>() is LogisticNetworkUser logisticUser)
                {
                    connectedUsers.Add(logisticUser);
                    connectedGraphs.Add(logisticUser.building.prefab);
                }
            }
            building.moduleOwner.onModuleBuilt += OnModuleBuilt;
            building.moduleOwner.onModuleRemoved += OnModuleRemoved;

            UpdateRequests();
        }

        void OnModuleBuilt(Module module)
        {
            if (module.GetComponent<LogisticNetworkUser>() is LogisticNetworkUser logisticUser)
            {
                connectedUsers.Add(logisticUser);
                connectedGraphs.Add(logisticUser.building.prefab);
                UpdateRequests();
            }
        }

        void OnModuleRemoved(Module module)
        {
            if (module.GetComponent<LogisticNetworkUser>() is LogisticNetworkUser logisticUser)
            {
                connectedUsers.Remove(logisticUser);
                // The set is rebuilt instead of dropping the one prefab, because a remaining user
                // may still share that prefab.
                connectedGraphs.Clear();
                foreach (LogisticNetworkUser user in connectedUsers)
                {
                    connectedGraphs.Add(user.building.prefab);
                }
                UpdateRequests();
            }
        }

        public void OnBuilt(Building building)
        {
            Initialize();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (isLoadedFromSavegame) Initialize();
        }

        public LogisticRequest MakeRequest(ProductDefinition product, int amount)
        {
            // The request is registered with the current owner's network and also kept locally so
            // that CancelRequest can find it later.
            var request = building.GetOwner().logisticNetwork.AddRequest(this, product, amount);
            _requests.Add(request);
            return request;
        }

        public void CancelRequest(LogisticRequest request)
        {
            if (_logisticNetwork == null) return;
            // Only requests this endpoint holds are passed to the network for removal. Unknown or
            // already removed requests are ignored.
            if (_requests.Remove(request))
            {
                _logisticNetwork.RemoveRequest(request);
            }
        }

        /// <summary>
        /// With ignoreRequests false, the requested amounts for the product are subtracted first.
        /// For example, 10 stored with requests of 4 and 8 gives -2, which is clamped to 0.
        /// </summary>
        public int CountStoredProduct(ProductDefinition product, bool ignoreRequests = true)
        {
            int amount = storage.Count(product);

            if (!ignoreRequests)
            {
                foreach (LogisticRequest request in _requests)
                {
                    if (request.product == product)
                    {
                        amount -= request.requestedAmount;
                    }
                }
            }

            return Mathf.Max(0, amount);
        }

        /// <summary>
        /// Returns the first request for the product, or null if there is none.
        /// </summary>
        public LogisticRequest GetRequest(ProductDefinition product)
        {
            foreach (LogisticRequest r in _requests)
            {
                if (r.product == product)
                {
                    return r;
                }
            }
            return null;
        }

        public bool CanProvide(ProductDefinition product, bool ignoreRequests = true)
        {
            return !_isPullDisabled && !transportPriority.IsTransportBlocked(product, TransportPriorityResolver.TransportType.LOGISTIC) &&
                CountStoredProduct(product, ignoreRequests) > 0;
        }

        public bool HasRequestForProduct(ProductDefinition product)
        {
            foreach (LogisticRequest r in _requests)
            {
                if (r.product == product)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetPullStatus(bool enabled)
        {
            _isPullDisabled = !enabled;
        }

        void UpdateRequests()
        {
            foreach (LogisticRequest request in _requests)
            {
                request.UpdateGraphs();
            }
        }

        protected override void MakeTransportRequests()
        {
            // We don't handle transport directly
        }

        void OnDestroy()
        {
            building.onOwnerChanged -= OnOwnerChanged;
            CancelAllRequests();
        }

        private void CancelAllRequests()
        {
            if (_logisticNetwork == null) return;

            // Walks backwards because CancelRequest removes entries from _requests during the
            // loop.
            for (int i = _requests.Count - 1; i >= 0; i--)
            {
                CancelRequest(_requests[i]);
            }
        }

        public bool ValidateRequest(TransportRequestHandle request)
        {
            return ValidateRequestCommon(request);
        }

        public void OnCreated(Building building)
        {
            _logisticNetwork = this.building.buildingOwner.logisticNetwork;
            // Subscribed here and removed again in OnDestroy.
            this.building.onOwnerChanged += OnOwnerChanged;
        }

        private void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
        {
            // Requests are cancelled against the old network before the switch. When the new owner
            // is null, the old network stays cached.
            CancelAllRequests();
            if (newOwner != null)
            {
                _logisticNetwork = newOwner.logisticNetwork;
            }
        }
    }
}
