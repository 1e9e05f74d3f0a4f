/*
 * Groups one tech tree category's trees for the UI. Initialize wraps each tree in a
 * TechTreeUIViewModel and runs an empty filter, so filteredTrees starts with every tree. Filter
 * narrows that list by matching text against unlock names with whitespace removed, and can collect
 * the matching unlocks. SelectTree marks one tree as selected and raises selectedTreeChanged.
 * Initialize must run before Filter or SelectTree, because it creates the lists they use.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata.UI
{
    public class TechTreeCategoryUIViewModel
    {
        public TechTreeCategory category { get; }
        
        public int priority
        {
            get { return category.uiOrder; }
        }

        public bool alwaysExpanded { get; }

        public string categoryName
        {
            get { return category.categoryName; }
        }
        
        public SVGAsset icon
        {
            get { return category.icon; }
        }

        public bool selected { get; set; }

        /// <summary>
        /// A category marked always expanded stays open whether or not it is selected.
        /// </summary>
        public bool expanded
        {
            get { return alwaysExpanded || selected; }
        }

        public List<TechTreeUIViewModel> trees { get; private set; }

        public List<TechTreeUIViewModel> filteredTrees { get; private set; }

        public TechTreeUIViewModel selectedTree { get; private set; }

        /// <summary>
        /// Fraction of the category's unlocks the local player has, clamped to 0–1, so 3 of 12
        /// gives 0.25.
        /// </summary>
        public float progress
        {
            get
            {
                var techTree = Player.localPlayer.techTree;
                int total = category.unlocks.count;
                int unlocked = category.CountUnlocked(techTree);
                return Mathf.Clamp01(unlocked / (float)total);
            }
        }

        public TechTreeCategoryUIViewModel(TechTreeCategory category, bool alwaysExpanded)
        {
            if (category == null)
                throw new ArgumentNullException("category");
            
            this.category = category;
            this.alwaysExpanded = alwaysExpanded;
        }
        
        public event Action<TechTreeCategoryUIViewModel, TechTreeUIViewModel> selectedTreeChanged = delegate {  };
        
        public void Initialize()
        {
            trees = new List<TechTreeUIViewModel>();
            for (int j = 0; j < category.trees.count; j++)
            {
                var tree = category.trees[j];
                trees.Add(new TechTreeUIViewModel(tree));
            }
			
            filteredTrees = new List<TechTreeUIViewModel>();
            Filter(string.Empty, null);
        }

        /// <summary>
        /// Re-selecting the current tree raises no event. Passing null clears every flag and sets
        /// selectedTree to null before the event fires.
        /// </summary>
        public void SelectTree(TechTreeUIViewModel tree)
        {
            if (selectedTree == tree)
                return;

            foreach (var t in trees)
            {
                bool isSelected = t == tree;
                t.selected = isSelected;
                if (isSelected)
                    selectedTree = t;
            }

            if (tree == null)
                selectedTree = null;
				
            selectedTreeChanged(this, selectedTree);
        }

        /// <summary>
        /// Whitespace is stripped from the filter but it is not lowercased, while unlock names are
        /// lowercased, so only lowercase filter text can match. Returns whether any tree passed.
        /// </summary>
        public bool Filter(string filter, List<TechTreeUnlock> searchResults)
        {
            filter = Regex.Replace(filter, @"\s+", string.Empty);
				
            filteredTrees.Clear();
            foreach (var tree in trees)
                if (Filter(tree, filter, searchResults))
                    filteredTrees.Add(tree);
			
            return filteredTrees.Count > 0;
        }

        /// <summary>
        /// An empty filter passes every tree and adds nothing to searchResults. With null
        /// searchResults, the first hit returns. Otherwise every matching unlock is added, so
        /// "steelmill" matches "Steel Mill".
        /// </summary>
        private bool Filter(TechTreeUIViewModel tree, string filter, List<TechTreeUnlock> searchResults)
        {
            if (string.IsNullOrEmpty(filter))
                return true;

            bool result = false;
            foreach (var unlock in tree.techTree.unlocks)
            {
                var unlockName = Regex.Replace(unlock.unlockName, @"\s+", string.Empty).ToLowerInvariant();
                if (unlockName.Contains(filter))
                {
                    // Bail out early if it's enough to know whether there is a match
                    if (searchResults == null)
                        return true;
                    // Otherwise keep looking and keep track of the results
                    searchResults.Add(unlock);
                    // The same list gathers matches from every tree the outer Filter checks.
                    result = true;
                }
            }

            return result;
        }
    }
}
