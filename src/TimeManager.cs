/*
 * Advances the game calendar by one day every secondsPerDay seconds of scaled time once the world
 * is ready, and raises end and start callbacks for days, weeks, months and years. Only the day and
 * month counters are saved; day, month, year, today and dateVisual are rebuilt from them on Awake
 * and after a savegame loads. On each tick the end callbacks fire while today still holds the
 * previous date, then the date fields update, then the start callbacks fire with the new date.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class TimeManager : ManagerBehaviour<TimeManager>, ILateWorldReadyListener
    {
        [FormerlySerializedAs("SecondsPerDay")] public float secondsPerDay;
        [Header("DEBUG")]
        public GameDate today;

        /// <summary>
        /// NewDay compares month and year against the new values to detect boundaries, so these
        /// fields must still hold the previous date when a tick starts.
        /// </summary>
        public int day;
        public int month;
        public int year;
        public string dateVisual;

        /// <summary>
        /// _days counts elapsed days from 0, which is 1/1/1; _months is always _days / 30.
        /// </summary>
        [SavegameSerialized] private int _days;
        [SavegameSerialized] private int _months;
        
        public delegate void TimeManagerCallback(GameDate gd);
        public event TimeManagerCallback onDayStart;
        public event TimeManagerCallback onWeekStart;
        public event TimeManagerCallback onMonthStart;
        public event TimeManagerCallback onYearStart;
        public event TimeManagerCallback onDayEnd;
        public event TimeManagerCallback onWeekEnd;
        public event TimeManagerCallback onMonthEnd;
        public event TimeManagerCallback onYearEnd;
        
        public int GetDayOfWeek()
        {
            // Returns 0..6 counted from the first day of the game, independent of month
            // boundaries.
            return _days % GameDate.DAYS_IN_A_WEEK;
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            // The first tick comes one interval after readiness, and since InvokeRepeating runs on
            // scaled time, ticks stop while Time.timeScale is 0.
            InvokeRepeating(nameof(NewDay), secondsPerDay, secondsPerDay);
        }

        private void NewDay()
        {
            _days += 1;

            // For example, _days 30 gives _months 1, so the new date is 1/2/1; _days 360 gives
            // _months 12, so the new date is 1/1/2.
            _months = _days / GameDate.DAYS_IN_A_MONTH;

            var newDay = _days % GameDate.DAYS_IN_A_MONTH + 1;
            var newMonth = _months % GameDate.MONTHS_IN_A_YEAR + 1;
            var newYear = _months / GameDate.MONTHS_IN_A_YEAR + 1;

            // At a year rollover the month drops from 12 to 1, so comparing months alone would
            // miss it; yearEnd therefore also forces monthEnd.
            var yearEnd = newYear > year;
            var monthEnd = yearEnd || (newMonth > month);
            // Weeks run every seven days from the start, so a 30-day month does not contain a
            // whole number of weeks.
            var weekEnd = _days % GameDate.DAYS_IN_A_WEEK == 0;

            // End callbacks receive today, which still holds the date that is ending.
            InvokeCallback(onDayEnd, nameof(onDayEnd));
            if (weekEnd)  InvokeCallback(onWeekEnd, nameof(onWeekEnd));
            if (monthEnd) InvokeCallback(onMonthEnd, nameof(onMonthEnd));
            if (yearEnd)  InvokeCallback(onYearEnd, nameof(onYearEnd));

            day = newDay;
            month = newMonth;
            year = newYear;
            today = new GameDate(year, month, day);
            dateVisual = today.ToUiString();

            InvokeCallback(onDayStart, nameof(onDayStart));
            if (weekEnd)  InvokeCallback(onWeekStart, nameof(onWeekStart));
            if (monthEnd) InvokeCallback(onMonthStart, nameof(onMonthStart));
            if (yearEnd)  InvokeCallback(onYearStart, nameof(onYearStart));
        }

        private void InvokeCallback(TimeManagerCallback callback, string callbackName)
        {
            if (callback == null) return;
            // Each subscriber is called on its own, so one that throws is logged without stopping
            // the others or the rest of the tick.
            foreach (var d in callback.GetInvocationList())
            {
                var action = (TimeManagerCallback) d;
                try
                {
                    action.Invoke(today);
                }
                catch (System.Exception e)
                {
                    Debug.LogError($"Exception thrown by '{callbackName}' callback!");
                    Debug.LogException(e);
                }
            }
        }

        private void Awake()
        {
            // With no saved state, _days and _months are 0, which gives 1/1/1.
            UpdateInternalStateFromDayCount();
        }

        private void OnValidate()
        {
            // Keeps the tick interval positive; a value of zero or below becomes one second.
            secondsPerDay = secondsPerDay > 0f ? secondsPerDay : 1f;
        }

        public void OnSavegameDeserialize()
        {
            UpdateInternalStateFromDayCount();
        }

        private void UpdateInternalStateFromDayCount()
        {
            // The day comes from _days, while the month and year come from _months, so both saved
            // counters must agree.
            day = _days % GameDate.DAYS_IN_A_MONTH + 1;
            month = _months % GameDate.MONTHS_IN_A_YEAR + 1;
            year = _months / GameDate.MONTHS_IN_A_YEAR + 1;
            today = new GameDate(year, month, day);
            dateVisual = today.ToUiString();
        }
    }
}
