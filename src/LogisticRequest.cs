/*
 * Represents one pooled, save-persisted demand for a product at a network endpoint, with an
 * amount, priority, active flag, allowed graphs and the tickets of deliveries under way. Remaining
 * demand is worked out from the endpoint's storage, less the amounts on live tickets. AddTicket
 * hooks each ticket so that dispatch payments go to the expenses tracker, and completion removes
 * the ticket and returns it to the ticket pool. Clear prepares the component for reuse.
 */
using System.Collections.Generic;
using System;
using System.IO;

using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class LogisticRequest : MonoBehaviour
    {
        /// <summary>
        /// Buildings are stored by name and looked up again through GameData on load;
        /// DeserializeElement reports false when no asset matches the name.
        /// </summary>
        [SavegameSpecialSerialized]
        public class BuildingSavegameHashSet : SavegameHashSet<Building>
        {
            public override void SerializeElement(BinaryWriter writer, Building element)
            {
                writer.Write(element.name);
            }

            public override bool DeserializeElement(BinaryReader reader, out Building building)
            {
                return GameData.instance.TryGetAsset(reader.ReadString(), out building);
            }
        }


        /// <summary>
        /// Equal to the int.MaxValue that infinite compares against, so passing it as the amount
        /// makes remaining demand follow the storage's free space.
        /// </summary>
        public static int INFINITE = int.MaxValue;


        [SavegameSerialized]
        private LogisticNetworkEndpoint _endpoint;

        [SavegameSerialized]
        private ProductDefinition _product;

        [SavegameSerialized]
        private int _amount;

        [SavegameSerialized]
        private int _priority;

        [SavegameSerialized]
        private bool _active;

        [SavegameSerialized]
        private bool _useFullVehicles;

        [SavegameConstructorParams]
        private object[] _constructorParams;

        [SavegameSerialized]
        private BuildingSavegameHashSet _allowedGraphs = new BuildingSavegameHashSet();

        /// <summary>
        /// Not serialized; UpdateGraphs rebuilds it from _allowedGraphs and the endpoint's
        /// connected graphs.
        /// </summary>
        private HashSet<Building> _possibleGraphs = new HashSet<Building>();

        [SavegameSerialized]
        private LogisticRequestExpensesTracker _expenses = new LogisticRequestExpensesTracker();

        [SavegameSerialized]
        private List<LogisticActionTicketHandle> _tickets = new List<LogisticActionTicketHandle>();

        [SavegameSerialized]
        private string _nameOverride;


        public LogisticNetworkEndpoint endpoint => _endpoint;
        public IActor actor => _endpoint.building.buildingOwner;
        public IProductStorage endpointStorage => endpoint?.storage;
        public ProductDefinition product
        {
            get => _product;
            set
            {
                // Fires onProductChanged only on a real change, and derives _active again from the
                // new product: assigning one activates the request, and assigning null deactivates
                // it.
                if (product != value)
                {
                    _product = value;
                    _active = product;
                    onProductChanged?.Invoke(this);
                }
            }
        }
        public int requestedAmount { get => _amount; set => _amount = value; }
        public bool infinite => _amount == int.MaxValue;
        /// <summary>
        /// Finite example: an amount of 50 with 20 already stored gives 30, and the result turns
        /// negative once storage holds more than 50. An infinite request uses the free space for
        /// the product instead.
        /// </summary>
        public int remainingAmountWithoutDeliveries => infinite ? endpointStorage.FreeSpace(product) : _amount - endpointStorage.Count(product);
        /// <summary>
        /// Subtracts the ticket amounts already on their way and clamps at zero, e.g. 30 still
        /// needed with 40 in transit gives 0.
        /// </summary>
        public int remainingAmount => Mathf.Max(remainingAmountWithoutDeliveries - amountBeingMoved, 0);

        public int amountBeingMoved
        {
            get
            {
                int amountBeingMoved = 0;
                foreach (LogisticActionTicketHandle ticket in _tickets)
                {
                    amountBeingMoved += ticket.amount;
                }
                return amountBeingMoved;
            }
        }

        /// <summary>
        /// fulfilled looks only at storage, while fulfilledOrWillBeSoon also counts deliveries in
        /// transit.
        /// </summary>
        public bool fulfilled => remainingAmountWithoutDeliveries <= 0;
        public bool fulfilledOrWillBeSoon => remainingAmount == 0;

        /// <summary>
        /// Negative priorities are stored as 0.
        /// </summary>
        public int priority {get => _priority; set => _priority = Mathf.Max(0, value);}

        public bool active
        {
            get => _active;
            // Without a product the request can't be switched on.
            set => _active = product ? value : false;
        }

        public bool useFullVehicles { get => _useFullVehicles; set => _useFullVehicles = value; }

        public HashSet<Building> allowedGraphs => _allowedGraphs.hashSet;
        public HashSet<Building> possibleGraphs => _possibleGraphs;

        public LogisticRequestExpensesTracker expenses => _expenses;

        public string nameOverride { get => _nameOverride; set => _nameOverride = value; }
        public string requestName => LogisticRequestManager.networkLocalization.GetRequestName(this);


        public event Action<LogisticRequest> onProductChanged;


        [SavegameEntityConstructor]
        public static LogisticRequest Create()
        {
            // Every request is a component on the pool manager's shared entities GameObject, not
            // on its own object.
            LogisticRequest request = PooledEntityManager<LogisticRequest>.instance.entitiesGameObject.AddComponent<LogisticRequest>();
            request._constructorParams = new object[0];
            return request;
        }


        /// <summary>
        /// Allowed graphs are added to whatever the set already holds, and possibleGraphs stays as
        /// it is until UpdateGraphs runs; useFullVehicles always starts true.
        /// </summary>
        public void Initialize(LogisticNetworkEndpoint endpoint, ProductDefinition product, int amount, int priority, List<Building> allowedGraphs = null)
        {
            _endpoint = endpoint;
            _product = product;
            _amount = amount;
            _priority = priority;
            _active = product;

            _useFullVehicles = true;

            if (allowedGraphs != null)
            {
                foreach (Building building in allowedGraphs)
                {
                    _allowedGraphs.Add(building);
                }
            }
        }

        public void Cancel()
        {
            endpoint?.CancelRequest(this);
        }

        /// <summary>
        /// The ticket's amount counts toward amountBeingMoved until its completion handler removes
        /// it.
        /// </summary>
        public void AddTicket(LogisticActionTicketHandle ticket)
        {
            ticket.paidForDispatch += OnPaidForDispatch;
            ticket.onCompleted += TicketCompleted;
            _tickets.Add(ticket);
        }

        private void OnPaidForDispatch(LogisticActionTicketHandle ticket, Vehicle vehicle, float paidAmount)
        {
            _expenses.LogDispatchCost(vehicle, paidAmount);
        }

        /// <summary>
        /// Unhooks both handlers before giving the handle back to the ticket pool, so the pooled
        /// handle keeps no link to this request.
        /// </summary>
        private void TicketCompleted(LogisticActionTicketHandle ticket)
        {
            ticket.onCompleted -= TicketCompleted;
            ticket.paidForDispatch -= OnPaidForDispatch;
            _tickets.Remove(ticket);

            ManagerBehaviour<AdvancedPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>>.instance.ReturnEntity(ticket);
        }

        public void DisallowGraph(Building prefab)
        {
            _allowedGraphs.Remove(prefab);
            UpdateGraphs();
        }

        public void AllowGraph(Building prefab)
        {
            _allowedGraphs.Add(prefab);
            UpdateGraphs();
        }

        /// <summary>
        /// Needs _endpoint to be set; the result is the allowed graphs that the endpoint is
        /// currently connected to.
        /// </summary>
        public void UpdateGraphs()
        {
            _possibleGraphs.Clear();
            foreach (Building building in _allowedGraphs)
            {
                if (_endpoint.connectedGraphs.Contains(building))
                {
                    _possibleGraphs.Add(building);
                }
            }
        }

        /// <summary>
        /// Resets the request for reuse by the pool. Tickets are unhooked and returned, with the
        /// manager lookup accepting a missing instance. Then endpoint, product, graphs, expenses,
        /// priority and active are reset.
        /// </summary>
        public void Clear()
        {
            foreach (LogisticActionTicketHandle ticket in _tickets)
            {
                ticket.onCompleted -= TicketCompleted;
                ticket.paidForDispatch -= OnPaidForDispatch;

                ManagerBehaviour<AdvancedPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>>.instance?.ReturnEntity(ticket);
            }
            _tickets.Clear();

            _allowedGraphs.Clear();
            _endpoint = null;
            _expenses.Clear();
            _priority = 0;
            _product = null;
            _allowedGraphs?.Clear();
            _possibleGraphs?.Clear();
            _active = false;

            // Also drops the month-end subscription that OnEnable added.
            TimeManager.instance.onMonthEnd -= OnMonthEnd;
        }

        private void OnEnable()
        {
            TimeManager.instance.onMonthEnd += OnMonthEnd;
        }

        private void OnDisable()
        {
            TimeManager.instance.onMonthEnd -= OnMonthEnd;
        }

        /// <summary>
        /// Rolls this request's expenses over each month while the component is enabled.
        /// </summary>
        private void OnMonthEnd(GameDate gd)
        {
            _expenses.OnMonthEnd(gd);
        }

        private void OnDestroy()
        {
            foreach (LogisticActionTicketHandle ticket in _tickets)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<LogisticActionTicketHandle, LogisticActionTicket>>.instance?.ReturnEntity(ticket);
            }
            _tickets.Clear();
        }

        /// <summary>
        /// Registers the loaded request with the pool, rebuilds possibleGraphs and hooks completion
        /// again on the loaded tickets, since event subscriptions are not among the saved fields.
        /// </summary>
        public void AfterSavegameLoad()
        {
            PooledEntityManager<LogisticRequest>.instance.RegisterEntity(this);
            UpdateGraphs();
            foreach (LogisticActionTicketHandle ticket in _tickets)
            {
                ticket.onCompleted += TicketCompleted;
            }
        }
    }
}
