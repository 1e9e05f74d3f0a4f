/*
 * Holds one saved effect of a PR and marketing event: an id, a target key, the effect type asset
 * and the modifier. Apply and Revert pass on to the type with the stored modifier, so the same
 * instance can undo what it applied. The caller supplies the resolved target.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class PrAndMarketingEventEffect
    {
        #region Variables Declaration
        [SavegameSerialized]
        private string _id;
        [SavegameSerialized]
        private string _target;
        [SavegameSerialized]
        private PrAndMarketingEventEffectType _type;
        [SavegameSerialized]
        private float _modifier;
        #endregion

        #region Constructors

        public PrAndMarketingEventEffect() { }

        /// <summary>
        /// The fields are set only here; the properties expose them read-only.
        /// </summary>
        public PrAndMarketingEventEffect(string id, string target, PrAndMarketingEventEffectType type, float modifier)
        {
            _id = id;
            _target = target;
            _type = type;
            _modifier = modifier;
        }

        #endregion


        #region Properties

        public string id => _id;

        public string target => _target;

        public PrAndMarketingEventEffectType type => _type;

        public float modifier => _modifier;

        #endregion

        #region Operations

        public void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target)
        {
            _type.Apply(settlement, actor, target, _modifier);
        }

        /// <summary>
        /// Uses the same stored modifier as Apply; the type decides how to undo it, and by default
        /// it reapplies with the sign flipped.
        /// </summary>
        public void Revert(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target)
        {
            _type.Revert(settlement, actor, target, _modifier);
        }
        #endregion

    }
}
