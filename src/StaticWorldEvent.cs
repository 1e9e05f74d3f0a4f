/*
 * A timed world event that carries a list of effects. For Equals, its identity is a cached hash:
 * the event name's hash, or the base hash when its data allows multiple copies. Recycle clears the
 * data, duration, effects and cached hash, so a pooled instance can be filled again for different
 * data.
 */
using System.Collections.Generic;
using System.Text;

namespace ProjectAutomata
{
    public class StaticWorldEvent : WorldEventBase
    {
        public const int INFINITE_DURATION = int.MaxValue;
        private const int INTERNAL_CAPACITY = 8;

        private int _hashCode = 0;
        public List<WorldEventEffect> effects = new List<WorldEventEffect>(INTERNAL_CAPACITY);
        public bool permanent => _duration == INFINITE_DURATION;

        public override bool IsEventEnded()
        {
            // Each call uses up one unit of duration. A duration of 3 gives false, false, then
            // true, while a permanent event never ends.
            if (!permanent)
            {
                return --_duration <= 0;
            }

            return false;
        }

        public void Log(StringBuilder str)
        {
            str.AppendFormat("Id: {0}", GetHashCode()).AppendLine();
            str.AppendFormat("Event: {0}", data.eventName).AppendLine();
            str.AppendFormat("Duration: {0}", duration).AppendLine();
            str.AppendLine("Effects:");
            foreach (var effect in effects)
            {
                effect.Log(str);
                str.AppendLine();
            }
        }

        public override bool Equals(object obj)
        {
            return obj.GetHashCode() == GetHashCode();
        }

        public void Recycle()
        {
            _data = null;
            _duration = 0;
            _hashCode = 0;
            effects.Clear();
        }

        public override int GetHashCode()
        {
            // Zero means "not computed yet". Recycle resets the value to zero so that a reused
            // instance computes it again.
            if (_hashCode != 0)
            {
                return _hashCode;
            }

            // Events whose data does not allow multiples share their name's hash, so two of them
            // with the same name compare equal.
            return _hashCode = GetData<StaticWorldEventData>().allowMultiple ? base.GetHashCode() : data.eventName.GetHashCode();
        }
    }
}
