using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Discovery and loading of simulator mod code.
    /// </summary>
    [RequireComponent(typeof(ModLoader))]
    public class CodeLoader : MonoBehaviour {
        public ModLoader modLoader => _modLoader.Get(this);
        public ReadOnlyList<Assembly> loadedAssemblies => new ReadOnlyList<Assembly>(_loadedAssemblies);

        private LazyComponentRef<ModLoader> _modLoader = new LazyComponentRef<ModLoader>();
        private List<Assembly> _loadedAssemblies = new List<Assembly>();

        /// <summary>
        /// Loads a specified Simulator DLL.
        /// </summary>
        /// <param name="path">Path to the DLL.</param>
        /// <returns>List of types which define Simulator mods.</returns>
        public List<Type> LoadDLL(string path, List<Type> preAlloc = null) {
            // When no list is passed, one is taken from the pool and returned to the caller.
            ListPool<Type>.GetIfNull(ref preAlloc);

            // Loaded assemblies are kept in a list, so the same path loaded twice adds two
            // entries.
            Assembly assembly = Assembly.LoadFile(path);

            _loadedAssemblies.Add(assembly);

            // Every type assignable to Mod is returned, including Mod itself if it appeared, and
            // abstract subclasses.
            foreach(Type type in assembly.GetTypes()) {
                if(typeof(Mod).IsAssignableFrom(type)) {
                    preAlloc.Add(type);
                }
            }

            // Both registries scan the assembly after the mod types are collected, so models and
            // loaders it defines become usable for later content.
            ContentCreationModelRegistry.ScanAssembly(assembly);
            AssetLoaderRegistry.ScanAssembly(assembly);

            return preAlloc;
        }
    }
}
