/*
 * Backs one row that pairs a logistic request with a network graph. The row shows the graph's
 * icon, name and vehicle capacity, and whether that graph is allowed for the request. Its buttons
 * add the graph's prefab to the request's allowed set or remove it.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class LogisticRequestGraphItemViewModel : MonoBehaviour
    {
        public NetworkGraph graph { get; set; }
        public LogisticRequest request { get; set; }
        public SVGImporter.SVGAsset graphIcon => prefabUser?.graphIcon;
        public string prefabName => graph?.prefab.buildingName;
        public int vehicleCapacity => _user?.vehicleCapacity ?? 0;
        /// <summary>
        /// Reading this stores the in-range user in _user, so vehicleCapacity reflects the last
        /// evaluation of anyInRange and stays 0 before it.
        /// </summary>
        public bool anyInRange => graph?.TryGetInRange(request.endpoint, out _user) ?? false;
        public bool allowed => anyInRange && request.allowedGraphs.Contains(graph.prefab);
        public bool disallowed => anyInRange && !allowed;

        private LogisticNetworkUser prefabUser =>
            graph == null ? null : _prefabUser.Get(graph.prefab);

        private LazyComponentRef<LogisticNetworkUser> _prefabUser;
        private LogisticNetworkUser _user;

        /// <summary>
        /// Uses the passed graph's prefab, not the bound graph property.
        /// </summary>
        public void AllowGraph(NetworkGraph graph)
        {
            request.AllowGraph(graph.prefab);
        }

        public void DisallowGraph(NetworkGraph graph)
        {
            request.DisallowGraph(graph.prefab);
        }
    }
}
