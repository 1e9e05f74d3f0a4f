/*
 * Registers CrossingsModule as data-configurable. The empty _LoadData sets nothing, so the
 * component keeps its own values.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(CrossingsModule))]
    public class CCCCrossingsModuleModel : ContentCreationComponentModel<CrossingsModule>
    {
        protected override void _LoadData(CrossingsModule component)
        {
        }
    }
}
