/*
 * Defines an objective to research a number of tech-tree unlocks that fit one target. An unlock
 * fits when its tier is in fromTiers, when it belongs to a tree in fromTechTrees, or when it is
 * listed in fromUnlocks. Description replaces "%r" with the target's amount and name.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Project Automata/Research World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class ResearchDynamicEventObjective : DynamicEventObjective
    {
        [System.Serializable]
        public class ObjectiverResearchTarget
        {
            public string targetName;
            public int amount;

            [GameDataObjectProperty(typeof(TechTreeUnlock))]
            public TechTreeUnlock[] fromUnlocks;

            [GameDataObjectProperty(typeof(TechTree))]
            public TechTree[] fromTechTrees;

            public int[] fromTiers;

            /// <summary>
            /// The checks run in order (tiers, then trees, then the explicit list) and stop at the
            /// first match. For example, with fromTiers {2}, any tier-2 unlock passes without the
            /// other arrays being consulted. All three arrays are enumerated, so they must be
            /// non-null.
            /// </summary>
            public bool FilterUnlock(TechTreeUnlock unlock)
            {
                foreach (var tier in fromTiers)
                {
                    if (unlock.tier == tier)
                    {
                        return true;
                    }
                }

                // An unlock may sit in several trees, and one match among them is enough.
                foreach (var tree in unlock.trees)
                {
                    if (fromTechTrees.ArrayContains(tree.tree))
                    {
                        return true;
                    }
                }

                return fromUnlocks.ArrayContains(unlock);
            }
        }

        [TextArea]
        public string descriptionText;

        private const string RESEARCH_FORMAT_PARAM = "%r";

        public ObjectiverResearchTarget target;

        public override string Description(DynamicWorldEvent dynamicEvent)
        {

            // For example, amount 3 and targetName "Upgrades" produce "3 Upgrades".
            return descriptionText.Replace(RESEARCH_FORMAT_PARAM, string.Format("{0} {1}", target.amount, target.targetName));
        }
    }
}
