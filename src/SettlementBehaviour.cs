/*
 * Base for components under a settlement object. Awake finds the Settlement among the parents and
 * exposes it, its config and its IActor view, while the actor callbacks are empty hooks for
 * subclasses.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class SettlementBehaviour : MonoBehaviour, IActorComponent
    {
        public Settlement settlement { get; private set; }


        public SettlementConfig config { get { return settlement.config; } }

        protected virtual void Awake()
        {
            settlement = GetComponentInParent<Settlement>();
        }

        public IActor actor { get { return settlement; } }

        public virtual void OnActorAwake(IActor actor)
        {
        }

        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
        { }

    }
}
