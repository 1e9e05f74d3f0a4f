/*
 * Registers a model for TownCenter whose load step sets nothing on the component.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(TownCenter))]
public class CCCTownCenterModel : ContentCreationComponentModel<TownCenter>
{
    protected override void _LoadData(TownCenter component)
    {
    }
}
}
