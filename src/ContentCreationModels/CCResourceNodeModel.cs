/*
 * Sets up a ResourceNode GameObject entity from authored data. LoadData adds a HighlightedObject
 * and a simple text tooltip component to go, uses displayName as the tooltip text, and looks up
 * the resource product by name in GameData.
 */
using UnityEngine;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModelAttribute(entityType = typeof(ResourceNode))]
    [CCMValidationSkip]
    public class CCResourceNodeModel : CCGameObjectEntityModel<ResourceNode>
    {
        public string displayName;
        public string product;
        public bool canBeConstructed;
        public double constructCost;
        public bool canBeDemolished = true;
        public double demolishCost = 100;
        public bool objectLabelAsRootNode = true;
        public string[] rootNodeVisualizations;
        public string[] visualVariations;
        public bool randomizeRotation = true;
        public float randomizePositionMargin = 0f;
        public int[] initialAmountMap;
        public bool blockTile = true;
        public bool flattenTerrain = true;
        public float frequency = 2f;
        public int minDensity = 3;
        public int maxDensity = 15;
        public bool needsSpaceAround = true;
        public bool canSpawnInLand = true;
        public bool canSpawnInWater;

        /// <summary>
        /// These hold references to the components LoadData adds to go.
        /// </summary>
        private HighlightedObject highlightedObject;
        private OpenSimpleTextTooltip tooltip;

        /// <summary>
        /// Needs go to exist already, because components are added to it directly.
        /// </summary>
        public override void LoadData()
        {
            highlightedObject = go.AddComponent<HighlightedObject>();
            tooltip = go.AddComponent<OpenSimpleTextTooltip>();
            tooltip.text = displayName;

            // Looks the product up through GameData.instance.GetAsset rather than
            // ContentCreationUtil, unlike the other models.
            obj.resourceProduct = GameData.instance.GetAsset<ProductDefinition>(product);
        }
    }
}
