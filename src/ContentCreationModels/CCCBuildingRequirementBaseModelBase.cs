/*
 * Shared base for building-requirement models. It copies the single causesBuildingDeactivation
 * flag, which subclasses extend by calling this method first.
 */
namespace ProjectAutomata.ContentCreationModels
{
    public abstract class CCCBuildingRequirementBaseModelBase<T> : ContentCreationComponentModel<T> where T : BuildingRequirementBase
    {
        public bool   causesBuildingDeactivation;


        protected override void _LoadData(T component)
        {
            component.causesBuildingDeactivation              = causesBuildingDeactivation;
        }

    }
}
