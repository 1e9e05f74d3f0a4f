/*
 * Builds a connectivity network GameObject with three child layers, each built by ParseGameObject
 * from a JSON component list. The reality layer and the building-connections preview layer fall
 * back to the preview component list when their own is missing, so previewLayer is required.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ConnectivityNetwork))]
    public class CCConnectivityNetworkModel : CCGameObjectEntityModel<ConnectivityNetwork>
    {
        public string networkName;
        [JsonConverter(typeof(StringEnumConverter))]
        public BlockReason checkBlockMask;
        [JsonConverter(typeof(StringEnumConverter))]
        public ConnectivityMode connectivityMode;
        public JArray previewLayer;
        public JArray realityLayer;
        public JArray buildingConnectionsPreviewLayer;

        public string waypointSet;

        public override void LoadData()
        {
            obj.networkName = networkName;
            obj.checkBlockMask = checkBlockMask;
            obj.connectivityMode = connectivityMode;

            var previewObject = ParseGameObject(previewLayer, "Preview", true);
            // For example, with only previewLayer set, the children Preview, Reality and
            // BuildingConnectionsPreview each get their own components built from the same list.
            var realityObject = ParseGameObject(realityLayer ?? previewLayer, "Reality", true);
            var buildingConnectionsPreviewObject = ParseGameObject(buildingConnectionsPreviewLayer ?? previewLayer, "BuildingConnectionsPreview", true);


            // Each layer's list must include a ConnectivityNetworkLayer component, or these fields
            // end up null.
            obj.previewLayer = previewObject.GetComponent<ConnectivityNetworkLayer>();
            obj.realityLayer = realityObject.GetComponent<ConnectivityNetworkLayer>();
            obj.buildingConnectionsPreviewLayer = buildingConnectionsPreviewObject.GetComponent<ConnectivityNetworkLayer>();
        }
    }
}
