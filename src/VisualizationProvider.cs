/*
 * Stores GameObject visualizations, either uncategorized or grouped by VariationCategory, and
 * picks one deterministically from a seed. Registration fills the lists. GetVariation mixes the
 * seed with a linear congruential step and reduces it modulo the list size, so the same seed and
 * list always give the same object. GetAllVisualizations appends every stored object to a
 * caller-supplied or pooled list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    public class VisualizationProvider : IVariationProvider<GameObject>
    {
        private List<GameObject> _uncategorizedVisualizations = new List<GameObject>();
        private Dictionary<VariationCategory, List<GameObject>> _visualizationsByCategory = new Dictionary<VariationCategory, List<GameObject>>();

        public void RegisterVisualization(GameObject visualization, VariationCategory category = null)
        {
            // Without a category, the visualization goes to the uncategorized list.
            if (!category)
                _uncategorizedVisualizations.Add(visualization);
            else
                _visualizationsByCategory.GetSafe(category).Add(visualization);
        }

        public void RegisterVisualizations(List<GameObject> visualizations, VariationCategory category = null)
        {
            foreach (var gameObject in visualizations)
                RegisterVisualization(gameObject, category);
        }

        public bool HasVisualizations(VariationCategory category = null)
        {
            // The uncategorized case checks for any entries, while the category case below checks
            // only that the key exists, not that its list has entries.
            if (!category)
                return _uncategorizedVisualizations.Count > 0;

            return _visualizationsByCategory.ContainsKey(category);
        }

        public List<GameObject> GetAllVisualizations(List<GameObject> preAlloc = null)
        {
            // When no list is passed, one comes from ListPool. Items are appended, so a passed
            // list keeps its earlier contents, and the caller owns the result.
            ListPool<GameObject>.GetIfNull(ref preAlloc);

            foreach (var visualization in _uncategorizedVisualizations)
                preAlloc.Add(visualization);

            // Dictionary enumeration order is not specified, so categorized items can appear in
            // any order after the uncategorized ones.
            foreach (var kv in _visualizationsByCategory)
            {
                var visualizationsForCategory = kv.Value;
                foreach (var visualization in visualizationsForCategory)
                    preAlloc.Add(visualization);
            }

            return preAlloc;
        }

        public GameObject GetVariation(int seed = 0, VariationCategory category = null)
        {
            List<GameObject> visualizationByCategory;
            // Without a category the uncategorized list is used, while an unknown category yields
            // null.
            if (!category)
                visualizationByCategory = _uncategorizedVisualizations;
            else if (!_visualizationsByCategory.TryGetValue(category, out visualizationByCategory))
                return null;

            if (visualizationByCategory.Count == 0) return null;
            var randomSeed = RandomInt(seed);

            // Random index for the list
            var randomIndex = randomSeed % visualizationByCategory.Count;

            // Final selection
            return visualizationByCategory[randomIndex];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int RandomInt(int seed)
        {
            // & binds looser than * and +, so the mask applies to the whole expression. In the
            // default unchecked context the product may wrap, and clearing the sign bit keeps the
            // modulo index non-negative.
            return 214013 * seed + 2531011 & int.MaxValue;
        }
    }
}
