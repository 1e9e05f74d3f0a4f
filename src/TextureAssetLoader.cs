/*
 * Two loaders, for .jpg and .png, each decode an image file into a Texture2D named after the file
 * without its extension.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{

    [AssetLoader(fileEnding = "jpg")]
    public class TextureJpgAssetLoader : IAssetLoader
    {
        public void Load(string file, List<UnityEngine.Object> loadedAssets)
        {
            // The 0 by 0 size is only a starting point; LoadImage resizes the texture to the
            // decoded image.
            Texture2D result = new Texture2D(0, 0);
            Load(file, result);
            result.name = System.IO.Path.GetFileNameWithoutExtension(file);
            loadedAssets.Add(result);
        }
        
        /// <summary>
        /// Lets a caller decode a file into a texture it already owns instead of creating a new
        /// one.
        /// </summary>
        public void Load(string file, Texture2D into)
        {
            into.LoadImage(File.ReadAllBytes(file));
        }
    }

    [AssetLoader(fileEnding = "png")]
    public class TexturePNGAssetLoader : IAssetLoader
    {
        public void Load(string file, List<UnityEngine.Object> loadedAssets)
        {
            Texture2D result = new Texture2D(0, 0);
            Load(file, result);
            result.name = System.IO.Path.GetFileNameWithoutExtension(file);
            loadedAssets.Add(result);
        }
        
        public void Load(string file, Texture2D into)
        {
            into.LoadImage(File.ReadAllBytes(file));
        }
    }
}
