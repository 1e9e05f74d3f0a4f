/*
 * Binds ModuleOwnerRequireModules using only the inherited deactivation flag and notification.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(ModuleOwnerRequireModules))]
    public class CCCModuleOwnerRequireModulesModel : CCCBuildingRequirementModelBase<ModuleOwnerRequireModules>
    {
    }
}
