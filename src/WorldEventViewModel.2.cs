using SVGImporter;
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Base for notification entries; defaults read from the event data and tolerate a null event.
    /// </summary>
    public abstract class WorldEventViewModel
    {
        public WorldEventBase worldEvent { get; set; }

        protected WorldEventViewModel(WorldEventBase worldEvent)
        {
            this.worldEvent = worldEvent;
        }

        public virtual string eventName
        {
            get { return worldEvent?.data?.eventName; }
        }

        public virtual SVGAsset icon
        {
            get { return worldEvent?.data?.icon; }
        }
        
        public virtual string eventDescription
        {
            get { return worldEvent?.data?.description; }
        }

        public virtual WorldEventType eventType
        {
            // Events without static data count as Good.
            get { return worldEvent?.GetData<StaticWorldEventData>()?.type ?? WorldEventType.Good; }
        }

        public bool easy
        {
            get { return eventType == WorldEventType.Good; }
        }

        public bool medium
        {
            get { return eventType == WorldEventType.Neutral; }
        }

        public bool hard
        {
            get { return eventType == WorldEventType.Bad; }
        }

        public bool enhancedEffects
        {
            // Only the first effect's multiplier decides; a list without effects is neither
            // enhanced nor weakened.
            get { return effects.Count > 0 ? effects[0].effect.modifierMultiplier > 1 : false; }
        }

        public bool weakenedEffects
        {
            get { return effects.Count > 0 ? effects[0].effect.modifierMultiplier < 1 : false; }
        }

        public List<WorldEventEffectViewModel> effects { get; } = new List<WorldEventEffectViewModel>();
        public bool hasEffects
        {
            get { return effects.Count > 0; }
        }

        public bool expanded { get; set; }

        public virtual bool hasResults { get { return false; } }
        public virtual WorldEventResultViewModel positiveResult { get { return null; } }
        public virtual WorldEventResultViewModel negativeResult { get { return null; } }

        public virtual bool hasObjectives { get { return false; } }
        public virtual WorldEventObjectiveViewModel objective { get { return null; } }

        public abstract void MoveCamera();
    }
}
