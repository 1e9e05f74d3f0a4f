/*
 * Wraps one endpoint's logistic request for the UI, where the request may be absent. Most
 * properties read through to the request, the endpoint or the local player's logistic network, and
 * return neutral values when no request exists. The four show* flags pick exactly one status line,
 * in a fixed order of precedence. Edits create, cancel or modify the request. Priority moves are
 * only announced through events, so a listener must do the reordering.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class LogisticRequestViewModel
    {

        public LogisticNetworkEndpoint endpoint { get; set; }
        public LogisticRequest request { get; set; }
        public bool hasRequest => request;
        public LogisticRequestViewModelContext context { get; set; }

        public event Action<LogisticRequestViewModel> moveUpRequested;
        public event Action<LogisticRequestViewModel> moveDownRequested;

        public string endpointName => endpoint?.buildingName;

        public List<ProductDefinition> selectableProducts =>
            endpoint?.logistics.acceptedProducts;

        public ProductDefinition product => request?.product;
        public SVGImporter.SVGAsset productIcon => product?.svgIcon;
        public string productName => product?.productName;

        public int requestedAmount
        {
            get => request?.requestedAmount ?? 0;
            set
            {
                if (request)
                    request.requestedAmount = value;
            }
        }

        public bool infiniteAmount => request && request.infinite;
        public bool isRequestActive => request && request.active;
        public bool fillVehicles => request && request.useFullVehicles;
        public string expensesThisMonth => Currency.ToString(request?.expenses.expensesThisMonth ?? 0, CurrencyFormat.AUTO);
        public string expensesLastMonth => Currency.ToString(request?.expenses.expensesLastMonth ?? 0, CurrencyFormat.AUTO);
        /// <summary>
        /// The graphs come from the local player's whole network, not only those serving this
        /// endpoint.
        /// </summary>
        public List<NetworkGraph> graphs => Player.localPlayer.logisticNetwork.graphs;
        public HashSet<Building> allowedGraphs => request?.allowedGraphs;
        public bool isRequestsModuleContext => context == LogisticRequestViewModelContext.REQUESTS_MODULE;
        public bool isLogisticRoutesPanelContext => context == LogisticRequestViewModelContext.LOGISTIC_ROUTES_PANEL;

        public int availableAmount => ComputeAvailableAmount();
        /// <summary>
        /// Returns 0 when either the endpoint or the product is missing.
        /// </summary>
        public int storedAmountAtEndpoint => !endpoint || !product ? 0 : endpoint.storage.Count(product);
        public int amountBeingMoved => request?.amountBeingMoved ?? 0;

        public bool canIncreasePriority => request && Player.localPlayer.logisticNetwork.CanIncreaseRequestPriority(request);
        public bool canDecreasePriority => request && Player.localPlayer.logisticNetwork.CanDecreaseRequestPriority(request);

        public string requestName => request?.requestName;

        private int storageCapacity => endpoint?.storage.GetSlots() ?? 0;

        /// <summary>
        /// True as soon as any graph has a user in range of the request's endpoint; false with no
        /// request or endpoint.
        /// </summary>
        public bool hasAnyUserInRange
        {
            get
            {
                if (!request?.endpoint)
                    return false;

                foreach (var graph in graphs)
                {
                    if (graph.TryGetInRange(request.endpoint, out _))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Sorts the requests for the same product by ascending priority value and walks them until
        /// this request is reached. An active request that is not fulfilled or about to be, met
        /// earlier in that order, makes this true. The pooled list is returned on both exits.
        /// </summary>
        public bool hasPreviousUnfulfilledRequests
        {
            get
            {
                if (!request)
                    return false;

                var others = Player.localPlayer.logisticNetwork.GetRequests(product);
                others.Sort((x, y) => x.priority.CompareTo(y.priority));

                foreach (var other in others)
                {
                    if (other == request)
                    {
                        ListPool<LogisticRequest>.Return(others);
                        return false;
                    }

                    if (!other.fulfilledOrWillBeSoon && other.active)
                        break;
                }

                ListPool<LogisticRequest>.Return(others);
                return true;
            }
        }

        public bool isUnderCapacity
        {
            get
            {
                if (!request)
                    return false;

                // Takes the smallest fleet vehicle capacity among the allowed graphs. For example,
                // with capacities 20 and 30 a requested amount of 15 is under capacity. With no
                // allowed graph the minimum stays int.MaxValue.
                var min = int.MaxValue;
                foreach (var graph in graphs)
                {
                    if (request.allowedGraphs.Contains(graph.prefab))
                        min = Mathf.Min(min, graph.prefabNetworkUser.logisticFleet.GetVehicleCapacity(product, Player.localPlayer));
                }

                return requestedAmount < min;
            }
        }

        /// <summary>
        /// Precedence runs: no users in range, then earlier unfulfilled requests, then under
        /// capacity (only with full vehicles), and otherwise the available amount.
        /// </summary>
        public bool showNoUsersInRangeLabel => !hasAnyUserInRange;

        public bool showHasPreviousUnfilledRequestsLabel =>
            !showNoUsersInRangeLabel && hasPreviousUnfulfilledRequests;

        public bool showIsUnderCapacity => !showNoUsersInRangeLabel &&
            !showHasPreviousUnfilledRequestsLabel && (request?.useFullVehicles ?? false) && isUnderCapacity;

        public bool showAvailableAmount => !showNoUsersInRangeLabel &&
                !showHasPreviousUnfilledRequestsLabel && !showIsUnderCapacity;

        /// <summary>
        /// A null product cancels the request. The first product creates a request with the
        /// infinite amount, and later choices only swap the product.
        /// </summary>
        public void SetProduct(ProductDefinition product)
        {
            if (!product)
            {
                Clear();
                return;
            }

            if (!request)
                request = endpoint.MakeRequest(product, LogisticRequest.INFINITE);
            else
                request.product = product;
        }

        public void Clear()
        {
            if (!request)
                return;

            // The request is cancelled on the endpoint and then dropped, so hasRequest turns
            // false.
            endpoint.CancelRequest(request);
            request = null;
        }

        public void ToggleActive()
        {
            if (!request)
                return;

            request.active = !request.active;
        }

        public void ToggleFillVehicles()
        {
            if (!request)
                return;

            request.useFullVehicles = !request.useFullVehicles;
        }

        public void SetRequestedAmountFromInputString(string inputString)
        {
            int amount;
            // Non-numeric input is ignored; numbers are clamped to the storage slots, so with
            // capacity 50 "80" gives 50 and "-3" gives 0.
            if (int.TryParse(inputString, out amount))
                requestedAmount = Mathf.Clamp(amount, 0, storageCapacity);
        }

        /// <summary>
        /// Passing capacity jumps to int.MaxValue. For example, with capacity 100 and a step of 10,
        /// 95 becomes int.MaxValue. On the next press int.MaxValue + 10 wraps negative, fails the
        /// first test and lands on 0.
        /// </summary>
        public void IncrementRequestedAmount(int amount)
        {
            if (requestedAmount + amount > storageCapacity)
            {
                requestedAmount = int.MaxValue;
                return;
            }

            else if (requestedAmount == int.MaxValue)
            {
                requestedAmount = 0;
                return;
            }

            requestedAmount += amount;
        }

        /// <summary>
        /// Going below zero jumps to int.MaxValue; for example, 5 - 10 does. From int.MaxValue the
        /// difference stays positive, so the second branch sets storage capacity.
        /// </summary>
        public void DecrementRequestedAmount(int amount)
        {
            if (requestedAmount - amount < 0)
            {
                requestedAmount = int.MaxValue;
                return;
            }

            else if (requestedAmount == int.MaxValue)
            {
                requestedAmount = storageCapacity;
                return;
            }

            requestedAmount -= amount;
        }

        public void LookAtEndpoint()
        {
            if (endpoint)
                CameraManager.instance.LookAt(endpoint.building, LookAtMovementType.IMMEDIATE, 1);
        }

        public void IncreasePriority()
        {
            // Only raises the event; the order changes solely if a subscriber acts.
            moveDownRequested?.Invoke(this);
        }

        public void DecreasePriority()
        {
            moveUpRequested?.Invoke(this);
        }

        public void SetName(string name)
        {
            if (request)
                request.nameOverride = name?.Trim();
        }

        /// <summary>
        /// Sums the stored product held by each distinct sender endpoint across the allowed graphs.
        /// A sender counts only when it has no active request for the product or its request's
        /// priority value is greater than this one's. The hash set stops an endpoint reached
        /// through several graphs from being counted twice.
        /// </summary>
        private int ComputeAvailableAmount()
        {
            if (!request)
                return 0;

            var sum = 0;

            var users = HashSetPool<LogisticNetworkEndpoint>.Get();
            var senders = ListPool<LogisticNetworkUser>.Get();

            foreach (var prefab in allowedGraphs)
            {
                Player.localPlayer.logisticNetwork.TryGetGraphForPrefab(prefab, out var graph);

                graph.GetSenders(endpoint, product, senders);

                foreach (var sender in senders)
                {
                    if (!users.Add(sender.moduleOwnerEndpoint))
                        continue;

                    var userRequest = sender.moduleOwnerEndpoint.GetRequest(request.product);

                    if (userRequest == null || !userRequest.active || userRequest.priority > request.priority)
                        sum += sender.moduleOwnerEndpoint.CountStoredProduct(product, true);
                }

                // Emptied after each graph so the next GetSenders call starts from an empty list.
                senders.Clear();
            }

            ListPool<LogisticNetworkUser>.Return(senders);
            HashSetPool<LogisticNetworkEndpoint>.Return(users);

            return sum;
        }
    }
}
