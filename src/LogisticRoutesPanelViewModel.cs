/*
 * Builds one view model per product category from game data, sorted by each category's uiOrder,
 * and selects the first. Every frame it refreshes every category, so each category's product list
 * and request count follow the local player's logistic network. Selection stores one category,
 * which backs selectedProducts and hasRequests, and restarts the selection animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class LogisticRoutesPanelViewModel : MonoBehaviour
    {
        private List<ProductCategoryViewModel> m_Categories = new List<ProductCategoryViewModel>();
        public LayoutGroup requestContainerLayout;
        public ScrollRect scrollRect;
        private ProductCategoryViewModel _selectedCategory;
        public AnimationSet selectionAnimationSet;

        public List<ProductCategoryViewModel> categories
        {
            get
            {
                return m_Categories;
            }
        }

        public List<ProductDefinition> selectedProducts
        {
            get
            {
                // The returned list belongs to the selected category and is cleared and refilled
                // by that category's Update every frame, so callers see it change between frames.
                return (_selectedCategory != null) ? _selectedCategory.products : null;
            }
        }

        public bool hasRequests
        {
            get
            {
                // True only when a category is selected and at least one of its products has a
                // request in the local player's logistic network; false with no selection.
                return _selectedCategory != null && _selectedCategory.products.Any((ProductDefinition p) => Player.localPlayer.logisticNetwork.GetRequests(p, null).Any((LogisticRequest _) => true));
            }
        }

        public void SelectCategory(ProductCategoryViewModel categoryToSelect)
        {
            // Cleared first so that a category not in the list leaves nothing selected, with every
            // category's isSelected set to false.
            _selectedCategory = null;
            foreach (ProductCategoryViewModel current in categories)
            {
                bool selected = current == categoryToSelect;
                current.isSelected = selected;
                if (selected)
                {
                    _selectedCategory = current;
                }
            }
            // The animation restarts on every call, even when the same category is selected again.
            selectionAnimationSet.Restart();
        }

        /// <summary>
        /// Turns both the layout group and the scroll rect on or off together.
        /// </summary>
        public void SetRequestGroupsLayoutingEnabled(bool layoutEnabled)
        {
            requestContainerLayout.enabled = layoutEnabled;
            scrollRect.enabled = layoutEnabled;
        }

        private void UpdateCategories()
        {
            foreach (ProductCategoryViewModel current in categories)
            {
                current.Update();
            }
        }

        private void Awake()
        {
            // Each DataCategory in the "productCategories" asset group gets one view model, built
            // once here and never rebuilt.
            foreach (DataCategory current in GameData.instance.GetAssetsRO(typeof(DataCategory), "productCategories"))
            {
                categories.Add(new ProductCategoryViewModel(current));
            }
            categories.Sort((ProductCategoryViewModel x, ProductCategoryViewModel y) => x.category.uiOrder.CompareTo(y.category.uiOrder));
            // Indexing the first entry requires the asset group to be non-empty; an empty group
            // throws here.
            SelectCategory(categories[0]);
        }

        private void Update()
        {
            UpdateCategories();
        }
    }

}
