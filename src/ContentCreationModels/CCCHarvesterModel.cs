/*
 * Registers a model for Harvester whose load step overrides the base one and sets nothing itself.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(Harvester))]
public class CCCHarvesterModel : CCCHarvesterModelBase<Harvester>
{
    protected override void _LoadData(Harvester component)
    {
    }
}
}
