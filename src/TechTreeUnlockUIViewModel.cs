/*
 * Backs one grid cell: holds an optional unlock and derives its display state, cost and time from
 * the local player's tech tree agent and research state, fetched again on every access. Setting a
 * different unlock rebuilds the ingredient list, which only recipe unlocks fill. Research starts
 * research only for a non-empty cell that the research state allows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class TechTreeUnlockUIViewModel
    {
        private readonly List<ProductDefinition> _ingredients = new List<ProductDefinition>();

        private TechTreeUnlock _unlock;

        private ITechTreeAgent agent => Player.localPlayer.techTree;

        private TechTreeAgentResearchState TechTreeAgentResearchState => agent.research;

        public TechTreeUnlock unlock
        {
            get => _unlock;
            set
            {
                // Assigning the same unlock again keeps the current ingredients.
                if (_unlock == value) return;
                _unlock = value;
                UpdateIngredients();
            }
        }

        public bool empty => !unlock;
        /// <summary>
        /// Researching takes precedence: an enqueued unlock is neither locked nor unlocked, and an
        /// empty cell is none of the three.
        /// </summary>
        public bool locked => !empty && !researching && !agent.IsUnlocked(unlock);
        public bool unlocked => !empty && !researching && !locked;
        public bool researching => !empty && TechTreeAgentResearchState.IsEnqueuedForResearch(unlock);
        public bool hasInitialCost => false;
        /// <summary>
        /// Empty cells show zero cost and zero time without querying the research state.
        /// </summary>
        public string totalCost => Currency.ToString(!empty ? TechTreeAgentResearchState.GetResearchCost(unlock) : 0f, CurrencyFormat.AUTO);
        /// <summary>
        /// Rounds up to whole units: 12.1 shows as 13.
        /// </summary>
        public int researchTime => Mathf.CeilToInt(!empty ? TechTreeAgentResearchState.GetResearchTime(unlock) : 0f);
        public float researchProgress => !empty ? TechTreeAgentResearchState.GetResearchProgress(unlock) : 0f;

        public bool canBeUnlockedWithPoints =>
            TechTreeAgentResearchState.unlockPoints > 0 && unlock &&
            TechTreeAgentResearchState.CanUnlockWithPoints(unlock);

        /// <summary>
        /// Points take precedence: an unlock that can be bought with points is not offered for
        /// research.
        /// </summary>
        public bool canBeResearched => unlock && !canBeUnlockedWithPoints && TechTreeAgentResearchState.CanResearchUnlock(unlock);

        /// <summary>
        /// Unlocks granted by default or marked as teasers never show as demo-locked.
        /// </summary>
        public bool lockedByDemoMode =>
            !unlockedByDefault && unlock && !unlock.isTeaser && Player.localPlayer.techTree.LockedByDemoMode(unlock);

        public bool unlockedByDefault => unlock && unlock.unlockedByDefault;
        public SVGImporter.SVGAsset icon => unlock?.icon;
        public string unlockName => unlock?.unlockName;
        public string unlockDescription => unlock?.description;
        public List<ProductDefinition> ingredients => _ingredients;
        public bool hasRequirements => ingredients.Count > 0;
        
        public bool isSearchResult { get; set; }

        public void Research()
        {
            if (empty)
                return;

            if (!TechTreeAgentResearchState.CanResearchUnlock(unlock))
                return;

            TechTreeAgentResearchState.ResearchUnlock(unlock);
        }

        private void UpdateIngredients()
        {
            _ingredients.Clear();
            var ttru = _unlock as TechTreeRecipeUnlock;
            // Null and non-recipe unlocks leave the list empty, so hasRequirements is false for
            // them.
            if (!ttru) return;

            foreach (var recipe in ttru.recipes)
            {
                foreach (var product in recipe.ingredients)
                {
                    // Ingredient definitions from every recipe are appended in order; a product
                    // used by two recipes appears twice.
                    _ingredients.Add(product.definition);
                }
            }
        }
    }
}
