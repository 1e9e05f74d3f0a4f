/*
 * A base asset for settlement needs. SettlementNeedsFulfiller calls TryFulfill once its interval
 * has counted down over daily ticks, if a roll falls under chance. Needs flagged
 * requiresProductionEnabled are skipped while settlement production is off.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public abstract class SettlementNeed : ScriptableObject
    {
        [FormerlySerializedAs("_requiresProductionEnabled")]
        [SerializeField]
        public bool requiresProductionEnabled;

        [FormerlySerializedAs("_interval")] [SerializeField]
        public int interval = 1;

        [FormerlySerializedAs("_chance")]
        [SerializeField, Range(0, 1)]
        public float chance = 1;

        public abstract void TryFulfill(Settlement settlement);
    }
}
