/*
 * Loads a Field through the harvester base, so only the shared harvester and module settings are
 * applied.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(Field))]
public class CCCFieldModel : CCCHarvesterModelBase<Field>
{
    protected override void _LoadData(Field component)
    {
        base._LoadData(component);
    }
}
}
