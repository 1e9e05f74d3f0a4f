/*
 * Builds a CompositeAudioEvent from a JSON file that lists weighted audio events referenced by
 * name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Order 1100 sits above the 1000 used by the simple audio event loader.
    /// </summary>
    [AssetLoader(fileEnding = "cae", order = 1100)]
    public class CompositeAudioEventLoader : IAssetLoader
    {
        public void Load(string file, List<UnityEngine.Object> loadedAssets)
        {
            var json = File.ReadAllText(file);
            var model = JsonConvert.DeserializeObject<AssetModel>(json);
            var ev = ScriptableObject.CreateInstance<CompositeAudioEvent>();
            // Each entry's event name is resolved through ContentCreationUtil.ResolveAsset, so the
            // events must already be in the mod loader's assets; an empty name yields a null
            // event.
            ev.Entries = model.events.Select(e => e.Get()).ToArray();
            loadedAssets.Add(ev);
        }

        private class AssetModel
        {
            public CompositeEntry[] events;
            
            [System.Serializable]
            public struct CompositeEntry
            {
                public string Event;
                public float Weight;

                public CompositeAudioEvent.CompositeEntry Get()
                {
                    return new CompositeAudioEvent.CompositeEntry()
                    {
                        Event = ContentCreationUtil.ResolveAsset<AudioEvent>(Event),
                        Weight = Weight
                    };
                }
            }
        }
    }
}
