/*
 * Registers SettlementProductStatistics as data-configurable. The empty _LoadData leaves the
 * component's own values in place.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(SettlementProductStatistics))]
    public class CCCSettlementProductStatisticsModel : ContentCreationComponentModel<SettlementProductStatistics>
    {
        protected override void _LoadData(SettlementProductStatistics component)
        {
        }
    }
}
