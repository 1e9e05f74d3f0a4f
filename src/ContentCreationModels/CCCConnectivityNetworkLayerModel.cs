/*
 * Loads a ConnectivityNetworkLayer from content data: block reason, tile-update and save flags,
 * pathfinding switches, indexing methods, base visualization prefabs and connection cost. Prefab
 * names are resolved into GameObject assets. The visualization colour and blend mode do not go on
 * the layer. They go on a ConnectivityNetworkLayerVisualizations component that _LoadData adds to
 * the same GameObject.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata.ContentCreationModels
{
    [CCMValidationSupressMissingFields("pathfinder", "pathfinderGraph", "buildPathfinder", "buildPathfinderGraph", "supressVisualizationErrors")]
    [ContentCreationComponentModel(componentType = typeof(ConnectivityNetworkLayer))]
    public class CCCConnectivityNetworkLayerModel : ContentCreationComponentModel<ConnectivityNetworkLayer>
    {
        /// <summary>
        /// StringEnumConverter makes JSON write this enum by its member name instead of its numeric
        /// value.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public BlockReason layerBlockReason;
        
        /// <summary>
        /// Field initializers give the defaults: tile updates, pathfinding and build pathfinding
        /// are on unless the data turns them off.
        /// </summary>
        public bool triggerTileUpdate = true;

        public bool doNotSaveData;

        public bool hasPathfinding = true;
        public bool hasBuildPathfinding = true;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public NodeIndexingMethod pathfindingIndexing;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public NodeIndexingMethod buildPathfindingIndexing;

        public string[] baseVisualizations;

        public Color visualizationColor;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public StandardShaderUtils.BlendMode visualizationBlendMode;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ShadowCastingMode visualizationShadowCasting;

        public string[] visualizationConnectivityConcatLayers;

        public string[] visualizationSupressors;

        public double connectionCost;

        protected override void _LoadData(ConnectivityNetworkLayer component)
        {
            component.layerBlockReason = layerBlockReason;
            component.triggerTileUpdate = triggerTileUpdate;
            component.doNotSaveData = doNotSaveData;
            component.hasPathfinding = hasPathfinding;
            component.hasBuildPathfinding = hasBuildPathfinding;
            component.pathfindingIndexing = pathfindingIndexing;
            component.buildPathfindingIndexing = buildPathfindingIndexing;
            // Each name in baseVisualizations is resolved to a GameObject asset, and the result is
            // turned into an array for the component.
            component.baseVisualizations = ContentCreationUtil.ResolveAssets<GameObject>(baseVisualizations).ToArray();
            component.connectionCost = connectionCost;
            // AddComponent attaches a new visualizations component every time this runs. Only the
            // colour and blend mode are copied onto it.
            var viz = component.gameObject.AddComponent<ConnectivityNetworkLayerVisualizations>();
            viz.visualizationColor = visualizationColor;
            viz.visualizationBlendMode = visualizationBlendMode;
        }
    }
}
