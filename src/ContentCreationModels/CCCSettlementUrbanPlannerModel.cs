/*
 * Registers SettlementUrbanPlanner as data-configurable. Its _LoadData is empty and copies
 * nothing.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(SettlementUrbanPlanner))]
    public class CCCSettlementUrbanPlannerModel : ContentCreationComponentModel<SettlementUrbanPlanner>
    {
        protected override void _LoadData(SettlementUrbanPlanner component)
        {
        }
    }
}
