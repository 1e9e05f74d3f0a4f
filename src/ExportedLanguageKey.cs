namespace ProjectAutomata
{
    /// <summary>
    /// One row of an exported translation sheet: key, text and the maximum allowed length, where 0
    /// or less means no limit.
    /// </summary>
    public class ExportedLanguageKey
    {
        /************************************** Public members *************************************/

        public string key;
        public string value;
        public int length;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectAutomata.ExportedLanguageKey"/> class.
        /// </summary>
        public ExportedLanguageKey()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectAutomata.ExportedLanguageKey"/> class.
        /// </summary>
        public ExportedLanguageKey(string key, string value, int length)
        {
            this.key = key;
            this.value = value;
            this.length = length;
        }

        /// <summary>
        /// The length is dropped here; only key and text go into language data.
        /// </summary>
        public LanguageData.LanguageKey ToLanguageKey()
        {
            return new LanguageData.LanguageKey(key, value);
        }
    }
}
