/*
 * Registers Farm with the gatherer-hub loader, adding no settings of its own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(Farm))]
public class CCFarmModel : CCCGathererHubModelBase<Farm>
{
}
}
