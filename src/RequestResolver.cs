/*
 * Base for request resolution strategies stored as assets. Subclasses turn a logistic request into
 * actions and share a path cache handed over in Initialize. Initialize must run before TryGetPath,
 * which looks paths up by the two users' logistics on the given network.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public abstract class RequestResolver : ScriptableObject
    {
        protected PathCache _pathCache;

        public abstract List<LogisticRequestAction> ResolveRequest(LogisticRequest request, List<LogisticNetworkUser> possibleReceivers, List<LogisticNetworkUser> possibleSenders, List<LogisticNetworkEndpoint> forbiddenEndpoints, List<LogisticRequestAction> actions = null);

        public void Initialize(PathCache pathCache)
        {
            _pathCache = pathCache;
        }

        protected bool TryGetPath(TransportManagerUser origin, TransportManagerUser destination, NetworkManager network, out List<int> path)
        {
            return _pathCache.TryGetPath(origin.logistics, destination.logistics, network, out path);
        }
    }
}
