/*
 * Loads every asset from an asset bundle file into the caller's list. It tracks which bundle first
 * supplied each asset name, so a repeated name is logged and skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding = "bundle")]
    public class AssetBundleLoader : IAssetLoader
    {
        /// <summary>
        /// Keyed by asset name and kept across Load calls, so on a name clash the first asset wins,
        /// whether the clash is with an earlier bundle or inside the same one.
        /// </summary>
        private Dictionary<string, AssetBundle> bundleObjectMapping = new Dictionary<string, AssetBundle>();
        public void Load(string file, List<UnityEngine.Object> loadedAssets)
        {
            AssetBundle bundle = AssetBundle.LoadFromFile(file);
            foreach (var obj in bundle.LoadAllAssets())
            {
                AssetBundle other = null;
                if (bundleObjectMapping.TryGetValue(obj.name, out other))
                {
                    Debug.LogError(
                        $"Asset bundle asset name conflict! Conflicting asset: {obj}, in bundle {bundle.name}, colliding with bundle: {other.name} skipping asset registration!");
                    continue;
                }
                bundleObjectMapping.Add(obj.name, bundle);
                loadedAssets.Add(obj);
            }
        }
    }
} 
