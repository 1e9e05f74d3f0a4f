/*
 * A data category that, once game data loads, gathers the tech trees pointing to it, sorted by
 * uiOrder, together with the union of their unlocks with duplicates removed. Count and
 * CountUnlocked then test each of those unlocks against a predicate for a given agent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Tech Tree Category", menuName = "Rise of Industry/Tech Tree/Tech Tree Category")]
    [GameDataLoadedListener(TechTreeCategory.INIT_EXECUTION_ORDER)]
    public class TechTreeCategory : DataCategory, IGameDataLoadedListener
    {
        public const int INIT_EXECUTION_ORDER = 2;

        [Header("Tech Tree Category")]
        public SVGAsset icon;

        private List<TechTree> _trees = new List<TechTree>();
        private List<TechTreeUnlock> _unlocks = new List<TechTreeUnlock>();

        public ReadOnlyList<TechTree> trees
        {
            get
            {
                return new ReadOnlyList<TechTree>(this._trees);
            }
        }
        public ReadOnlyList<TechTreeUnlock> unlocks
        {
            get
            {
                return new ReadOnlyList<TechTreeUnlock>(this._unlocks);
            }
        }

        public void OnGameDataLoaded()
        {
            this._trees.Clear();
            this._unlocks.Clear();

            // The set removes duplicates across trees in this category, e.g. tree X with A and B
            // plus tree Y with B and C yields A, B and C.
            HashSet<TechTreeUnlock> hashUnlocks = HashSetPool<TechTreeUnlock>.Get();

            List<TechTree> trees = GameData.instance.GetAssets<TechTree>(null);

            foreach (TechTree tt in trees)
            {
                if (tt.category != this)
                {
                    continue;
                }

                this._trees.Add(tt);

                foreach (TechTreeUnlock tu in tt.unlocks)
                {
                    hashUnlocks.Add(tu);
                }
            }

            ListPool<TechTree>.Return(trees);

            // ToList builds a new list before the set goes back to the pool, so _unlocks never
            // shares the pooled set; its order follows the set's enumeration.
            this._unlocks = hashUnlocks.ToList();

            HashSetPool<TechTreeUnlock>.Return(hashUnlocks);

            // Sorting happens after gathering; List.Sort is not stable, so trees with equal
            // uiOrder have no fixed order.
            this._trees.Sort((TechTree x, TechTree y) =>
            {
                return x.uiOrder.CompareTo(y.uiOrder);
            });
        }

        /// <summary>
        /// Counts the category's unlocks for which condition(agent, unlock) is true, with each
        /// unlock counted once.
        /// </summary>
        public int Count(ITechTreeAgent agent, System.Func<ITechTreeAgent, TechTreeUnlock, bool> condition)
        {
            int count = 0;

            foreach (TechTreeUnlock tu in this._unlocks)
            {
                if (condition(agent, tu))
                {
                    count++;
                }
            }

            return count;
        }

        public int CountUnlocked(ITechTreeAgent agent)
        {
            return Count(agent, (ITechTreeAgent x, TechTreeUnlock y) => x.IsUnlocked(y));
        }
    }
}
