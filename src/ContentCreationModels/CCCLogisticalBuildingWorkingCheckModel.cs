/*
 * Registers a model for LogisticalBuildingWorkingCheck; loading writes nothing, so the component
 * takes no JSON settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(LogisticalBuildingWorkingCheck))]
public class CCCLogisticalBuildingWorkingCheckModel : ContentCreationComponentModel<LogisticalBuildingWorkingCheck>
{
    protected override void _LoadData(LogisticalBuildingWorkingCheck component)
    {
    }
}
}
