/*
 * Resolves the target to a ConnectivityNetwork and adds a vehicle dispatch cost modifier for that
 * network, scoped by GetRegion. The inherited Revert undoes it by applying the negated modifier.
 */
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Dispatch Cost")]
    public class DispatchCostPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        #region Operations
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            var network = (ConnectivityNetwork) target.GetTargetObject(settlement);
            actor.modifiers.AddVehicleDispatchCostModifier(modifier, network, GetRegion(settlement));
        }

        #endregion
    }
}
