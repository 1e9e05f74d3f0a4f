/*
 * Adds a terraforming cost modifier for the actor, scoped by GetRegion, without using the target.
 * Validate also requires terraforming to be enabled in the current difficulty.
 */
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Terraforming Cost")]
    public class TerraformingCostPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        #region Operations
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            actor.modifiers.AddTerraformingCostModifier(modifier, GetRegion(settlement));
        }

        public override bool Validate()
        {
            return base.Validate() && GameParametersManager.instance.difficulty.terraforming;
        }

        #endregion
    }
}
