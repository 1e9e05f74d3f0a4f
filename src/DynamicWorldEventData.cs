/*
 * Defines the asset for a dynamic world event. It holds the catalyst technologies and tier that
 * gate the event, the objective the player must meet, a duration in days, and two effect slots
 * chosen by outcome. Every getter goes through GetEffect, so a caller picks POSITIVE or NEGATIVE
 * once. It then reads the static follow-up event, the effect and duration multipliers, and the
 * extra effects for that outcome.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Project Automata/Dynamic World Event")]
    [SavegameGameDataObject(gameDataType = "dynamicWorldEvents")]
    public class DynamicWorldEventData : WorldEventDataBase
    {
        //**********************************
        //              EFFECTS
        //**********************************

        [System.Serializable]
        public class DynamicWorldEventEffect
        {
            /// <summary>
            /// This flag is read only by HasEffect. GetEvent and the other getters return their
            /// fields whatever its value.
            /// </summary>
            public bool noEffect;
            [GameDataObjectProperty(typeof(StaticWorldEventData))]
            public StaticWorldEventData eventData;
            /// <summary>
            /// Both multipliers default to 1.0, which leaves the follow-up event unscaled. They
            /// become modifierMult and durationMult when DynamicWorldEvent.ApplyEventEffects
            /// triggers the static event.
            /// </summary>
            public float effectModifier = 1.0f;
            public float durationModifier = 1.0f;
            public List<WorldEventEffectData> additionalEffects;
        }

        public enum DynamicEffectType
        {
            POSITIVE,
            NEGATIVE
        }

        //**********************************
        //              CATALYSTS
        //**********************************

        [Space(10)]
        public bool allCatalystTechnologiesRequired;
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public List<TechTreeUnlock> catalystTechnologies;
        /// <summary>
        /// The inspector limits the tier catalyst to 0 through 3.
        /// </summary>
        [Space(10)]
        [Range(0, 3)]
        public int technologyTierCatalyst;

        [Header("Effects")]
        public DynamicWorldEventEffect positiveEffect;
        public DynamicWorldEventEffect negativeEffect;

        //**********************************
        //              OBJECTIVE
        //**********************************

        [Header("Objective")]
        [GameDataObjectProperty(typeof(DynamicEventObjective))]
        public DynamicEventObjective objective;

        //**********************************
        //      EVENT DURATION & EFFECTS
        //**********************************

        [Header("Event Duration")]
        public int durationInDays;

        public bool HasEffect(DynamicEffectType effectType)
        {
            return !GetEffect(effectType).noEffect;
        }


        public StaticWorldEventData GetEvent(DynamicEffectType effectType)
        {
            return GetEffect(effectType).eventData;
        }

        public float GetDurationModifier(DynamicEffectType effectType)
        {
            return GetEffect(effectType).durationModifier;
        }

        public List<WorldEventEffectData> GetAddionalEffects(DynamicEffectType effectType)
        {
            return GetEffect(effectType).additionalEffects;
        }

        public float GetEffectModifier(DynamicEffectType effectType)
        {
            return GetEffect(effectType).effectModifier;
        }

        /// <summary>
        /// Any value other than POSITIVE, including an unlisted enum value, falls through to the
        /// negative effect.
        /// </summary>
        private DynamicWorldEventEffect GetEffect(DynamicEffectType effectType)
        {
            switch (effectType)
            {
                case DynamicEffectType.POSITIVE:
                    return positiveEffect;

                case DynamicEffectType.NEGATIVE:
                default:
                    return negativeEffect;
            }
        }
    }
}
