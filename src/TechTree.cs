/*
 * A tech tree asset that, once game data loads, collects every TechTreeUnlock reporting that this
 * tree contains it, and derives tierCount from the highest tier among them. Its init order of 1 is
 * lower than TechTreeCategory's 2, and the category reads these unlock lists.
 */
using System.Collections.Generic;
using UnityEngine;
using SVGImporter;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Tech Tree", menuName = "Rise of Industry/Tech Tree/Tech Tree")]
    [GameDataLoadedListener(TechTree.INIT_EXECUTION_ORDER)]
    public class TechTree : ScriptableObject, IGameDataObject, IGameDataLoadedListener
    {
        public const int INIT_EXECUTION_ORDER = 1;

        public string techTreeName = "New Tech Tree";
        public SVGAsset icon;
        public TechTreeCategory category;
        public int uiOrder;

        private List<TechTreeUnlock> _unlocks = new List<TechTreeUnlock>();

        public ReadOnlyList<TechTreeUnlock> unlocks
        {
            get
            {
                // Wraps the live list in a read-only view; no copy is made.
                return new ReadOnlyList<TechTreeUnlock>(this._unlocks);
            }
        }

        //max tier + 1 => computed when unlocks are loaded
        public int tierCount { get; private set; }

        public string groupName {
            get
            {
                return this.category.categoryGroupName;
            }
        }

        DataCategory IGameDataObject.category
        {
            get
            {
                return this.category;
            }
        }

        public void OnGameDataLoaded()
        {
            this._unlocks.Clear();

            List<TechTreeUnlock> unlocks = GameData.instance.GetAssets<TechTreeUnlock>(null);

            foreach (TechTreeUnlock unlock in unlocks)
            {
                if (unlock.ContainedByTree(this))
                {
                    this._unlocks.Add(unlock);
                    // tierCount is the highest tier plus one, e.g. tiers 0, 2 and 1 give 3.
                    this.tierCount = Mathf.Max(this.tierCount, unlock.tier + 1);
                }
            }

            // The list from GetAssets goes back to the pool once its references have been copied.
            ListPool<TechTreeUnlock>.Return(unlocks);
        }
    }
}
