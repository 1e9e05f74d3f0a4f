/*
 * Base asset for kinds of PR and marketing effects: subclasses implement Apply, and Revert by
 * default calls Apply with the modifier negated, so 0.2 becomes -0.2. GetRegion gives null when
 * isGlobal is set, and otherwise the settlement's region, or null for a null settlement.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameGameDataObject(gameDataType = "prAndMarketingEventEffects")]
    public abstract class PrAndMarketingEventEffectType : ScriptableObject
    {
        public abstract void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier);

        #region Variables Declaration
        public bool isGlobal;

        public bool applyOnLoad = true;

        #endregion

        #region Operations
        public virtual void Revert(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target, float modifier)
        {
            Apply(settlement, actor, target, -1 * modifier);
        }

        /// <summary>
        /// Always true here; subclasses can add conditions, as the terraforming effect does.
        /// </summary>
        public virtual bool Validate()
        {
            return true;
        }

        protected virtual Region GetRegion(SettlementBase settlement)
        {
            return isGlobal ? null : settlement?.region;
        }
    }
    #endregion
}
