/*
 * Fills a SettlementType asset from authored data. Two nested config classes mirror the runtime
 * region-validation and decoration configs, and each has a Get that resolves asset names. LoadData
 * copies the scalar fields, resolves the town centre prefab, and maps each config array through
 * its Get.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Object = UnityEngine.Object;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(SettlementType))]
    public class CCSettlementTypeModel : CCSingleSOModel<SettlementType>
    {
        /// <summary>
        /// Each entry resolves resource to a ProductDefinition and copies validationType,
        /// resourceCount and resourceCoverage.
        /// </summary>
        public class SettlementTypeRegionValidationConfig
        {
            /// <summary>
            /// The enum is read and written by member name rather than by number.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public ProjectAutomata.SettlementTypeRegionValidationConfig.ValidationType validationType;
            public string resource;
            public int resourceCount;
            public float resourceCoverage;

            public ProjectAutomata.SettlementTypeRegionValidationConfig Get()
            {
                return new ProjectAutomata.SettlementTypeRegionValidationConfig
                {
                    validationType = validationType,
                    resource = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(resource),
                    resourceCount = resourceCount,
                    resourceCoverage = resourceCoverage,
                };
            }
        }

        /// <summary>
        /// Names of decoration prefabs, resolved as Building assets, together with the density
        /// copied unchanged.
        /// </summary>
        public class SettlementDecorationConfig
        {
            public string[] prefabs;
            public float density;

            public ProjectAutomata.SettlementDecorationConfig Get()
            {
                return new ProjectAutomata.SettlementDecorationConfig
                {
                    density = density,
                    prefabs = ContentCreationUtil.ResolveGameDataAssets<Building>(prefabs).ToArray()
                };
            }
        }

        public string tradingCenterPrefab;
        /// <summary>
        /// Validation reports this field as settlementTypeName, the runtime field it is written to.
        /// </summary>
        [CCMValidationFieldAlias("settlementTypeName")]
        public string displayName;
        public int priority;
        public SettlementTypeRegionValidationConfig[] regionValidation;
        public SettlementDecorationConfig[] decorations;
        public float plantTreeChance;

        public override void LoadData()
        {
            obj.priority = priority;
            obj.plantTreeChance = plantTreeChance;
            obj.settlementTypeName = displayName;

            // The authored tradingCenterPrefab name fills the runtime townCenterPrefab field.
            obj.townCenterPrefab = ContentCreationUtil.ResolveGameDataAsset<Building>(tradingCenterPrefab);

            // A missing decorations array leaves obj.decorations as the new instance has it,
            // instead of throwing in Select.
            if (!ReferenceEquals(decorations, null))
            {
                obj.decorations = decorations.Select(v => v.Get()).ToArray();
            }

            // The same guard applies to regionValidation.
            if (!ReferenceEquals(regionValidation, null))
            {
                obj.regionValidation = regionValidation.Select(v => v.Get()).ToArray();
            }
        }
    }
}
