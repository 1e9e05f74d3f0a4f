/*
 * Implements IWorldEventAgent as an agent that always reports it can accept events but does
 * nothing with them. Activating, ending and applying effects are no-ops, HasEvent is always false,
 * and both active-event queries come back empty. The fine or grant amount is the effect's raw
 * moneyAmount with no modifier applied.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class DummyWorldEventAgent : ActorComponent, IWorldEventAgent {
        public bool canAcceptEvents => true;
        /// <summary>
        /// One empty array is kept and returned on every GetActiveStaticEvents call.
        /// </summary>
        StaticWorldEvent[] _activeEvents = new StaticWorldEvent[0];

        /// <summary>
        /// These events are declared to satisfy the interface but are never raised here.
        /// </summary>
        public event System.Action<WorldEventBase> eventActivated;
        public event System.Action<WorldEventBase> eventEnded;

        public void ActivateEvent(WorldEventBase e) {
        }

        public IEnumerable<StaticWorldEvent> GetActiveStaticEvents() {
            return _activeEvents;
        }

        public bool HasEvent(WorldEventBase e) {
            return false;
        }

        public void EndEvent(WorldEventBase e) {
        }

        public void EndAllWithCondition(System.Predicate<WorldEventBase> condition) {
        }

        public void ApplyEventEffect(StaticWorldEvent e, bool isLoadingSavegame = false) {
        }

        public void ApplyMonthlyEffect(StaticWorldEvent e, WorldEventEffect effect) {
        }

        public float GetFineOrGrantMoneyAmountAfterModifier(WorldEventEffect effect) {
            return effect.data.moneyAmount;
        }

        public IEnumerable<DynamicWorldEvent> GetActiveDynamicEvents() {
            return new List<DynamicWorldEvent>();
        }
    }
}
