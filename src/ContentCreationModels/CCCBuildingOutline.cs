/*
 * Registers a model for BuildingOutline whose load step sets nothing, so the component keeps its
 * existing values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingOutline))]
public class CCCBuildingOutline : ContentCreationComponentModel<BuildingOutline>
{
    protected override void _LoadData(BuildingOutline component)
    {
        // Nothing to do
    }
}
}
