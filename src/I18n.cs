/*
 * Keeps one lazily created, scene-persistent localization service that resolves keys against the
 * current language, then a fixed en-US fallback, then a caller-supplied default. Loading a
 * language loads the fallback once and rebuilds the current table from every LanguageData asset
 * assigned to that language. It then raises languageChanged followed by lateLanguageChanged, so
 * listeners can refresh in two passes. Lookups made before any explicit load use the first
 * language in game data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    // Handles the game's localization system.
    public class I18n : MonoBehaviour
    {
        /********************************** Private static fields **********************************/

        private const string FALLBACK_LANGUAGE = "lang_en-US";

        /*********************************** Private static fields *********************************/

        private static I18n _instance;
        /// <summary>
        /// Set once the singleton is destroyed and never reset, so the getter then returns null
        /// rather than recreating the object.
        /// </summary>
        private static bool _quittingApp;

        /************************************* Private fields **************************************/

        private List<Language> languages;

        private Language _currentLanguage;
        private Dictionary<string, string> _fallbackKeyValue = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _currentLanguageKeyValue = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /************************************** Public project *************************************/

        // The singleton instance.
        public static I18n instance
        {
            get
            {
                if (_quittingApp)
                {
                    return null;
                }

                // Unity's overloaded check also treats a destroyed instance as missing; the new
                // root is named _I18n_ and survives scene loads.
                if (!_instance)
                {
                    GameObject instanceRoot = new GameObject(string.Format("_{0}_", typeof(I18n).Name));
                    _instance = instanceRoot.AddComponent<I18n>();
                    DontDestroyOnLoad(instanceRoot);
                }

                return _instance;
            }
        }

        // Returns a list of all the languages in the game.
        public static ReadOnlyList<Language> GetLanguages()
        {
            return new ReadOnlyList<Language>(instance.languages);
        }

        // Loads a language.
        public static void LoadLanguage(Language language, bool forceLoadingLanguage = false)
        {
            instance._LoadLanguage(language, forceLoadingLanguage);
        }

        // Retrieves a localized string by key.
        public static string Get(string key, string fallbackValue = null)
        {
            return instance._Get(key, fallbackValue);
        }

        public Language currentLanguage => _currentLanguage;

        public event Action<Language> languageChanged;

        public event Action<Language> lateLanguageChanged;

        public void Awake()
        {
            // Throws when more than one instance exists, such as a copy placed in a scene beside
            // the one the getter creates.
            if (FindObjectsOfType<I18n>().Length > 1)
            {
                throw new InvalidOperationException(string.Format("Duplicated {0} instance found! This object should _NOT_ be added to any scene.", typeof(I18n).Name));
            }

            languages = GameData.instance.GetAssets<Language>();
        }

        private void OnDestroy()
        {
            _quittingApp = true;
            _instance = null;
        }

        private void _LoadLanguage(Language language, bool forceLoadingLanguage = false)
        {
            // Runs before the already-loaded check, so even a skipped reload leaves fallback data
            // in place when the asset exists.
            LoadFallbackLanguage();

            Debug.LogFormat("Loading language: {0}.", language.keycode);

            if (!forceLoadingLanguage && currentLanguage == language)
            {
                Debug.LogFormat("Language {0} already loaded.", language.keycode);
                return;
            }

            _currentLanguage = language;
            LoadLanguageKeyValue(_currentLanguage, _currentLanguageKeyValue);

            languageChanged?.Invoke(_currentLanguage);
            lateLanguageChanged?.Invoke(_currentLanguage);
        }

        private void LoadFallbackLanguage()
        {
            // A non-empty table means the fallback is already loaded; a missing or empty fallback
            // asset is retried on every load.
            if (_fallbackKeyValue.Count > 0)
            {
                return;
            }

            Language fallbackLanguage = GameData.instance.GetAsset<Language>(FALLBACK_LANGUAGE);
            if (!fallbackLanguage)
            {
                Debug.LogError($"Could not load fallback language '{FALLBACK_LANGUAGE}'.");
                return;
            }

            Debug.Log($"Loading fallback language '{FALLBACK_LANGUAGE}'.");
            LoadLanguageKeyValue(fallbackLanguage, _fallbackKeyValue);
        }

        // Copies all language data for a language into the specified dictionary
        private void LoadLanguageKeyValue(Language language, Dictionary<string, string> data)
        {
            data.Clear();
            // Keys from every asset for this language are merged, and a later duplicate key
            // overwrites an earlier one.
            foreach (LanguageData languageData in GameData.instance.GetAssetsRO(typeof(LanguageData)))
            {
                if (languageData.language != language)
                {
                    continue;
                }

                foreach (LanguageData.LanguageKey key in languageData.keys)
                {
                    data[key.key] = key.value;
                }
            }
        }

        private string _Get(string key, string fallbackValue)
        {
            if (!_currentLanguage)
            {
                // Lazily loads the first language in game data; an empty language list throws
                // here.
                _LoadLanguage(languages[0]);
            }

            // Order: current language, then fallback, then fallbackValue, which is null by
            // default.
            if (!_currentLanguageKeyValue.TryGetValue(key, out string result))
            {
                if (!_fallbackKeyValue.TryGetValue(key, out result))
                {
                    result = fallbackValue;
                }
            }

            return result;
        }

        public void EnableStringLengthDebugging(LocalizationLengthPatternTable lengthTable)
        {
            if (!_currentLanguage)
            {
                _LoadLanguage(languages[0]);
            }

            // Written into a copy because the original is being enumerated and cannot change
            // mid-loop.
            Dictionary<string, string> newLanguage = new Dictionary<string, string>(instance._currentLanguageKeyValue);

            foreach (var kv in instance._currentLanguageKeyValue)
            {
                int length;

                if (lengthTable == null || !lengthTable.TryGetLength(kv.Key, out length) || length < 2)
                {
                    length = 2; // set to some reasonable default
                }

                string newValue = string.Format("@{0}@", string.Empty.PadRight(length - 2, 'X'));
                newLanguage[kv.Key] = newValue;
            }

            _currentLanguageKeyValue = newLanguage;
        }
    }
}
