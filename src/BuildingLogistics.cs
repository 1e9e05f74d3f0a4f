/*
 * Holds a building's logistics state: the products it accepts and provides, its access and accept
 * rules, and its logistics options. Awake fills both lists from GameData when
 * canAcceptAndProvideAll is set. It also caches any ILogisticsAcceptControl components, which then
 * take over Accepts. UpdateLogistics rewrites the lists in place, raising a per-list event when a
 * list changes and onLogisticsUpdated on every call. The options setter brackets each change with
 * optionsChanging and optionsChanged, and Start announces the current value once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class BuildingLogistics : BuildingBehaviour, ILogisticsUser, ICopyableSettings
    {
        private const int INTERNAL_COLLECTION_CAPACITY = 10;

        private LazyComponentRef<IConnectionManager> _connectionManager;
        private LazyComponentRef<IProductStorage> _productStorage;
        private LazyComponentRef<ILogisticAccessControl> _logisticAccessControl;

        /// <summary>
        /// Stays null when Awake finds no accept-control components, and Accepts treats null as the
        /// sign to fall back to the product lists.
        /// </summary>
        private List<ILogisticsAcceptControl> _logisticAcceptControls;

        private LazyComponentRef<VehicleQueue> _vehicleQueue;

        [Header("Runtime Debug")]
        [SavegameSerialized]
        public List<ProductDefinition> acceptedProducts = new List<ProductDefinition>(INTERNAL_COLLECTION_CAPACITY);
        [SavegameSerialized]
        public List<ProductDefinition> outgoingProducts = new List<ProductDefinition>(INTERNAL_COLLECTION_CAPACITY);

        [SerializeField]
        [FormerlySerializedAs("_canAcceptAndProvideAll")]
        public bool canAcceptAndProvideAll;
        /// <summary>
        /// When set and no ILogisticAccessControl component is present, CanAccess admits only the
        /// building's owner.
        /// </summary>
        public bool isOnlyAccessibleForOwner;

        [SavegameSerialized]
        private LogisticsUserOptions _options;
        [SavegameSerialized]
        private bool _explicitManualMode;

        #region Events and Properties
        public IActor owner => building.buildingOwner;

        public VehicleQueue queue => _vehicleQueue.Get(this);

        public string userName => building?.buildingName;

        public string entityName => userName;

        public IConnectionManager connectionManager => _connectionManager.Get(this);

        public IProductStorage productStorage => _productStorage.Get(this);

        public List<ProductDefinition> accepted => acceptedProducts;

        public List<ProductDefinition> outgoing => outgoingProducts;

        public LogisticsUserOptions options
        {
            get => _options;
            // Events fire only on an actual change: optionsChanging sees the new value while
            // _options still holds the old one, then optionsChanged follows the assignment.
            set
            {
                if (_options != value)
                {
                    optionsChanging?.Invoke(this, value);
                    _options = value;
                    optionsChanged?.Invoke(this, _options);

                    // Dropping AUTO_WH marks the building as explicitly manual; turning AUTO_WH
                    // back on later does not reset the flag.
                    if ((_options & LogisticsUserOptions.AUTO_WH) == LogisticsUserOptions.NONE)
                    {
                        _explicitManualMode = true;
                    }
                }
            }
        }

        public bool explicitManualMode => _explicitManualMode;

        bool ILogisticsUser.canAcceptAndProvideAll => canAcceptAndProvideAll;

        public event Action onAcceptedUpdated;
        public event Action onOutgoingUpdated;
        public event Action onLogisticsUpdated;
        public event Action<ILogisticsUser, LogisticsUserOptions> optionsChanging;
        public event Action<ILogisticsUser, LogisticsUserOptions> optionsChanged;
        #endregion

        /// <summary>
        /// An ILogisticAccessControl component, when present, decides alone; otherwise the owner
        /// rule applies.
        /// </summary>
        public bool CanAccess(IActor actor)
        {
            var accessControl = _logisticAccessControl.Get(this);
            if(accessControl != null)
            {
                return accessControl.CanAccess(actor);
            }
            return CheckOwnerAccess(actor);
        }

        public bool CheckOwnerAccess(IActor actor)
        {
            // Example: with isOnlyAccessibleForOwner false every actor passes; with it true only
            // the actor equal to building.buildingOwner does.
            return !isOnlyAccessibleForOwner || actor == building.buildingOwner;
        }

        public bool Accepts(IActor actor, ProductDefinition definition)
        {
            // Any accept-control component replaces the list check entirely: one control returning
            // true is enough, and if none does the product is refused even when
            // canAcceptAndProvideAll is set.
            if (_logisticAcceptControls != null)
            {
                foreach (var control in _logisticAcceptControls)
                {
                    if (control.CanAccept(actor, definition))
                        return true;
                }

                return false;
            }

            return canAcceptAndProvideAll || acceptedProducts.ContainsReference(definition);
        }

        public bool Provides(IActor actor, ProductDefinition definition)
        {
            return canAcceptAndProvideAll || outgoingProducts.ContainsReference(definition);
        }

        /// <summary>
        /// A null argument stands for the assets GameData puts into a fresh list. Each stored list
        /// is replaced, and its own event raised, only when ListReferenceEquality reports a
        /// difference.
        /// </summary>
        public void UpdateLogistics(List<ProductDefinition> acceptedProducts, List<ProductDefinition> outgoingProducts)
        {
            bool acceptedTemporary = false;
            if (acceptedProducts == null)
            {
                // This pooled list is owned here and returned after copying; lists passed in by
                // the caller are never returned to the pool.
                acceptedProducts = ListPool<ProductDefinition>.Get();
                GameData.instance.GetAssets(acceptedProducts);
                acceptedTemporary = true;
            }

            bool outgoingTemporary = false;
            if (outgoingProducts == null)
            {
                outgoingProducts = ListPool<ProductDefinition>.Get();
                GameData.instance.GetAssets(outgoingProducts);
                outgoingTemporary = true;
            }

            var changedAccept = !acceptedProducts.ListReferenceEquality(this.acceptedProducts);
            var changedOutgoing = !outgoingProducts.ListReferenceEquality(this.outgoingProducts);

            if (changedAccept)
            {
                this.acceptedProducts.Clear();
                foreach (var accept in acceptedProducts)
                {
                    this.acceptedProducts.Add(accept);
                }

                onAcceptedUpdated?.Invoke();
            }

            if (acceptedTemporary)
                ListPool<ProductDefinition>.Return(acceptedProducts);

            if (changedOutgoing)
            {
                this.outgoingProducts.Clear();
                foreach (var outgoing in outgoingProducts)
                {
                    this.outgoingProducts.Add(outgoing);
                }

                onOutgoingUpdated?.Invoke();
            }

            if (outgoingTemporary)
                ListPool<ProductDefinition>.Return(outgoingProducts);

            onLogisticsUpdated?.Invoke();
        }

        private void Awake()
        {
            if (canAcceptAndProvideAll)
            {
                UpdateLogistics(null, null);
            }

            var accessControl = ListPool<ILogisticsAcceptControl>.Get();
            GetComponents(accessControl);
            if (accessControl.Count > 0)
            {
                // Copied into a private list because the pooled one goes back to the pool below.
                _logisticAcceptControls = new List<ILogisticsAcceptControl>();
                foreach (var control in accessControl)
                {
                    _logisticAcceptControls.Add(control);
                }
            }
            ListPool<ILogisticsAcceptControl>.Return(accessControl);
        }

        private void Start()
        {
            // Announces the current options once at startup so listeners learn the value even if
            // it was never set through the setter.
            optionsChanged?.Invoke(this, options);
        }

        public void WriteMySettingsTo(object other)
        {
            var otherWagon = other as BuildingLogistics;
            if (!otherWagon)
                return;

            // Order matters: the options setter may force the target's manual flag to true, and
            // the next line then overwrites it with this building's flag.
            otherWagon.options = _options;
            otherWagon._explicitManualMode = _explicitManualMode;
        }
    }
}
