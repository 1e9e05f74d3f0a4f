/*
 * Base for components that register a list of tile indices and a pollution threshold with the
 * passive effect manager. The manager calls ApplyEffect once it finds any of those tiles at or
 * above the threshold.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class PassivePollutionEffect : MonoBehaviour
    {
        public float pollutionThreshold;
        public List<int> affectedTiles { get; protected set; }
        public uint effectId { get; private set; }
        protected virtual void Start()
        {
            affectedTiles = GenerateAffectedTiles();
            RegisterEffect();
        }
        protected abstract List<int> GenerateAffectedTiles();

        public abstract void ApplyEffect();

        public void RegisterEffect()
        {
            // Before the manager is initialized, the call is skipped and effectId stays 0. The
            // manager calls RegisterEffect on each effect it finds when the world becomes ready.
            if (ManagerBehaviour<PassivePollutionEffectManager>.instance.initialized)
            {
                effectId = ManagerBehaviour<PassivePollutionEffectManager>.instance.RegisterEffect(this);
            }
        }

        public void UnregisterEffect()
        {
            var passivePollutionEffectManager = ManagerBehaviour<PassivePollutionEffectManager>.instance;
            if (passivePollutionEffectManager == null) return; // May be null on gameObject destruction on exit.

            passivePollutionEffectManager.UnregisterEffect(this.effectId);
        }

        protected void OnDestroy()
        {
            UnregisterEffect();
        }
    }
}
