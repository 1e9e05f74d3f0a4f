/*
 * Difficulty option whose entry names come from game data assets of type T, sorted and then named
 * by the subclass, instead of being authored on the asset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class DynamicDifficultyOption<T> : DifficultyOption<T>,
        IDynamicDifficultyOption
        where T : Object
    {
        List<T> _assets = new List<T>();

        public void Initialize()
        {
            _assets.Clear();
            GameData.instance.GetAssets(_assets);
            _assets.Sort();
            // valueNames is replaced on every Initialize, and its order follows the sort of T.
            valueNames = _assets.Select(GetAssetName).ToArray();
        }

        public abstract string GetAssetName(T asset);
    }
}
