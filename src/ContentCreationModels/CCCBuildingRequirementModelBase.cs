/*
 * Adds a notification, resolved from game data by name, on top of the deactivation flag that the
 * base class copies.
 */
namespace ProjectAutomata.ContentCreationModels
{
    
    public abstract class CCCBuildingRequirementModelBase<T> : CCCBuildingRequirementBaseModelBase<T> where T : BuildingRequirement
    {
        public string notification;
        


        protected override void _LoadData(T component)
        {
            // Runs first so causesBuildingDeactivation is set before the notification is assigned.
            base._LoadData(component);
            component.notification = ContentCreationUtil.ResolveGameDataAsset<NotificationSpecification>(notification);
        }
    }
}
