/*
 * Adds a building-cost modifier for each building that the target resolves to in the settlement,
 * scoped by GetRegion. The target object must be a List<Building> for the cast to succeed. Revert
 * is inherited and reapplies with the modifier negated.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Building Cost")]
    public class BuildingCostPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        #region Operations
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            List<Building> buildings = (List<Building>)target.GetTargetObject(settlement);

            foreach(var building in buildings)
            {
                actor.modifiers.AddBuildingCostModifier(modifier, building, GetRegion(settlement));
            }
        }

        #endregion
    }
}
