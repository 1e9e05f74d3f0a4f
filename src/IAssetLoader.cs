using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for classes able to load files.
    /// </summary>
    public interface IAssetLoader
    {
        /// <summary>
        /// Load the given file.
        /// </summary>
        /// <param name="file">The file name to be loaded.</param>
        /// <param name="loadedAssets">List of assets loaded. Each implementation should add built asset objects to the given list.</param>
        void Load(string file, List<Object> loadedAssets);
    }
}
