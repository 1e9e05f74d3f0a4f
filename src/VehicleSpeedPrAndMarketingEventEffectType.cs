/*
 * Resolves the target to a ConnectivityNetwork and adds a vehicle speed modifier for that network,
 * scoped by GetRegion. The inherited Revert applies the negated modifier.
 */
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Vehicle Speed")]
    public class VehicleSpeedPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        #region Operations
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            var network = (ConnectivityNetwork) target.GetTargetObject(settlement);
            actor.modifiers.AddVehicleSpeedModifier(modifier, network, GetRegion(settlement));
        }

        #endregion
    }
}
