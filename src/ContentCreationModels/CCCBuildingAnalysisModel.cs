/*
 * Registers a content-creation model for the BuildingAnalysis component whose load step copies
 * nothing onto the component.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingAnalysis))]
public class CCCBuildingAnalysisModel : ContentCreationComponentModel<BuildingAnalysis>
{
    protected override void _LoadData(BuildingAnalysis component)
    {
    }
}
}
