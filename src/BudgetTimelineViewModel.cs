/*
 * Treats the timeline buttons as a radio group. Enabling one disables every option that differs
 * from it, then broadcasts a GamePeriod of its month count. That period is capped to the elapsed
 * game date less one month and one day.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class BudgetTimelineViewModel : MonoBehaviour
    {
        [Serializable]
        public class TimelineChangeEvent : UnityEvent<GamePeriod>
        { }

        public TimelineChangeEvent OnTimelineChanged;

        public TimelineSizeElement[] timeSizeElements;

        private void Awake()
        {
            foreach (var element in timeSizeElements)
            {
                if (element.enabled)
                {
                    UpdateTimeline(element);
                }
                // Every element is subscribed, so later toggles from the UI also pass through
                // UpdateTimeline.
                element.OnEnabledChanged += UpdateTimeline;
            }
        }

        private void UpdateTimeline(TimelineSizeElement element)
        {
            if (element.enabled)
            {
                foreach (var t in timeSizeElements)
                {
                    // Elements with the same months and isAllMonths count as the same option and
                    // stay enabled. Disabling the others re-enters UpdateTimeline, but the call
                    // returns at once because they are now disabled.
                    if (t.months != element.months || t.isAllMonths != element.isAllMonths)
                    {
                        t.enabled = false;
                    }
                }

                GamePeriod gamePeriod = new GamePeriod(0, element.months, 0);

                // Remove one day and one monht from the value
                GamePeriod gamePeriodMax = new GamePeriod(TimeManager.instance.today).AddDays(-1).AddMonths(-1);
                // The "all" option, or a request longer than the elapsed history, is replaced by
                // the cap. For example, a 12-month button early in a game gets the shorter capped
                // period.
                if (element.isAllMonths || gamePeriod.CountDays() > gamePeriodMax.CountDays())
                {
                    gamePeriod = gamePeriodMax;
                }

                // Only enabling an element broadcasts; disabling one never does.
                OnTimelineChanged.Invoke(gamePeriod);
            }
        }

        [Serializable]
        public class TimelineSizeElement
        {
            [SerializeField]
            private bool _enabled;

            public int months;
            public string title;
            public bool isAllMonths = false;

            public event Action<TimelineSizeElement> OnEnabledChanged;

            public bool enabled
            {
                get
                {
                    return _enabled;
                }
                set
                {
                    // The event fires only on a real change. This stops the disable loop from
                    // recursing and avoids repeat broadcasts.
                    if (_enabled != value)
                    {
                        _enabled = value;
                        OnEnabledChanged?.Invoke(this);
                    }
                }
            }

            public void ToggleEnabled()
            {
                enabled = !enabled;
            }
        }
    }

}
