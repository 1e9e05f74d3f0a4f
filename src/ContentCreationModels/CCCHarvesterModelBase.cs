/*
 * Generic loader for Harvester-derived components: module loading runs first, then the resource
 * cap is set. Hub and radius are exempted from validation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[CCMValidationSupressMissingFields("hub", "radius")]
public class CCCHarvesterModelBase<T> : CCCModuleModelBase<T> where T : Harvester
{
    public int maxResources = 1;
    protected override void _LoadData(T component)
    {
        base._LoadData(component);
        component.maxResources = maxResources;
    }
}
}
