/*
 * Configures a ModuleOwner: the module prefab name is resolved to a Building game-data asset, and
 * the maximum module count and radius pass straight through.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(ModuleOwner))]
[CCMValidationSupressMissingFields("modules")]
public class CCCModuleOwnerModel : ContentCreationComponentModel<ModuleOwner>
{
    public string modulePrefab;
    public int maxModuleCount;
    public int radius;
    protected override void _LoadData(ModuleOwner component)
    {
        component.modulePrefab = ContentCreationUtil.ResolveGameDataAsset<Building>(modulePrefab);
        component.maxModuleCount = maxModuleCount;
        component.radius = radius;
    }
}
}
