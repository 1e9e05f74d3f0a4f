/*
 * Met when the gatherer's hub has the CanWork flag or when there is no hub; the hub's building is
 * looked up until it is found and then reused.
 */
using UnityEngine.Assertions;

namespace ProjectAutomata
{
    /// <summary>
    /// Checks if the gatherer hub is enabled.
    /// </summary>
    public class HarvesterRequirementEnabledHub : BuildingRequirement
    {
        private Harvester _harvester;
        private Building _hubBuilding;

        protected override void Awake()
        {
            base.Awake();

            _harvester = GetComponent<Harvester>();
        }

        public override bool IsRequirementMet()
        {
            if (_hubBuilding == null) _hubBuilding = _harvester.hub?.building;
            return _hubBuilding?.IsStateFlagSet(BuildingStateFlags.CanWork) ?? true;
        }
    }
}
