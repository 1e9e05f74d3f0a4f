/*
 * Handles .lang files at order 1000 by passing the path to ImportedLanguage.FromFile and adding
 * its result.
 */
using System.Collections.Generic;
 using Newtonsoft.Json;


 namespace ProjectAutomata
{
    [AssetLoader(fileEnding = "lang", order = 1000)]
    public class ImportedLanguageLoader : IAssetLoader
    {
        public void Load(string file, List<UnityEngine.Object> loadedAssets)
        {
            loadedAssets.Add(ImportedLanguage.FromFile(file));
        }
    }
}
