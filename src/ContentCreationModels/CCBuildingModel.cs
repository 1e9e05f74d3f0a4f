/*
 * Builds a Building prefab from the shared prototype and fills its building-specific parts:
 * footprint topology, context UI, placement restrictions, name format, parking path and
 * connections. Construct clones the prototype through the base class and caches five components
 * from the clone. LoadData then runs the base loader and writes into those cached components, so
 * Construct has to run first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [CCMValidationSkip]
    [ContentCreationModel(entityType = typeof(Building))]
    public class CCBuildingModel : CCTemplatedBuildingModelBase
    {
        private const string prototypeResourcePath = "Prototypes/BuildingPrototype";

        public int topoXMinOffset = 0;

        public int topoXMaxOffset = 0;

        public int topoYMinOffset = 0;

        public int topoYMaxOffset = 0;

        private BuildingTopologyEntry[] toplogyOverride;

        /// <summary>
        /// Names the ContextBasedUI game-data asset that LoadData assigns to the click handler; it
        /// defaults to BuildingPanel when JSON omits it.
        /// </summary>
        public string contextBasedUI = "BuildingPanel";

        public string nameFormat = "%n %i";

        public string[] restrictions;

        public CCCBuildingConnectionManagerModel.Connection[] connections;

        public string[] parkingPathTransforms = new string[] { "ParkingSpot" };

        private BuildingConnectionManager connectionManager;

        private BuildingTopology topology;

        private OpenContextBasedUIOnClick contextUi;

        private BuildingPlacementValidator placementValidator;

        private BuildingNameGenerator nameGenerator;

        public override void Construct(List<UnityEngine.Object> constructedObjects)
        {
            base.Construct(constructedObjects);
            connectionManager = go.GetComponent<BuildingConnectionManager>();
            topology = go.GetComponent<BuildingTopology>();
            contextUi = go.GetComponent<OpenContextBasedUIOnClick>();
            placementValidator = go.GetComponent<BuildingPlacementValidator>();
            nameGenerator = go.GetComponent<BuildingNameGenerator>();
        }

        public override void LoadData()
        {
            base.LoadData();
            contextUi.ui = ContentCreationUtil.ResolveGameDataAsset<ContextBasedUI>(contextBasedUI);
            // With no override tiles, the footprint is derived from the four offsets; any
            // non-empty override replaces that computed footprint.
            if (toplogyOverride == null || toplogyOverride.Length == 0)
            {
                topology.InitFromRect(topoXMinOffset, topoXMaxOffset, topoYMinOffset, topoYMaxOffset);
            }
            else
            {
                topology.affectedTiles = toplogyOverride;
            }

            placementValidator.restrictions = ContentCreationUtil.ResolveGameDataAssets<BuildingPlacementRestriction>(restrictions).ToArray();

            nameGenerator.nameFormat = nameFormat;
            
            // Each name prefix is looked up under the clone, and lookups that come back null are
            // dropped by Unity's bool conversion; with the default single prefix, a missing
            // ParkingSpot child leaves an empty parking path.
            connectionManager.parkingPath = parkingPathTransforms.Select(x => Utils.FindChildWithNameStartingWith(go, x)).Where(x => x).ToArray();
            // connections must be non-null here, since Select is called on it directly.
            connectionManager.connections = connections.Select(x => x.Get()).ToArray();
        }

        protected override Building GetTemplate()
        {
            return Resources.Load<GameObject>(prototypeResourcePath).GetComponent<Building>();
        }

    }

}
