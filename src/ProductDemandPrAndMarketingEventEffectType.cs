/*
 * Resolves the target to a ProductDefinition and adds a demand modifier for that product, scoped
 * by GetRegion. The inherited Revert applies the negated modifier.
 */
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Product Demand")]
    public class ProductDemandPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        #region Operations
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            ProductDefinition def = (ProductDefinition)target.GetTargetObject(settlement);
            actor.modifiers.AddDemandModifier(modifier, def, GetRegion(settlement));
        }

        #endregion
    }
}
