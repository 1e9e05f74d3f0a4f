/*
 * Copies a language's key code and display name onto its Language asset.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Language))]
    public class CCLanguageModel : CCSingleSOModel<Language>
    {
        public string keycode;
        public string displayName;

        public override void LoadData()
        {
            obj.keycode = keycode;
            obj.displayName = displayName;
        }
    }
}
