/*
 * Links a language data asset to its Language by name and copies the key table from the imported
 * language object named by data.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(LanguageData))]
    public class CCLanguageDataModel : CCSingleSOModel<LanguageData>
    {
        public string language;
        public string data;

        public override void LoadData()
        {
            obj.language = GameData.instance.GetAsset<Language>(language);
            obj.keys = ModLoader.instance.assets.GetObject<ImportedLanguage>(data).keys;
        }
    }
}
