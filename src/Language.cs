/*
 * Defines the assets behind localized text: a language identified by keycode, data assets holding
 * key/value pairs tagged with their language, and an importer that builds a key list from a
 * tab-separated text file. I18n merges every LanguageData whose language matches the one being
 * loaded, so one language's strings can be split across several assets.
 */
using UnityEngine;

namespace ProjectAutomata
{
    // A game language.
    [CreateAssetMenu(fileName = "Language", menuName = "Rise of Industry/I18n/Language")]
    public class Language : ScriptableObject
    {
        [NonLocalizedField]
        public string keycode;

        [NonLocalizedField]
        public string displayName;
    }

    // Stores the keys for a specific language.
    [CreateAssetMenu(fileName = "LanguageData", menuName = "Rise of Industry/I18n/Language Data")]
    public class LanguageData : ScriptableObject
    {
        /************************************** Public members *************************************/

        public Language language;
        /// <summary>
        /// Duplicate keys are allowed; the loader keeps whichever value comes last.
        /// </summary>
        public LanguageKey[] keys;

        /********************************************* Data ********************************************/

        // A data key.
        [System.Serializable]
        public struct LanguageKey
        {
            public string key;

            [TextArea]
            public string value;

            /********************************** Public constructors ********************************/

            public LanguageKey(string key, string value)
            {
                this.key = key;
                this.value = value;
            }
        }

        /************************************* MonoBehaviour logic *********************************/

        [ContextMenu("Debug.Log word count")]
        private void DebugWordCount()
        {
            // Words are counted by splitting on spaces and line breaks and dropping empty pieces,
            // so "Build  a\nroad" counts 3 words. Characters are each value's trimmed length with
            // inner whitespace kept, which gives 13 for the same text.
            int wordCount = 0;
            int charCount = 0;

            char[] spaceChars = new char[]{
                ' ', // regular space
                '\r', '\n', // line breaks
            };

           foreach (LanguageKey key in keys)
            {
                wordCount += key.value.Split(spaceChars, System.StringSplitOptions.RemoveEmptyEntries).Length;
                charCount += key.value.Trim().Length;
            }

            Debug.LogFormat("Word count: {0} character count: {1}", wordCount, charCount);
        }

        /********************************** Project-specific logic *********************************/

        [ContextMenu("Export")]
        private void Export()
        {
        }
    }

    public class ImportedLanguage : ScriptableObject
    {
        /************************************** Public members *************************************/

        public LanguageData.LanguageKey[] keys;

        /********************************** Project-specific logic *********************************/

        public static ImportedLanguage FromFile(string path)
        {
            // Read the keys.
            System.Collections.Generic.List<LanguageData.LanguageKey> keyList = new System.Collections.Generic.List<LanguageData.LanguageKey>();
            string[] lines = System.IO.File.ReadAllLines(path);
            foreach (string line in lines)
            {
                // Blank lines and lines without a tab are skipped.
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }

                string[] subs = line.Split('\t');
                if (subs.Length < 2)
                {
                    continue;
                }

                // The first column is the key and the last is the value, so middle columns are
                // ignored: "ui.ok\t10\tOK" yields key ui.ok and value OK.
                string key = subs[0];
                string value = subs[subs.Length - 1];
                // Escaped \n pairs in the file become real line breaks.
                value = value.Replace("\\n", "\n");
                keyList.Add(new LanguageData.LanguageKey(key, value));
            }

            // Create a new instance of the language.
            ImportedLanguage lang = CreateInstance<ImportedLanguage>();
            // The asset is named after the file, so a path ending in fr-FR.txt gives fr-FR; the
            // instance exists only in memory.
            lang.name = System.IO.Path.GetFileNameWithoutExtension(path);
            lang.keys = keyList.ToArray();

            return lang;
        }
    }
}
