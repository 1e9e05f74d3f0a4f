using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    // This localization table localizes the game object it is located in.
    public class GameObjectLocalizationTable : HardcodedLocalizationTable
    {
        /// <summary>
        /// The table's own GameObject is the single root; its children are reached by the recursive
        /// table initialization.
        /// </summary>
        protected override IEnumerable<GameObject> GetLocalizationTargets()
        {
            yield return gameObject;
        }
    }
}
