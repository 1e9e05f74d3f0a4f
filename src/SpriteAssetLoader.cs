/*
 * Builds a Sprite from JSON naming a texture, a rectangle given as position and size, and a pivot,
 * and names it after the file.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding = "sprite", order = 1000)]
    public class SpriteAssetLoader : IAssetLoader
    {
        public void Load(string file, List<UnityEngine.Object> loadedAssets)
        {
            var json = File.ReadAllText(file);
            var model = JsonConvert.DeserializeObject<SpriteAssetModel>(json);
            // The texture is looked up by name in the mod loader's assets, so it must already be
            // loaded; this loader's order 1000 is above the default 0 of the png and jpg loaders.
            var result = Sprite.Create(
                ModLoader.instance.assets.GetObject<Texture2D>(model.textureName),
                new Rect(model.rectPos, model.rectSize),
                model.pivot);
            result.name = System.IO.Path.GetFileNameWithoutExtension(file);
            loadedAssets.Add(result);
        }

        private class SpriteAssetModel
        {
            public string textureName;
            public Vector2 rectPos;
            public Vector2 rectSize;
            public Vector2 pivot;
        }
    }
}
