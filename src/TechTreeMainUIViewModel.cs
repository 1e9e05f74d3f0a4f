/*
 * Drives the fullscreen tech tree panel: on first enable it builds one view model per category in
 * uiOrder, then keeps one selected category, the selected tree inside it and at most one selected
 * unlock in step. Choosing a tree in any category reaches OnSelectedTreeChanged, which selects
 * that category, clears the trees of all the others and drops the selected unlock. Filter rebuilds
 * the visible categories and the grid's search results from a lowercase query and moves the
 * selection back inside the filtered set. The panel can open only while the TechTreeManager
 * reports itself enabled.
 */
using System.Collections.Generic;
using ProjectAutomata.Events;
using ProjectAutomata.UI;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class TechTreeMainUIViewModel : MonoBehaviour, IFullscreenPanel
    {
        /// <summary>
        /// Passed to each category view model when it is created.
        /// </summary>
        [SerializeField] private bool _alwaysExpandCategories = true;
        [SerializeField] private TechTreeUnlockGrid _grid;
        [SerializeField] private TechTreeUnlockTooltipViewModel _unlockTooltip;
        public UnityEvent onCategorySelectEvent;

        /// <summary>
        /// Guards OnEnable so categories are built only once, however often the panel is shown
        /// again.
        /// </summary>
        private bool _initialized;
        public string filterText = string.Empty;
        public List<TechTreeCategoryUIViewModel> categories { get; private set; }
        public List<TechTreeCategoryUIViewModel> filteredCategories { get; private set; }
        public TechTreeCategoryUIViewModel selectedCategory { get; private set; }
        public TechTreeUIViewModel selectedTree => selectedCategory?.selectedTree;
        public TechTreeUnlockUIViewModel selectedUnlock { get; private set; }
        public bool unlockTooltipVisible => selectedUnlock != null;

        public void SelectCategory(TechTreeCategoryUIViewModel category)
        {
            // Re-selecting the current category returns here and keeps the selected unlock; two
            // nulls also return here.
            if (selectedCategory == category) return;

            foreach (var cat in categories)
            {
                var isSelected = cat == category;
                cat.selected = isSelected;
                if (isSelected)
                {
                    selectedCategory = category;
                    //if the selected category has no tree select the first one we can find.
                    if (selectedCategory.selectedTree == null)
                        selectedCategory.SelectTree(selectedCategory.filteredTrees[0]);
                }
            }

            // The loop assigns only on a match, so a null category must be cleared here or the old
            // selection would remain.
            if (category == null) selectedCategory = null;

            // Every category change drops the selected unlock, which hides the tooltip.
            SelectUnlock(null);
        }

        public void SelectUnlock(TechTreeUnlockUIViewModel unlock, RectTransform anchor = null)
        {
            // Empty grid cells count as no selection, so clicking one hides the tooltip and
            // dispatches no event.
            if (unlock == null || unlock.empty)
            {
                selectedUnlock = null;
                return;
            }

            selectedUnlock = unlock;

            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new UnlockSelectEvent(unlock.unlock));

            // Without an anchor the tooltip keeps its last position.
            if (anchor)
                _unlockTooltip.AnchorTo(anchor);
        }

        public void Filter(string filter)
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            // While a tutorial runs, the query is replaced by an empty one.
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
                filter = string.Empty;

            // Lowercased once here, so every category receives the same normalised text and
            // filterText stores that form.
            filter = filter.ToLowerInvariant();
            filterText = filter;

            filteredCategories.Clear();

            //clear the search results, otherwise they are incrementally added from all categories which is not what we want
            _grid.searchResults.Clear();
            foreach (var category in categories)
            {
                // The grid's searchResults list is handed to every category in turn, alongside the
                // match check.
                if (category.Filter(filter, _grid.searchResults))
                    filteredCategories.Add(category);
            }

            // Selection stays valid: none when nothing matches, otherwise the first filtered
            // category if the current one was filtered out; a still-visible selection is left as
            // it is.
            if (filteredCategories.Count == 0)
                SelectCategory(null);
            else if (!filteredCategories.Contains(selectedCategory))
                SelectCategory(filteredCategories[0]);

            if (selectedCategory != null)
            {
                //if the currently selected tree is no longer part of the filter, then select the first we can find
                //  if there are any.
                if (!selectedCategory.filteredTrees.Contains(selectedCategory.selectedTree))
                {
                    selectedCategory.SelectTree(selectedCategory.filteredTrees[0]);
                }
            }

            // Runs last so cell highlights use the search results gathered above.
            _grid.UpdateGrid();
        }

        private void OnSelectedTreeChanged(TechTreeCategoryUIViewModel category, TechTreeUIViewModel tree)
        {
            // A null tree is ignored, so if the SelectTree(null) calls below report back here they
            // stop at once.
            if (tree == null) return;

            SelectCategory(category);

            foreach (var cat in categories)
            {
                if (!cat.selected)
                    cat.SelectTree(null);
            }

            SelectUnlock(null);

            // Listeners run only after category, trees and unlock selection are all settled.
            onCategorySelectEvent?.Invoke();
        }

        private void OnEnable()
        {
            if (this._initialized) return;

            categories = new List<TechTreeCategoryUIViewModel>();

            var sortedCategories = GameData.instance.GetAssets<TechTreeCategory>();
            // Ascending uiOrder, so the categories list is in display order.
            sortedCategories.Sort((ttc1, ttc2) => { return ttc1.uiOrder.CompareTo(ttc2.uiOrder); });
            foreach (var ttc in sortedCategories)
            {
                var category = new TechTreeCategoryUIViewModel(ttc, _alwaysExpandCategories);
                category.Initialize();
                category.selectedTreeChanged += OnSelectedTreeChanged;
                categories.Add(category);
            }

            // The line renderer precomputes lines for every tree of every category before any tree
            // is shown.
            _grid.InitializeGrid();

            ListPool<TechTreeCategory>.Return(sortedCategories);

            // Runs before filteredCategories exists; with no category assets, categories[0]
            // throws.
            SelectCategory(categories[0]);

            this.filteredCategories = new List<TechTreeCategoryUIViewModel>();
            // The empty query fills filteredCategories and the search results for the first time
            // and draws the grid.
            Filter(string.Empty);

            this._initialized = true;
        }

        private void OnDisable()
        {
            // Hiding the panel clears the selected unlock, so no tooltip is left open for the next
            // time it is shown.
            SelectUnlock(null);
        }

        public bool CanOpen()
        {
            return ManagerBehaviour<TechTreeManager>.instance.isEnabled;
        }
    }
}
