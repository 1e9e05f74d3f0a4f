/*
 * Registers WorldFlattenModule as data-configurable. Its _LoadData is empty, so the component
 * keeps its values.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(WorldFlattenModule))]
    public class CCCWorldFlattenModuleModel : ContentCreationComponentModel<WorldFlattenModule>
    {
        protected override void _LoadData(WorldFlattenModule component)
        {
        }
    }
}
