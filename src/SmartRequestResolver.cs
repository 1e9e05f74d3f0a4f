/*
 * Resolves a request by cost. For each sender, it gathers the sender's own endpoint when that
 * endpoint holds the product and picks the receiver that gives the cheapest per-unit route to the
 * requesting endpoint. It then plans how many full vehicles the sender can fill from stock not yet
 * claimed by cheaper senders. A transport solver picks vehicle counts from that plan, and
 * GenerateActions turns them into actions drawn from endpoint stock. When partial loads are
 * allowed and the solver fell short, leftover stock is shipped in order of per-unit cost for the
 * remainder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/RequestResovers/Smart")]
    public class SmartRequestResolver : RequestResolver
    {
        /// <summary>
        /// Lower bound for each solver cost, so a zero or negative route cost enters the solver as
        /// 1.
        /// </summary>
        private const int MINIMAL_DISPATCH_COST = 1;

        /// <summary>
        /// Per-sender plan: the chosen receiver, the per-unit cost through it, the vehicle budget
        /// and the endpoints it ships from, ordered by cost.
        /// </summary>
        private struct SenderInfo : IDisposable
        {
            public LogisticNetworkUser sender;
            public LogisticNetworkUser receiver;
            public float productTransportCost;
            public int maxVehicleCount;
            public List<LogisticNetworkEndpoint> endpoints;

            /// <summary>
            /// Hands the endpoints list back to the pool; ResolveRequest calls this on every stored
            /// entry before clearing.
            /// </summary>
            public void Dispose()
            {
                ListPool<LogisticNetworkEndpoint>.Return(endpoints);
                endpoints = null;
            }
        }

        /// <summary>
        /// Per-endpoint stock bookkeeping. availableProduct is drawn down as actions are created,
        /// while unsassignedProduct is drawn down only when vehicle budgets are planned, so the two
        /// differ within one call.
        /// </summary>
        private struct EndpointInfo : IDisposable
        {
            public int availableProduct;
            public int unsassignedProduct;

            /// <summary>
            /// Pooled map from each sender to its predicted dispatch cost to this endpoint; it is
            /// returned in Dispose.
            /// </summary>
            private Dictionary<LogisticNetworkUser, float> transportCost;
            private LogisticNetworkEndpoint endpoint;

            public EndpointInfo(LogisticNetworkEndpoint endpoint)
            {
                this.availableProduct = 0;
                this.unsassignedProduct = 0;

                this.transportCost = DictionaryPool<LogisticNetworkUser, float>.Get();
                this.endpoint = endpoint;
            }

            public float TransportCost(LogisticNetworkUser sender)
            {
                // Senders with no recorded cost fall back to float.MaxValue, which sorts them
                // last.
                return transportCost.GetSafe(sender, float.MaxValue);
            }

            public void AddTransportCost(LogisticNetworkUser sender)
            {
                // Predicted from the sender's endpoint network to this endpoint's logistics.
                transportCost[sender] = sender.GetPredictedVehicleDispatchCost(sender.endpointNetwork, endpoint.logistics);
            }

            public void Dispose()
            {
                DictionaryPool<LogisticNetworkUser, float>.Return(transportCost);
            }
        }

        private LogisticNetworkUser _receiver;
        private int _runtimeRemaining;

        /// <summary>
        /// Reused across calls; its solution is read right after SolveTransport.
        /// </summary>
        private TransportSolver _solver = new SmartTransportSolver();

        private List<SenderInfo> _senderInfo = new List<SenderInfo>();
        private Dictionary<LogisticNetworkEndpoint, EndpointInfo> _endpointInfo = new Dictionary<LogisticNetworkEndpoint, EndpointInfo>();
        private List<TransportSolver.TransportSoverInput> _solverData = new List<TransportSolver.TransportSoverInput>();

        /// <summary>
        /// The comparison delegate is created once and reused. The sender it compares for is passed
        /// through the field below, since a Comparison takes only the two items.
        /// </summary>
        private Comparison<LogisticNetworkEndpoint> _findEndpointsComparison;
        private LogisticNetworkUser _findEndpointsSenderComparisonParam;

        /// <summary>
        /// Same pattern as the endpoint comparison, carrying the remaining amount instead.
        /// </summary>
        private Comparison<SenderInfo> _generateAdditionalActionsComparison;
        private int _generateAdditionalActionsComparisonRemainingParam;

        public override List<LogisticRequestAction> ResolveRequest(LogisticRequest request, List<LogisticNetworkUser> possibleReceivers, List<LogisticNetworkUser> possibleSenders, List<LogisticNetworkEndpoint> forbiddenEndpoints, List<LogisticRequestAction> actions = null)
        {
            //Return and clear heap allocated
            foreach (var item in _senderInfo)
            {
                // Each entry is a struct copy, but it refers to the same pooled list, so returning
                // the list through the copy is enough.
                item.Dispose();
            }
            foreach (var item in _endpointInfo)
            {
                var info = item.Value;
                info.Dispose();
            }
            _senderInfo.Clear();
            _endpointInfo.Clear();
            // Emptied here so GenerateSolverInput appends to a clean list.
            _solverData.Clear();

            //Generate info for senders and check which ones are usable
            foreach (var sender in possibleSenders)
            {
                //If request "wants" entire full vehicles check if sender "wants" to send entire vehicles
                if (request.useFullVehicles && sender.vehicleCapacity > request.remainingAmount)
                    continue;


                SenderInfo info = new SenderInfo
                {
                    sender = sender,
                };
                // info.endpoints is still null here, so FindEndpoints takes a pooled list. As a
                // side effect, it records EndpointInfo for the sender's endpoint.
                info.endpoints = FindEndpoints(sender, request.product, forbiddenEndpoints, info.endpoints);

                LogisticNetworkUser foundReceiver = null;
                // foundReceiver stays null when no receiver is usable, and the sender is then left
                // out.
                float transportCost = ComputeLowestTransrportCost(sender, request.endpoint, possibleReceivers, out foundReceiver);

                if (foundReceiver != null)
                {
                    //Compute informations considering transport cost.
                    info.productTransportCost = TransportCostAverage(info) + transportCost;
                    info.receiver = foundReceiver;
                    _senderInfo.Add(info);
                }
            }

            if (_senderInfo.Count == 0)
            {
                // A fresh list is returned here, not the caller's actions list.
                return new List<LogisticRequestAction>();
            }

            //Sort senders based on cost and amount needed
            _senderInfo.Sort((SenderInfo si1, SenderInfo si2) => si1.productTransportCost.CompareTo(si2.productTransportCost));

            // Budgets are planned in ascending cost order, because each CalculateMaxVehicleCount
            // call claims unassigned stock and later senders see only what is left.
            for (int i = 0; i < _senderInfo.Count; i++)
            {
                // SenderInfo is a struct, so the entry is copied out, changed and written back.
                SenderInfo temp = _senderInfo[i];
                temp.maxVehicleCount = CalculateMaxVehicleCount(request, _senderInfo[i].sender, _senderInfo[i].endpoints);
                _senderInfo[i] = temp;
            }

            // Solver input is built in _senderInfo order, so solution indexes are read as
            // positions in _senderInfo.
            _solver.SolveTransport(request.remainingAmount, GenerateSolverInput(_senderInfo, _solverData));

            actions = GenerateActions(request, _solver.solution, _senderInfo, _endpointInfo, actions);

            //Check if "additional" actions is needed
            if (_solver.solutionSize < request.remainingAmount && !request.useFullVehicles)
            {
                actions = GenerateAdditionalActions(request.remainingAmount - _solver.solutionSize, request, _senderInfo, actions);
            }

            return actions;
        }

        private void PrintSolution(TransportSolver solver, string name)
        {
            // Logs the solver's amount and cost, then each chosen sender with its units (vehicle
            // count × capacity).
            var log = name + ":";
            log += "\nAMOUNT: " + solver.solutionSize;
            log += "\nCOST: " + solver.solutionCost;
            foreach (var item in solver.solution)
            {
                log += $"\n{_senderInfo[item.index].sender.buildingName} - {item.amount * _senderInfo[item.index].sender.vehicleCapacity}";
            }
            Debug.Log(log);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<LogisticNetworkEndpoint> FindEndpoints(LogisticNetworkUser sender, ProductDefinition product, List<LogisticNetworkEndpoint> forbiddenEndpoints, List<LogisticNetworkEndpoint> preAlloc)
        {
            ListPool<LogisticNetworkEndpoint>.GetIfNull(ref preAlloc);

            // A forbidden sender keeps an empty endpoint list and so contributes no stock.
            if (forbiddenEndpoints.Contains(sender.moduleOwnerEndpoint))
                return preAlloc;

            List<int> pathCache;
            int storedProduct = sender.moduleOwnerEndpoint.CountStoredProduct(product);
            bool reachable = sender.transport.HasPath(sender.moduleOwnerEndpoint.logistics, sender.endpointNetwork);
            // The endpoint is used only when it holds the product and has a path to the sender
            // over the endpoint network.
            if (storedProduct > 0)
            {
                if (reachable)
                {
                    sender.transport.TryGetPath(sender.moduleOwnerEndpoint.logistics, sender.endpointNetwork, out pathCache);
                    // There is one EndpointInfo per endpoint, shared by every sender that ships
                    // from it. An existing entry keeps the costs recorded for other senders.
                    if (!_endpointInfo.TryGetValue(sender.moduleOwnerEndpoint, out EndpointInfo endpointInfo))
                    {
                        endpointInfo = new EndpointInfo(sender.moduleOwnerEndpoint);
                    }
                    // Both counts start at the endpoint's current stored amount.
                    endpointInfo.unsassignedProduct = endpointInfo.availableProduct = sender.moduleOwnerEndpoint.CountStoredProduct(product);

					preAlloc.Add(sender.moduleOwnerEndpoint);
                    endpointInfo.AddTransportCost(sender);
                    // Written back because EndpointInfo is a struct.
                    _endpointInfo[sender.moduleOwnerEndpoint] = endpointInfo;
                }
            }

            // Orders this sender's endpoints cheapest first, which is the order TryShippingProduct
            // draws from.
            SortEndpointsByTransportCost(preAlloc, sender);

            return preAlloc;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SortEndpointsByTransportCost(List<LogisticNetworkEndpoint> endpoints, LogisticNetworkUser sender)
        {
            _findEndpointsSenderComparisonParam = sender;
            if (_findEndpointsComparison == null)
            {
                _findEndpointsComparison = FindEndpointsComparison;
            }
            endpoints.Sort(_findEndpointsComparison);
        }

        private int FindEndpointsComparison(LogisticNetworkEndpoint endpoint, LogisticNetworkEndpoint otherEndpoint)
        {
            // The sender comes from the field set by SortEndpointsByTransportCost just before
            // sorting.
            var sender = this._findEndpointsSenderComparisonParam;
            var ei1 = _endpointInfo[endpoint];
            var ei2 = _endpointInfo[otherEndpoint];
            return ei1.TransportCost(sender).CompareTo(ei2.TransportCost(sender));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float ComputeLowestTransrportCost(LogisticNetworkUser sender, LogisticNetworkEndpoint target, List<LogisticNetworkUser> recievers, out LogisticNetworkUser bestReciever)
        {
            // float.MaxValue marks that no receiver is usable; only a strictly cheaper cost
            // replaces the current best.
            float transportCost = float.MaxValue;
            bestReciever = null;
            foreach (var reciever in recievers)
            {
                // Dispatch cost of one vehicle from sender to receiver; it is float.MaxValue when
                // there is no path or the two buildings differ in prefab.
                float cost = GetDispatchCost(sender, reciever, sender.logisticFleet.vehiclePrefab, sender.logisticPaymentHandler);
                if (cost < float.MaxValue)
                {
                    // Converts to a per-unit cost, then adds the receiver's predicted dispatch to
                    // the target. Example: a dispatch of 50 with capacity 10 gives 5, and a
                    // predicted 3 more gives 8.
                    cost = cost / sender.vehicleCapacity;
                    cost += reciever.GetPredictedVehicleDispatchCost(reciever.endpointNetwork, target.logistics);
                    if (cost < transportCost)
                    {
                        transportCost = cost;
                        bestReciever = reciever;
                    }
                }
            }
            return transportCost;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CalculateMaxVehicleCount(LogisticRequest request, LogisticNetworkUser sender, List<LogisticNetworkEndpoint> endpoints)
        {
            // Sums stock not yet claimed by cheaper senders' plans.
            int availableProduct = endpoints.Sum(pe => _endpointInfo[pe].unsassignedProduct);
            // Example: with 25 remaining, 32 unclaimed and capacity 10, min gives 25, which is 2
            // vehicles, so 20 units get claimed.
            int maxVehicleCount = Mathf.Min(request.remainingAmount, availableProduct) / sender.vehicleCapacity;
            availableProduct = maxVehicleCount * sender.vehicleCapacity;
            // Claims those units from endpoints in cost order, taking what each one has until none
            // are left to claim.
            foreach (LogisticNetworkEndpoint endpoint in endpoints)
            {
                var newVehille = Mathf.Min(availableProduct, _endpointInfo[endpoint].unsassignedProduct);
                var endpointInfo = _endpointInfo[endpoint];
                endpointInfo.unsassignedProduct -= newVehille;
                _endpointInfo[endpoint] = endpointInfo;
                availableProduct -= newVehille;
                if (availableProduct <= 0) break;
            }
            return maxVehicleCount;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<TransportSolver.TransportSoverInput> GenerateSolverInput(List<SenderInfo> senderInfo, List<TransportSolver.TransportSoverInput> preAlloc)
        {
            ListPool<TransportSolver.TransportSoverInput>.GetIfNull(ref preAlloc);
            foreach (var info in senderInfo)
            {
                preAlloc.Add(new TransportSolver.TransportSoverInput()
                {
                    available = info.maxVehicleCount,
                    vehicleSize = info.sender.vehicleCapacity,
                    cost = Mathf.Max(MINIMAL_DISPATCH_COST, info.productTransportCost)
                });
            }
            return preAlloc;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<LogisticRequestAction> GenerateActions(LogisticRequest inputRequest, ReadOnlyList<TransportSolver.TransportSolutionItem> solution, List<SenderInfo> senderInfo, Dictionary<LogisticNetworkEndpoint, EndpointInfo> endpointInfo, List<LogisticRequestAction> preAlloc)
        {
            ListPool<LogisticRequestAction>.GetIfNull(ref preAlloc);
            foreach (var transportItem in solution)
            {
                var info = senderInfo[transportItem.index];
                // Converts the vehicle count to units; TryShippingProduct may ship less if
                // endpoint stock already ran low.
                var neededAmount = transportItem.amount * info.sender.vehicleCapacity;
                TryShippingProduct(neededAmount, inputRequest, senderInfo[transportItem.index], endpointInfo, preAlloc);
            }
            return preAlloc;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<LogisticRequestAction> GenerateAdditionalActions(int remaining, LogisticRequest request, List<SenderInfo> senderInfo, List<LogisticRequestAction> preAlloc)
        {
            ListPool<LogisticRequestAction>.GetIfNull(ref preAlloc);

            // Sorts _senderInfo, which is the same list ResolveRequest passes in as senderInfo, so
            // the loop below follows the new order.
            SortSenderInfoByCost(_senderInfo, remaining);

            foreach (var info in senderInfo)
            {
                // Uses stock still left after GenerateActions, not the planned budgets.
                var availableProduct = GetAvailableProduct(info);
                if (availableProduct <= 0)
                    continue;//No product available
                // A partial load here may be smaller than the vehicle capacity.
                var shippedAmount = TryShippingProduct(Mathf.Min(remaining, availableProduct), request, info, _endpointInfo, preAlloc);

                remaining -= shippedAmount;
                if (remaining <= 0) break;
            }
            return preAlloc;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SortSenderInfoByCost(List<SenderInfo> senderInfo, int remaining)
        {
            this._generateAdditionalActionsComparisonRemainingParam = remaining;
            if (_generateAdditionalActionsComparison == null)
            {
                _generateAdditionalActionsComparison = GenerateAdditionalActionsComparison;
            }
            senderInfo.Sort(_generateAdditionalActionsComparison);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GenerateAdditionalActionsComparison(SenderInfo info, SenderInfo otherInfo)
        {
            var remaining = _generateAdditionalActionsComparisonRemainingParam;
            var availableProduct = Mathf.Min(remaining, GetAvailableProduct(info));
            var otherAvailableProduct = Math.Min(remaining, GetAvailableProduct(otherInfo));
            // Per-unit price of shipping min(remaining, stock) with this sender.
            float costPerUnit = GetShippingCost(info, availableProduct);
            float otherCostPerUnit = GetShippingCost(otherInfo, otherAvailableProduct);
            return costPerUnit.CompareTo(otherCostPerUnit);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int TryShippingProduct(int neededAmount, LogisticRequest inputRequest, SenderInfo senderInfo, Dictionary<LogisticNetworkEndpoint, EndpointInfo> endpointInfo, List<LogisticRequestAction> preAlloc)
        {
            int localRequired = neededAmount;
            foreach (var endpoint in senderInfo.endpoints)
            {
                if (localRequired <= 0) break;
                var origInfo = endpointInfo[endpoint];
                // Draws from availableProduct, not unsassignedProduct, so it sees only stock that
                // earlier actions in this call left.
                var thatEndpointAmount = Mathf.Min(origInfo.availableProduct, localRequired);
                if (thatEndpointAmount > 0)
                {
                    localRequired -= thatEndpointAmount;

                    preAlloc.Add(new LogisticRequestAction()
                    {
                        product = inputRequest.product,
                        destination = inputRequest.endpoint,
                        destinationUser = senderInfo.receiver,
                        originUser = senderInfo.sender,
                        origin = endpoint,
                        amount = thatEndpointAmount
                    });

                    origInfo.availableProduct -= thatEndpointAmount;
                    // Written back because EndpointInfo is a struct.
                    endpointInfo[endpoint] = origInfo;
                }
            }
            // Units shipped; smaller than neededAmount when the endpoints run dry.
            return neededAmount - localRequired;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected float GetDispatchCost(TransportManagerUser origin, TransportManagerUser destination, Vehicle vehicle, TransportRequestPaymentHandlerBehaviour paymentHandler)
        {
            List<int> path = null;
            // Callers treat float.MaxValue as an unusable route.
            if (origin.building.prefab != destination.building.prefab || !TryGetPath(origin, destination, vehicle.networkManager, out path))
            {
                return float.MaxValue;
            }
            // Priced for a single product unit over the path's computed distance.
            return paymentHandler.GetVehicleDispatchCost(origin.logistics, vehicle, vehicle.networkManager.CalculateDistance(path), 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float GetShippingCost(SenderInfo info, int amount)
        {
            // Spreads a full vehicle's cost over the units actually carried. Example: per-unit
            // cost 2, capacity 10 and 4 units give 2×10/4 = 5 per unit; 10 or more units give back
            // 2.
            return info.productTransportCost * info.sender.vehicleCapacity / Mathf.Min(info.sender.vehicleCapacity, amount);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetAvailableProduct(SenderInfo info)
        {
            int availableProduct = 0;
            foreach (var endpoint in info.endpoints)
            {
                availableProduct += _endpointInfo[endpoint].availableProduct;
            }

            return availableProduct;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float TransportCostAverage(SenderInfo info)
        {
            // Adds up each endpoint's predicted cost for this sender.
            float transportCostAverage = 0;
            foreach (var endpoint in info.endpoints)
            {
                transportCostAverage += _endpointInfo[endpoint].TransportCost(info.sender);
            }

            return transportCostAverage;
        }
    }
}
