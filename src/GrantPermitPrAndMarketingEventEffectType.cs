/*
 * Grants the configured permit to the actor in the settlement's region when the event applies. The
 * target, the modifier and isGlobal are not used, and reverting the event leaves the permit in
 * place.
 */
using UnityEngine;
namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Effects/Grant Permit")]
    public class GrantPermitPrAndMarketingEventEffectType : PrAndMarketingEventEffectType
    {
        #region Variables Declaration

        [GameDataObjectProperty(typeof(PermitType))]
        public PermitType permit;

        #endregion
        
        public override void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            PermitManager.instance.GrantPermitToActor(settlement.region, permit, actor);
        }

        /// <summary>
        /// Overrides the base Revert, which would call Apply with a negated modifier and so grant
        /// the permit a second time.
        /// </summary>
        public override void Revert(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            // do nothing
        }
    }
}
