/*
 * Copies authored settings into a SettlementNameGenerator asset field by field with no asset
 * resolution. This covers the training names, order, length limits, language, and the lists of
 * forbidden phrases and last words.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(SettlementNameGenerator))]
    public class CCSettlementNameGeneratorModel : CCSingleSOModel<SettlementNameGenerator>
    {
        public string[] trainingNames;
        public int order;
        public int minLength;
        public int hardMaxLength;
        public int softMaxLength;
        public string language;
        public string[] forbiddenPhrases;
        public string[] forbiddenLastWords;

        /// <summary>
        /// No range checks happen here, so minLength, softMaxLength and hardMaxLength reach the
        /// asset exactly as authored.
        /// </summary>
        public override void LoadData()
        {
            obj.trainingNames = trainingNames;
            obj.order = order;
            obj.minLength = minLength;
            obj.hardMaxLength = hardMaxLength;
            obj.softMaxLength = softMaxLength;
            obj.language = language;
            obj.forbiddenPhrases = forbiddenPhrases;
            obj.forbiddenLastWords = forbiddenLastWords;
        }
    }
}
