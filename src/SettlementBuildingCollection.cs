/*
 * Extends the actor building collection with settlement-specific indexes: lists of shops and
 * residential buildings, plus a building's ContractsTarget. Adding or removing a building runs the
 * base handling first, then updates both lists through UpdateBuildingComponents; the removal path
 * passes true as the last argument.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class SettlementBuildingCollection : ActorBuildingCollection
    {
        private List<Shop> _shops = new List<Shop>();
        public List<Shop> shops { get { return _shops; } }

        private List<ResidentialBuilding> _houses = new List<ResidentialBuilding>();
        public List<ResidentialBuilding> houses { get { return _houses; } }

        public ContractsTarget contractTarget { get; private set; }

        protected override void AddBuildingComponents(Building building)
        {
            base.AddBuildingComponents(building);

            UpdateBuildingComponents(building, shops);
            UpdateBuildingComponents(building, houses);

            var cntTarget = building.GetComponent<ContractsTarget>();
            if ( cntTarget )
            {
                // Only the most recently added ContractsTarget is kept, and
                // RemoveBuildingComponents leaves this reference unchanged.
                contractTarget = cntTarget;
            }
        }

        protected override void RemoveBuildingComponents(Building building)
        {
            base.RemoveBuildingComponents(building);

            UpdateBuildingComponents( building, shops, true );
            UpdateBuildingComponents( building, houses, true );
        }
    }
}
