/*
 * A need that asks the urban planner to expand by the number of residential buildings that growth
 * reports as needed; zero or a negative number does nothing.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "Growth", menuName = "Rise of Industry/Settlements/Needs/Growth")]
    public class SettlementGrowthNeed : SettlementNeed
    {
        public override void TryFulfill(Settlement settlement)
        {
            int toExpand = settlement.growth.GetNeededResidentialBuildings();
            
            if (toExpand > 0)
            {
                settlement.urbanPlanner.ExpandUrbanArea(toExpand);
            }
        }
    }
}
