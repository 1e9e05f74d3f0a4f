using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using SVGImporter;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace ProjectAutomata {
    /// <summary>
    /// The ModLoader on the same object is found lazily through the component reference.
    /// </summary>
    [RequireComponent(typeof(ModLoader))]
    public class AssetLoader : MonoBehaviour {

        public string assetsFolder = "__RUNTIME__";
        public ModLoader modLoader => _modLoader.Get(this);
        public List<string> assetNames => objects.Keys.ToList();

        private LazyComponentRef<ModLoader> _modLoader = new LazyComponentRef<ModLoader>();
        private Dictionary<string, Object> objects = new Dictionary<string, Object>();

        private List<string> loadQueue = new List<string>();

        /// <summary>
        /// Add a content file to the load queue.
        /// </summary>
        public void QueueLoad(string path) {
            loadQueue.Add(path);
        }

        /// <summary>
        /// Folders of the mods that the platform client installed; none, since no client runs.
        /// </summary>
        public List<string> Mods() {
            return new List<string>();
        }

        /// <summary>
        /// Mod folder paths are kept as they are found.
        /// </summary>
        public string ConvertToActualPath(string path) {
            return path;
        }

        /// <summary>
        /// Loads every internal asset into memory.
        /// </summary>
        public void Prepare() {
            Stopwatch stopwatch = Stopwatch.StartNew();

            // Prepare resets both the queue and the name map, so anything queued or loaded before
            // it is discarded.
            loadQueue.Clear();

            this.objects.Clear();

            // Resources.LoadAll returns every asset under the folder; this local shadows the name
            // map, so the map below is reached through this.objects.
            Object[] objects = Resources.LoadAll(assetsFolder);

            foreach (Object obj in objects) {
                // Only exact runtime types in ASSET_TYPES are kept; subclasses of a listed type
                // are skipped because Contains compares Type equality.
                if(!ASSET_TYPES.Contains((obj.GetType()))) {
                    continue;
                }

                // Names are the lookup keys, so on a collision the first asset found wins and
                // later ones are logged and dropped.
                if(this.objects.ContainsKey(obj.name)) {
                    Debug.LogError($"Asset name collision '{obj.name}' ({obj.GetType().FullName}). The asset will not be loaded.");
                    continue;
                }

                this.objects.Add(obj.name, obj);
            }

            stopwatch.Stop();

            Debug.Log("Internal asset discovery took " + stopwatch.Elapsed.TotalMilliseconds + " ms");
        }

        /// <summary>
        /// Load all assets that are queued up for load.
        /// </summary>
        public void FlushQueue() {
            // Files are loaded in the order given by the registry, not the order they were queued,
            // so a file type can rely on another type loaded earlier.
            foreach(string path in loadQueue.OrderBy(AssetLoaderRegistry.GetLoadOrder)) {
                Load(path);
            }

            // The queue is cleared only after every load succeeds; an exception from Load leaves
            // the whole queue in place.
            loadQueue.Clear();
        }

        /// <summary>
        /// Loads a non-code content file.
        /// </summary>
        /// <param name="path">Path to the content file.</param>
        private void Load(string path) {
            try {
                List<Object> objects = ListPool<Object>.Get();

                // The extension without its dot selects the loader, e.g. "model.svg" gives "svg";
                // a path with no extension gives an empty key.
                IAssetLoader loader = AssetLoaderRegistry.GetLoaderFor(System.IO.Path.GetExtension(path).Replace(".", string.Empty));

                if(ReferenceEquals(loader, null)) {
                    Debug.LogError("No loader found for asset " + path);
                    ListPool<Object>.Return(objects);
                    return;
                }

                loader.Load(path, objects);

                foreach(Object obj in objects) {
                    // Unlike Prepare, a duplicate name here makes Add throw, which is logged and
                    // rethrown by the handler below.
                    this.objects.Add(obj.name, obj);
                }

                ListPool<Object>.Return(objects);
            } catch(Exception e) {
                Debug.LogError("Error parsing asset file " + path);
                Debug.LogException(e);
                throw;
            }
        }

        /// <summary>
        /// Gets a object from it's name in the AssetLoader. If it does not exist, yell at
        /// the level designer for making a fucky wucky.
        /// </summary>
        public T GetObject<T>(string name) where T : Object {
            Object gotObject = null;

            if(objects.TryGetValue(name, out gotObject)) {
                // A name that exists under another type yields null without any error being
                // logged.
                return gotObject as T;
            }

            Debug.LogError("Object queried from AssetLoader not found! Asset name: " + name);
            return null;
        }


        /// <summary>
        /// Returns true if an object with the name exists.
        /// </summary>
        public bool HasObject(string name) {
            return objects.ContainsKey(name);
        }

        /// <summary>
        /// Returns true if an object by name and type exists.
        /// </summary>
        public bool HasObject<T>(string name) where T : Object {
            Object gotObject = null;

            return objects.TryGetValue(name, out gotObject) && gotObject is T;
        }

        private static readonly List<Type> ASSET_TYPES = new List<Type>() {
            typeof(UnityEngine.AudioClip),
            typeof(UnityEngine.GameObject),
            typeof(SVGAsset),
        };
    }
}
