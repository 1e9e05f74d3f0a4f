/*
 * Builds a SimpleAudioEvent from JSON holding clip names and ranged volume and pitch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using System.Linq;
using System.IO;
using Newtonsoft.Json;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding = "sae", order = 1000)]
    public class SimpleAudioEventLoader : IAssetLoader
    {
        public void Load(string file, List<UnityEngine.Object> loadedAssets)
        {
            var json = File.ReadAllText(file);
            var model = JsonConvert.DeserializeObject<AssetModel>(json);
            
            var asset = ScriptableObject.CreateInstance<SimpleAudioEvent>();
            // Clip names are looked up in the mod loader's assets. A missing clips array gives an
            // empty clip list, and a null or empty name gives a null entry.
            asset.clips = ContentCreationUtil.ResolveAssets<AudioClip>(model.clips).ToArray();
            asset.volume = model.volume;
            asset.pitch = model.pitch;
            
            loadedAssets.Add(asset);
        }

        private class AssetModel
        {
            public string[] clips;
            public RangedFloat volume;
            public RangedFloat pitch;
        }
    }
}
