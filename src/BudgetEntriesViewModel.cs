/*
 * Unity component holding a list of budget entry collections, which SetBudgetEntries replaces by
 * reference without copying.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BudgetEntriesViewModel : MonoBehaviour
    {
        public List<BudgetVMEntryCollection> entries = new List<BudgetVMEntryCollection>();


        public void SetBudgetEntries(List<BudgetVMEntryCollection> budgetVMEntryCollections)
        {
            entries = budgetVMEntryCollections;
        }
    }
}
