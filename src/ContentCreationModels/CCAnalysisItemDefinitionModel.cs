/*
 * Copies an analysis item's processing type, item type and UI label onto its
 * AnalysisItemDefinition asset.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(AnalysisItemDefinition))]

    public class CCAnalysisItemDefinitionModel : CCSingleSOModel<AnalysisItemDefinition>
    {

        /// <summary>
        /// Enum values are read from JSON by member name instead of number, through
        /// StringEnumConverter.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AnalysisItemOverallProcessingType processingType;

        public string uiLabel;

        [JsonConverter(typeof(StringEnumConverter))]
        public AnalysisItemType type;

        public override void LoadData()
        {
            obj.processingType = processingType;
            obj.type = type;
            obj.uiLabel = uiLabel;
        }
    }
}
