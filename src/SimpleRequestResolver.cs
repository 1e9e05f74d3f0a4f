/*
 * Resolves a request by nearest stock first. It pairs each receiver that can reach the requesting
 * endpoint with each non-forbidden sender that holds the product and has the needed paths. Each
 * pair is scored by the combined length of its three paths. Stock is then handed out in order of
 * increasing distance until the remaining amount is covered.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/RequestResovers/Simple")]
    public class SimpleRequestResolver : RequestResolver
    {
        /// <summary>
        /// Reused across calls and cleared at the start of each one.
        /// </summary>
        private List<LogisticRequestAction> _actionDistances = new List<LogisticRequestAction>();

        public override List<LogisticRequestAction> ResolveRequest(LogisticRequest request, List<LogisticNetworkUser> possibleReceivers, List<LogisticNetworkUser> possibleSenders, List<LogisticNetworkEndpoint> forbiddenEndpoints, List<LogisticRequestAction> actions = null)
        {
            // Results go into the caller's list when one is given, otherwise into a pooled one.
            ListPool<LogisticRequestAction>.GetIfNull(ref actions);
            List<int> senderToPathCache = null;
            List<int> receiverToSenderCache = null;
            List<int> recieverToRecieverCache = null;

            _actionDistances.Clear();
            foreach (LogisticNetworkUser possibleReceiver in possibleReceivers)
            {
                // First leg: from the request's endpoint to the receiver, over the receiver's
                // endpoint network.
                if(possibleReceiver.transport.TryGetPath(request.endpoint.logistics, possibleReceiver.endpointNetwork, out recieverToRecieverCache))
                {
                    foreach (LogisticNetworkUser possibleSenderUser in possibleSenders)
                    {
                        // Second leg: between receiver and sender, over the receiver's logistic
                        // network. Forbidden senders are skipped only after this lookup.
                        if(TryGetPath(possibleReceiver, possibleSenderUser, possibleReceiver.logisticNetwork, out receiverToSenderCache))
                        {
                            if (forbiddenEndpoints.Contains(possibleSenderUser.moduleOwnerEndpoint))
                                continue;
                            int storedProduct = possibleSenderUser.moduleOwnerEndpoint.CountStoredProduct(request.product);
                            if (storedProduct > 0)
                            {
                                // Third leg: from the sender's own endpoint to the sender, over
                                // its endpoint network. travelDistance sums the node counts of all
                                // three paths.
                                if(possibleSenderUser.transport.TryGetPath(possibleSenderUser.moduleOwnerEndpoint.logistics, possibleSenderUser.endpointNetwork, out senderToPathCache))
                                {
                                    _actionDistances.Add(new LogisticRequestAction
                                    {
                                        origin = possibleSenderUser.moduleOwnerEndpoint,
                                        destination = request.endpoint,
                                        originUser = possibleSenderUser,
                                        destinationUser = possibleReceiver,
                                        amount = storedProduct,
                                        product = request.product,
                                        travelDistance = recieverToRecieverCache.Count + senderToPathCache.Count + receiverToSenderCache.Count
                                    });
                                }
                            }
                        }
                    }
                }
            }

            int remaining = request.remainingAmount;
            var allocatedPerSender = DictionaryPool<LogisticNetworkEndpoint, int>.Get();
            // The same sender can appear once per receiver, each entry offering its full stock, so
            // nearest entries are served first and what they take is counted against the sender.
            foreach (LogisticRequestAction actionDistance in _actionDistances.OrderBy(ad => ad.travelDistance))
            {
                int vehicleCapacity = actionDistance.originUser.vehicleCapacity;
                int allocated;
                allocatedPerSender.TryGetValue(actionDistance.originUser.moduleOwnerEndpoint, out allocated);
                // Never more than the request still needs, or more than the part of the sender's
                // stock not yet given out.
                int amount = Mathf.Min(remaining, actionDistance.amount - allocated);
                if (request.useFullVehicles)
                {
                    // Rounds down to whole vehicles. Example: with 25 remaining, 30 unallocated
                    // and capacity 10, min gives 25 and rounding gives 20; a sender with fewer
                    // than 10 left gets nothing.
                    amount = amount / vehicleCapacity * vehicleCapacity;
                }
                if(amount > 0)
                {
                    LogisticRequestAction action = actionDistance;
                    action.amount = amount;
                    actions.Add(action);
                    remaining -= action.amount;
                    allocatedPerSender[actionDistance.originUser.moduleOwnerEndpoint] = allocated + action.amount;
                    if (remaining <= 0) break;
                }
            }

            // The pooled tally is handed back before returning.
            DictionaryPool<LogisticNetworkEndpoint, int>.Return(allocatedPerSender);
            return actions;
        }
    }
}
