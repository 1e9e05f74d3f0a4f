/*
 * Registers a model for BuildingTransportViz whose load step writes no data to the component.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingTransportViz))]
public class CCCBuildingTransportVizModel : ContentCreationComponentModel<BuildingTransportViz>
{
    protected override void _LoadData(BuildingTransportViz component)
    {
    }
}
}
