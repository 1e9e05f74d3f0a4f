/*
 * Lays out the selected tech tree as a flat list of cell view models, tierCount rows by
 * _columnCount columns, and marks cells whose unlock is in the shared search results. Setting a
 * different selectedTechTree or calling UpdateGrid rebuilds the cells and passes the tree to the
 * line renderer, which shows its precomputed lines.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class TechTreeUnlockGrid : MonoBehaviour
    {
        [SerializeField] private int _columnCount;
        [SerializeField] private TechTreeUnlockGridLineRenderer _lineRenderer;

        private readonly List<TechTreeUnlockUIViewModel> _unlocks = new List<TechTreeUnlockUIViewModel>();
        private readonly List<TechTreeUnlock> _searchResults = new List<TechTreeUnlock>();
        private TechTreeUIViewModel _selectedTechTree;
        public int columnCount => _columnCount;
        public List<TechTreeUnlockUIViewModel> unlocks => _unlocks;
        public TechTreeUIViewModel selectedTechTree
        {
            get => _selectedTechTree;
            set
            {
                if (_selectedTechTree == value) return;
                _selectedTechTree = value;
                UpdateGrid();
            }
        }

        public List<TechTreeUnlock> searchResults => _searchResults;

        public void InitializeGrid()
        {
            _lineRenderer.Initialize();
        }
        
        public void UpdateGrid()
        {
            // Old cells are emptied first, so with no tree selected the list keeps its cells but
            // all of them show as empty.
            foreach (var u in unlocks)
            {
                u.unlock = null;
                u.isSearchResult = false;
            }

            if (selectedTechTree != null)
            {
                // Cells are replaced by new view models, one per row and column.
                unlocks.Clear();
                var rows = selectedTechTree.techTree.tierCount;
                for (var r = 0; r < rows; r++)
                {
                    for (var c = 0; c < this._columnCount; c++)
                        unlocks.Add(new TechTreeUnlockUIViewModel());
                }

                foreach (var unlock in selectedTechTree.techTree.unlocks)
                {
                    var column = unlock.GetColumnForTree(selectedTechTree.techTree);
                    // Row-major index: with 5 columns, tier 2 at column 3 lands at 2 * 5 + 3 = 13.
                    var index = unlock.tier * this._columnCount + column;

                    var vm = unlocks[index];
                    vm.unlock = unlock;
                    // Highlights reflect whatever the last Filter call put in searchResults.
                    vm.isSearchResult = searchResults.Contains(unlock);
                }
            }

            // A null tree hides the lines.
            _lineRenderer.UpdatePositions(this.selectedTechTree?.techTree);
        }
    }
}
