/*
 * Adds a loan-payment modifier for the actor. When isGlobal is set, it adds one for each
 * settlement listed by SettlementManager; otherwise it adds one only for the given settlement. The
 * target is unused, and the inherited Revert takes the same branch with the modifier negated.
 */
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Loans Payment")]
    public class LoansPaymentPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        #region Operations
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            if (isGlobal)
            {
                foreach (var s in SettlementManager.instance.settlements)
                {
                    actor.modifiers.AddLoanPaymentModifier(modifier, s);
                }
            }
            else
            {
                actor.modifiers.AddLoanPaymentModifier(modifier, settlement);
            }
        }

        #endregion
    }
}
