/*
 * Parses an .svg file's text with the importer's settings and names the asset after the file
 * without its extension; for example, map.svg becomes map.
 */
using System.Collections.Generic;
 using System.IO;
 using UnityEngine;

 namespace ProjectAutomata
{
    [AssetLoader(fileEnding = "svg")]
    public class SVGAssetLoader : IAssetLoader
    {
        public void Load(string file, List<UnityEngine.Object> loadedAssets)
        {
            SVGImporter.SVGAsset svg = SVGImporter.SVGAsset.Load(File.ReadAllText(file), SVGImporter.SVGImporterSettings.Get);
            svg.name = System.IO.Path.GetFileNameWithoutExtension(file);
            loadedAssets.Add(svg);
        }
    }
}
