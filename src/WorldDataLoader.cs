/*
 * Creates a WorldData asset named after the file and fills it from the file through
 * WorldDataSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding = "world")]
    public class WorldDataLoader : IAssetLoader
    {
        public void Load(string file, List<UnityEngine.Object> loadedAssets)
        {
            WorldData data = ScriptableObject.CreateInstance<WorldData>();
            try
            {
                data.name = System.IO.Path.GetFileNameWithoutExtension(file);
                WorldDataSerializer.Populate(file, data);
                loadedAssets.Add(data);
            }
            catch (Exception e)
            {
                // On failure, the partly filled asset is logged with its file-derived name,
                // destroyed and never added to the list.
                Debug.LogError($"There was a problem while loading world data with id: {data.name}");
                Debug.LogException(e);
                UnityEngine.Object.Destroy(data);
            }
        }
    }
}
