/*
 * Registers RemoveResourceNodeOnPlacementModule as data-configurable. The empty _LoadData leaves
 * every component value as it was.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(RemoveResourceNodeOnPlacementModule))]
    public class CCCRemoveResourceNodeOnPlacementModuleModel : ContentCreationComponentModel<RemoveResourceNodeOnPlacementModule>
    {
        protected override void _LoadData(RemoveResourceNodeOnPlacementModule component)
        {
        }
    }
}
