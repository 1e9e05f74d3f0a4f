/*
 * Maps lowercase file extensions to one shared instance of each IAssetLoader type that carries an
 * AssetLoaderAttribute. The types are found by scanning assemblies with reflection. Every public
 * method first runs a one-time initialization that scans this assembly, so callers can look up
 * loaders or load orders without any setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ProjectAutomata
{
    public static class AssetLoaderRegistry
    {
        private static Dictionary<string, IAssetLoader> assetLoaders = new Dictionary<string, IAssetLoader>();

        private static HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();
        
        private static bool _isInitialized;
        private static void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            // The flag is set before scanning because ScanAssembly itself calls Initialize;
            // setting it afterwards would recurse without end.
            _isInitialized = true;
            _Initialize();
        }

        private static void _Initialize()
        {
            assetLoaders.Clear();
            ScanAssembly(typeof(AssetLoaderRegistry).Assembly);
        }

        public static void ScanAssembly(Assembly asm)
        {
            Initialize();
            foreach (var type in asm.GetTypes())
            {
                if (typeof(IAssetLoader).IsAssignableFrom(type))
                {
                    var attrib = ReflectionHelper.GetAttribute(type, typeof(AssetLoaderAttribute), false) as AssetLoaderAttribute;
                    if (attrib != null && attrib != null)
                    {
                        // Dictionary.Add throws if two loaders declare the same extension ignoring
                        // case, or if the same assembly is scanned a second time.
                        assetLoaders.Add(attrib.fileEnding.ToLower(), Activator.CreateInstance(type) as IAssetLoader);
                    }
                }
            }
        }

        public static int GetLoadOrder(string file)
        {
            Initialize();
            // For example, "icon.PNG" becomes "PNG" and is looked up as "png". With an unknown
            // extension the loader is null and the default order is returned.
            var loader = GetLoaderFor(System.IO.Path.GetExtension(file).Replace(".", string.Empty));
            if (loader == null)
            {
                return 0;
            }
            var loaderType = loader.GetType();
            var componentModelAttrib = ReflectionHelper.GetAttribute(loaderType, typeof(AssetLoaderAttribute), false) as AssetLoaderAttribute;
            // The attribute is always present here, because only attributed types are ever
            // registered; a loader without an explicit order gets 0.
            return componentModelAttrib.order;
        }
        public static IAssetLoader GetLoaderFor(string fileEnding)
        {
            Initialize();
            IAssetLoader loader = null;
            // Keys are lowercased on both sides and carry no leading dot, which is why
            // GetLoadOrder strips the dot from the extension first.
            if (assetLoaders.TryGetValue(fileEnding.ToLower(), out loader))
            {
                return loader;
            }
            return null;
        }
    }
}
