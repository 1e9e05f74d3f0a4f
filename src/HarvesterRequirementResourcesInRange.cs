using UnityEngine.Assertions;

namespace ProjectAutomata
{
    /// <summary>
    /// Checks if there are resources in range the gatherer can gather from.
    /// </summary>
    public class HarvesterRequirementResourcesInRange : BuildingRequirement
    {
        private Harvester _harvester;

        protected override void Awake()
        {
            base.Awake();

            _harvester = GetComponent<Harvester>();
        }

        public override bool IsRequirementMet()
        {
            // Fails when the harvester reports no resources to gather from.
            return _harvester.HasResources();
        }
    }
}
