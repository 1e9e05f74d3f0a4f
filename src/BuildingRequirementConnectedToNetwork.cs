/*
 * Decides whether this building shares a logistic network graph with another building of its
 * prefab, and caches the result on a random interval instead of working it out on every check. The
 * graph comes from the owner's logistic network and is kept until the owner changes. The result
 * counts as met when logistic requests are off, when no graph exists, or when the building is the
 * graph's only user.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// Checks if at least one building with the same prefab as <code>this</code>
    /// is connected to this building via a logistics network.
    /// </summary>
    public class BuildingRequirementConnectedToNetwork : BuildingRequirement, ICustomUpdateble
    {
        public RandomAwait updateInterval;

        private LogisticNetworkUser _user;
        private NetworkGraph _graph;
        private bool _connected;

		protected override void Awake()
        {
            base.Awake();

            _user = GetComponent<LogisticNetworkUser>();
            // Starts met so the building is not flagged before the first interval tick; without a
            // LogisticNetworkUser no updates are registered and it stays met.
            _connected = true;

            building.onOwnerChanged += OnOwnedChanged;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (_user != null)
            {
                CustomUpdateManager.instance.Register(this);
            }
        }

        private void OnDestroy()
        {
            building.onOwnerChanged -= OnOwnedChanged;
        }

        private void OnOwnedChanged(IActorOwned obj, IActor oldOwned, IActor newOwner)
        {
            // The cached graph belongs to the previous owner's network, so drop it and look it up
            // again on the next tick.
            _graph = null;
        }

        public override bool IsRequirementMet()
        {
            return _connected;
        }

        public void CustomUpdate()
        {
            if (!updateInterval.Tick(Time.unscaledDeltaTime)) return;
            
            if (!GameOptions.logisticRequestsEnabled)
            {
                _connected = true;
                return;
            }

            if (_graph == null)
            {
                var logisticNetwork = building.buildingOwner.logisticNetwork;
                if (!logisticNetwork.TryGetGraphForPrefab(building.prefab, out _graph))
                {
                    // not connected to any network
                    _connected = true;
                    return;
                }
            }

            var users = _graph.users;
            if (users.count == 1)
            {
                _connected = true;
                return;
            }

            // Assume unconnected, then stop at the first other user that the graph reports as
            // connected to this one.
            _connected = false;
            foreach (var user in _graph.users)
            {
                if (user == _user) continue;
                if (!_graph.AreConnected(_user, user)) continue;
                _connected = true;
                break;
            }
        }
    }
}
