/*
 * Registers a model for ModuleClickForward with an empty load step that changes nothing on the
 * component.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(ModuleClickForward))]
public class CCCModuleClickForwardModel : ContentCreationComponentModel<ModuleClickForward>
{
    protected override void _LoadData(ModuleClickForward component)
    {
    }
}
}
