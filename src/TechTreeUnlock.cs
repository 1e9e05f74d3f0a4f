/*
 * Base asset for a tech tree unlock: authored requirements, included unlocks, cost and time
 * formulas, tier and tree placements, with each subclass deciding what Unlock applies to an agent.
 * The placements list is copied into a tree-to-column lookup when game data finishes loading, and
 * ContainedByTree and GetColumnForTree read only that lookup, so they see no placements until
 * OnGameDataLoaded has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    [GameDataLoadedListener(0)]
    public abstract class TechTreeUnlock : ScriptableObject, IGameDataLoadedListener
    {
        [System.Serializable]
        public struct TechTreePlacement
        {
            [GameDataObjectProperty(typeof(TechTree))]
            public TechTree tree;

            public int column;
        }

        public const int INIT_EXECUTION_ORDER = 0;

        public bool unlockedByDefault;

        public bool isTeaser;

        public SVGImporter.SVGAsset icon;
        
        public string unlockName;

        [TextArea]
        public string description;

        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock[] requiredUnlocks;

        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock[] includedUnlocks;

        [GameDataObjectProperty(typeof(Formula))]
        public Formula researchCost;

        [GameDataObjectProperty(typeof(Formula))]
        public Formula researchTime;

        /// <summary>
        /// Serves as the grid row of this unlock in every tree it is placed in.
        /// </summary>
        public int tier;

        /// <summary>
        /// Rebuilt from trees on load; a tree listed twice keeps the column of its last entry.
        /// </summary>
        private Dictionary<TechTree, int> _columnMappings = new Dictionary<TechTree, int>();

        public List<TechTreePlacement> trees = new List<TechTreePlacement>();

        public abstract void Unlock(TechTreeAgent unlocker);

        /// <summary>
        /// Does nothing by default; subclasses can override it to act when a user registers.
        /// </summary>
        public virtual void OnTechTreeUserRegistered(TechTreeUser user, TechTreeAgent unlocker)
        {
        }

        public bool ContainedByTree(TechTree tree)
        {
            return _columnMappings.ContainsKey(tree);
        }

        public int GetColumnForTree(TechTree tree)
        {
            if (!_columnMappings.TryGetValue(tree, out var value))
            {
                // -1 means the unlock has no placement in that tree.
                return -1;
            }

            return value;
        }

        public virtual void OnGameDataLoaded()
        {
            _columnMappings.Clear();
            foreach (TechTreePlacement tree in trees)
            {
                _columnMappings[tree.tree] = tree.column;
            }
        }

        public override string ToString()
        {
            return unlockName;
        }
    }
}
