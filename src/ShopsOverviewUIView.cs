/*
 * Lists each settlement as a sidebar category and exposes the shops of the selected one. On enable
 * it rebuilds the list from the settlement manager and selects the first entry.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class ShopsOverviewUIView : MonoBehaviour
    {
        public List<SettlementSideBarCategory> settlements => _settlements;

        /// <summary>
        /// Null when nothing is selected, such as when there are no settlements.
        /// </summary>
        public List<Shop> selectedShops => _selectedSettlement == null
            ? null
            : _selectedSettlement.shops;

        private SettlementSideBarCategory _selectedSettlement;
        List<SettlementSideBarCategory> _settlements = new List<SettlementSideBarCategory>();

        private void OnEnable()
        {
            settlements.Clear();
            // The selection is reset together with the rebuilt list, so it never points at a
            // category from an earlier enable.
            _selectedSettlement = null;

            foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                SettlementSideBarCategory category = new SettlementSideBarCategory(settlement, null);
                settlements.Add(category);
            }

            SettlementSideBarCategory firstSettlement = settlements.FirstOrDefault();
            if (firstSettlement != null)
            {
                OnSettlementCategorySelected(firstSettlement);
            }
        }

        public void OnSettlementCategorySelected(SettlementSideBarCategory category)
        {
            // Keeps isSelected true on one category at most; passing null just clears the previous
            // selection.
            if (_selectedSettlement != null)
            {
                _selectedSettlement.isSelected = false;
            }

            _selectedSettlement = category;
            if (_selectedSettlement != null)
            {
                _selectedSettlement.isSelected = true;
            }
        }
    }
}
