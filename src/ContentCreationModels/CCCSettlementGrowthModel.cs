/*
 * Registers SettlementGrowth as data-configurable. The empty _LoadData sets no fields.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(SettlementGrowth))]
    public class CCCSettlementGrowthModel : ContentCreationComponentModel<SettlementGrowth>
    {
        protected override void _LoadData(SettlementGrowth component)
        {
        }
    }

}
