/*
 * Decides whether a logistic user's transport can reach its module owner's endpoint over the road
 * network, refreshing a cached flag on a random interval and returning that flag when asked.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// This presents a check to see if there is a path to a logistic endpoint
    /// via the roads for the given logistic users.
    /// </summary>
	public class BuildingRequirementLogisticUserCanReachWarehouse : BuildingRequirement, ICustomUpdateble
    {
        private LogisticNetworkUser _user;
        private ConnectivityNetwork _network;
        private bool _canReachWarehouse;
        
        [FormerlySerializedAs("updateInterval")]
        public RandomAwait localCheckInterval = new RandomAwait {intervalMin = 3f, intervalMax = 5f};

        protected override void Awake()
        {
            base.Awake();

            _user = GetComponent<LogisticNetworkUser>();
            _network = ConnectivityNetworks.Road;
            // Starts met so nothing is flagged before the first interval tick.
            _canReachWarehouse = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            CustomUpdateManager.instance.Register(this);
        }

        public void CustomUpdate()
        {
            if (!localCheckInterval.Tick(Time.unscaledDeltaTime)) return;

            // Met when the user has no module owner endpoint, or when a path to it is being
            // searched for or has already been found.
            _canReachWarehouse = _user.moduleOwnerEndpoint == null || _user.transport.IsFindingPathOrItWasFoundAlready(_user.moduleOwnerEndpoint.logistics, _network);
        }
        
        public override bool IsRequirementMet()
        {
            return _canReachWarehouse;
        }
    }
}
