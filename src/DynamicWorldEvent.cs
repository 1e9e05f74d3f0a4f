/*
 * Represents one running dynamic world event. StartEvent registers it with the objective manager.
 * It ends when SetCompleted has been called or when its duration counter runs out.
 * ApplyEventEffects then triggers the positive or negative static follow-up event, depending on
 * completion, and deregisters the event. Equality and hashing use the shared data asset, so two
 * events built from the same data compare equal.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
    public class DynamicWorldEvent : WorldEventBase, IEquatable<DynamicWorldEvent> {
        public WorldEventObjectiveCheckerBase objectiveChecker;
        public bool completed { get; private set; }

        public DynamicWorldEventData dynamicEventData {
            get { return GetData<DynamicWorldEventData>(); }
        }

        public Building targetBuilding {
            get {
                // This is null when the objective does not implement ITargetedObjective.
                var targetedObjective = dynamicEventData.objective as ITargetedObjective;
                return targetedObjective?.GetTargetBuilding(this);
            }
        }

        public override void Initialize(WorldEventDataBase data, int duration, Region region, IActor actor) {
            base.Initialize(data, duration, region, actor);
            completed = false;
        }

        public void SetCompleted() {
            completed = true;
        }

        /// <summary>
        /// Each call that reaches the decrement uses up one unit of duration. For example, with
        /// _duration 2 the first call leaves 1 and returns false, and the second leaves 0 and
        /// returns true. Once completed is true, the short-circuit skips the decrement.
        /// </summary>
        public override bool IsEventEnded() {
            return completed || --_duration <= 0;
        }

        public void StartEvent() {
            ManagerBehaviour<WolrdEventObjectiveManager>.instance.RegisterDynamicEvent(this);
        }

        public void ApplyEventEffects() {
            var effectType = completed
                ? DynamicWorldEventData.DynamicEffectType.POSITIVE
                : DynamicWorldEventData.DynamicEffectType.NEGATIVE;

            var eventData = dynamicEventData.GetEvent(effectType);
            
            // If the chosen effect has no static event, nothing is triggered, but the event is
            // still deregistered below.
            if (eventData != null) {
                
                var worldEventCreationParams = WorldEventCreationParams.GetFromPool();

                worldEventCreationParams.modifierMult = dynamicEventData.GetEffectModifier(effectType);
                worldEventCreationParams.durationMult = dynamicEventData.GetDurationModifier(effectType);
                // This requires the chosen effect's additionalEffects list to be non-null, because
                // ToArray is called on it directly.
                worldEventCreationParams.additionalEffects = dynamicEventData.GetAddionalEffects(effectType).ToArray();
                
                ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(eventData, Player.localPlayer.worldEvents, worldEventCreationParams);
            }

            ManagerBehaviour<WolrdEventObjectiveManager>.instance.DeregisterDynamicEvent(this);
        }

        public int NeededProductAmount(ProductDefinition definition) {
            var checker = GetObjective<ProductTargetDynamicEventObjective>();
            // The Unity object's bool conversion is false when the objective is not a
            // ProductTargetDynamicEventObjective, so such events need 0 of every product.
            return checker ? checker.NeededProduct(this, definition) : 0;
        }

        public T GetObjective<T>() where  T : DynamicEventObjective {
            return dynamicEventData.objective as T;
        }

        public override bool Equals(object obj) {
            return Equals(obj as DynamicWorldEvent);
        }

        public bool Equals(DynamicWorldEvent other) {
            // Two events are equal when they reference the same data asset, whatever their region
            // or remaining duration.
            return !ReferenceEquals(other, null) && other.data == data;
        }

        public override int GetHashCode() {
            return data.GetHashCode();
        }
    }
}
