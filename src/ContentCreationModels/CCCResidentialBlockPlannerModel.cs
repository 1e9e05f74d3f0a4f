/*
 * Registers ResidentialBlockPlanner as data-configurable. Its _LoadData is empty, so nothing is
 * copied.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(ResidentialBlockPlanner))]
    public class CCCResidentialBlockPlannerModel : ContentCreationComponentModel<ResidentialBlockPlanner>
    {
        protected override void _LoadData(ResidentialBlockPlanner component)
        {
        }
    }
}
