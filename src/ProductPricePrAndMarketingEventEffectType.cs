/*
 * Resolves the target to a ProductDefinition and adds a price modifier for that product, scoped by
 * GetRegion. The inherited Revert applies the negated modifier.
 */
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Product Price")]
    public class ProductPricePrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        #region Operations
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            var definition = (ProductDefinition)target.GetTargetObject(settlement);
            actor.modifiers.AddProductPriceModifier(modifier, definition, GetRegion(settlement));
        }

        #endregion
    }
}
