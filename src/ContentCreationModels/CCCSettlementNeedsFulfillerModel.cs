/*
 * Registers SettlementNeedsFulfiller as data-configurable. Its _LoadData is empty, so nothing is
 * copied.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(SettlementNeedsFulfiller))]
    public class CCCSettlementNeedsFulfillerModel : ContentCreationComponentModel<SettlementNeedsFulfiller>
    {
        protected override void _LoadData(SettlementNeedsFulfiller component)
        {
        }
    }
}
