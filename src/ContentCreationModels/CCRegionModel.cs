/*
 * Fills a Region GameObject entity by resolving authored names to assets: water resources become
 * ProductDefinitions, the regional building becomes a Building, and the settlement becomes a
 * Settlement.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Region))]
    public class CCRegionModel : CCGameObjectEntityModel<Region>
    {
        public string[] waterResources;

        public string regionalBuilding;

        public string settlement;

        public override void LoadData()
        {
            // The name array becomes a ProductDefinition array, one entry per resolved name.
            obj.waterResources = ContentCreationUtil.ResolveGameDataAssets<ProductDefinition>(waterResources).ToArray();
            obj.regionalBuilding = ContentCreationUtil.ResolveGameDataAsset<Building>(regionalBuilding);
            obj.settlement = ContentCreationUtil.ResolveGameDataAsset<Settlement>(settlement);
        }
    }
}
