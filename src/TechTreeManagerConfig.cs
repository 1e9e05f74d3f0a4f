/*
 * Settings asset for the tech tree manager: a queue limit, efficiency tiers held as parallel
 * unlock and value lists, bill categories for research costs and refunds, and the notification
 * shown on completion.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Tech Tree Manager Config", menuName = "Rise of Industry/Tech Tree/Tech Tree Manager Config")]
    public class TechTreeManagerConfig : ScriptableObject
    {
        public int maxEnqueuedUnlocks = 8;

        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public List<TechTreeUnlock> efficiencyUnlocks;

        /// <summary>
        /// Read by the same index as efficiencyUnlocks, although the two lengths are never
        /// compared.
        /// </summary>
        [SerializeField]
        public float[] efficiencyValues = new [] { 0f, 1f, 2.5f, 10f, 25f, 50f };

        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory researchCostsBillCategory;

        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory refundBillCategory;

        [GameDataObjectProperty(typeof(NotificationSpecification))]
        public NotificationSpecification researchCompletedNotification;

        public float GetEfficiency(int efficiencyIndex)
        {
            if (efficiencyIndex < 0 || efficiencyIndex >= this.efficiencyValues.Length)
            {
                // An index outside the array gives 1; with the default six values, index 3 gives
                // 10 and index 6 gives 1.
                return 1;
            }
            else
            {
                return this.efficiencyValues[efficiencyIndex];
            }
        }

        public TechTreeUnlock GetEfficiencyUnlock(int efficiencyIndex)
        {
            // An index outside efficiencyUnlocks gives null.
            if (efficiencyIndex < 0 || efficiencyIndex >= this.efficiencyUnlocks.Count)
            {
                return null;
            }
            else
            {
                return this.efficiencyUnlocks[efficiencyIndex];
            }
        }
    }
}
