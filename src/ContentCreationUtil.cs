/*
 * Turns asset names from content data into objects. The GameData variants look names up in
 * GameData.instance and the others in the mod loader's asset store, while AddVisualization
 * instantiates a named prefab under a given object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public static class ContentCreationUtil
    {
        public static IEnumerable<T> ResolveGameDataAssets<T>(string[] assets) where T : UnityEngine.Object
        {
            // A null array gives an empty sequence; otherwise names are resolved lazily, only when
            // the result is enumerated, as SimpleAudioEventLoader does with ToArray.
            return object.ReferenceEquals(assets, null)
                ? new T[0]
                : assets.Select(ResolveGameDataAsset<T>);
        }

        public static T ResolveGameDataAsset<T>(string asset) where T : UnityEngine.Object
        {
            // A null or empty name yields null without touching GameData.
            return !string.IsNullOrEmpty(asset) ? GameData.instance.GetAsset<T>(asset) : (T) (object) null;
        }

        public static IEnumerable<T> ResolveAssets<T>(string[] assets) where T : UnityEngine.Object
        {
            return object.ReferenceEquals(assets, null) 
                ? new T[0] 
                : assets.Select(ResolveAsset<T>);
        }

        public static T ResolveAsset<T>(string asset) where T : UnityEngine.Object
        {
            return !string.IsNullOrEmpty(asset) ? ModLoader.instance.assets.GetObject<T>(asset) : (T) (object) null;
        }

        public static bool HasAsset<T>(string asset) where T : UnityEngine.Object
        {
            return ModLoader.instance.assets.HasObject<T>(asset);
        }

        public static bool HasAsset(string asset)
        {
            return ModLoader.instance.assets.HasObject(asset);
        }
        
        public static void AddVisualization(string visualization, GameObject logicalObject)
        {
            var pair = ContentCreationUtil.ResolveAsset<GameObject>(visualization);
            //Instantiate the visualizationGO as a child to the logicalGO
            var visualGO = UnityEngine.Object.Instantiate(pair);
            // Setting parent keeps the world position, so local position and rotation are reset
            // afterwards to place the visual exactly on the logical object.
            visualGO.transform.parent = logicalObject.transform;
            visualGO.transform.localPosition = Vector3.zero;
            visualGO.transform.localRotation = Quaternion.identity;
        }
    }
}
