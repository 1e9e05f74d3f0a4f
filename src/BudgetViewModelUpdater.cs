/*
 * At the end of each game day, recomputes every budget entry for the stored period, then raises
 * OnBudgetDataUpdated. Callers supply the period and the collections beforehand. The day-end
 * subscription exists only while the component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{   
    public class BudgetViewModelUpdater : MonoBehaviour
    {
        [System.Serializable]
        public class BudgetUpdateEvent : UnityEvent
        { }

        public BudgetUpdateEvent OnBudgetDataUpdated;

        /// <summary>
        /// Holds the default value until SetDataPeriod is called, and the entries receive that
        /// value.
        /// </summary>
        GamePeriod gamePeriod;
        List<BudgetVMEntryCollection> _collection;
        
        public void SetDataPeriod(GamePeriod period)
        {
            gamePeriod = period;
        }

        public void SetBudgetEntries(List<BudgetVMEntryCollection> collections)
        {
            _collection = collections;
        }

        private void OnEnable()
        {
            // Nothing is subscribed when no TimeManager instance exists.
            if(TimeManager.instance)
                TimeManager.instance.onDayEnd += UpdateBudgetEntries;
        }

        private void OnDisable()
        {
            if(TimeManager.instance)
                TimeManager.instance.onDayEnd -= UpdateBudgetEntries;
        }

        private void UpdateBudgetEntries(GameDate gd)
        {
            if(_collection != null)
            {
                foreach (var collection in _collection)
                {
                    foreach (var entry in collection.entries)
                    {
                        entry.SetPeriod(gamePeriod);
                    }
                }
            }

            // Raised on every day end, even when no collections have been set.
            OnBudgetDataUpdated.Invoke();
        }
    }
}
