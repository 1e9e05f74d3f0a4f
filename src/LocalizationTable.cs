using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    // A table of localization entries.
    public abstract class LocalizationTable : MonoBehaviour
    {
        /********************************* Private serialized fields *******************************/

        private LazyComponentRef<LocalizationLengthPatternTable> _maxLengthTable;

        /// <summary>
        /// When set, the first table of this type persists across scenes, and later copies destroy
        /// their own GameObject.
        /// </summary>
        [SerializeField]
        private bool _dontDestroyOnLoad = false;

        /// <summary>
        /// Resolved lazily from this object; may be null, in which case exported lengths are 0.
        /// </summary>
        protected LocalizationLengthPatternTable maxLengthTable => _maxLengthTable.Get(this);

        private List<ILocalizer> _localizers;

        /*************************************** Inner methods *************************************/

        protected abstract void DoLocalize();
        protected abstract IEnumerable<LocalizationTableEntry> GetExportedEntries();

        /// <summary>
        /// Builds the list once; later calls keep the first list.
        /// </summary>
        protected virtual void InitializeLocalizers()
        {
            if (_localizers != null)
            {
                return;
            }

            _localizers = new List<ILocalizer>();
            AddLocalizers(_localizers);

            // Sorted from highest to lowest priority; for equal priority, List.Sort is unstable,
            // so the order of AddLocalizers isn't guaranteed.
            _localizers.Sort((x, y) => Localizer.GetPriority(y) - Localizer.GetPriority(x));
        }

        protected virtual void AddLocalizers(List<ILocalizer> localizers)
        {
            localizers.Add(new MainMenuDialogsLocalizer());
            localizers.Add(new MainMenuOptionsLocalizer());
            localizers.Add(new ParameterizedBindingLocalizer());
            localizers.Add(new ParameterizedTooltipLocalizer());
            localizers.Add(new TextMeshProLocalizer());
            localizers.Add(new TooltipLocalizer());
            localizers.Add(new MonoBehaviourGenericLocalizer());
            localizers.Add(new WorldEventManagerViewModelLocalizer());
          localizers.Add(new BudgetTimelineViewModelLocalizer());
        }

        /// <summary>
        /// Returns the first localizer, in priority order, that accepts the object, or null.
        /// </summary>
        protected virtual ILocalizer GetLocalizerFor(object obj)
        {
            // Don't allow null.
            if (obj == null)
            {
                return null;
            }

            // Unity null check.
            UnityEngine.Object unityObj = obj as UnityEngine.Object;
            // Destroyed Unity objects aren't C# null but compare equal to null through Unity's
            // operator, so they are caught here.
            if (!ReferenceEquals(unityObj, null) && !unityObj)
            {
                return null;
            }

            foreach (ILocalizer localizer in _localizers)
            {
                if (localizer.CanLocalize(obj))
                {
                    return localizer;
                }
            }

            return null;
        }

        /********************************* MonoBehaviour messages **********************************/

        private void Awake()
        {
            if (!_dontDestroyOnLoad)
            {
                return;
            }

            if (FindObjectsOfType(GetType()).Length > 1)
            {
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            // Subscribes before the first Localize so a later language change re-localizes this
            // table.
            I18n.instance.languageChanged += OnLanguageChanged;
            Localize();
        }

        private void OnDestroy()
        {
            if (I18n.instance)
            {
                I18n.instance.languageChanged -= OnLanguageChanged;
            }
        }

        private void OnLanguageChanged(Language language)
        {
            Localize();
        }

        /************************************** Public methods *************************************/

        // Localize the table.
        public virtual void Localize()
        {
            InitializeLocalizers();
            DoLocalize();
        }

        /************************************* Project-specific methods ***************************/

        [ContextMenu("Export")]
        protected void Export()
        {
        }

        private static void WriteToAndOpenFile(string path, List<ExportedLanguageKey> keys, System.IO.FileMode mode)
        {
            // Export the keys to the file.
            using (System.IO.FileStream fileStream = System.IO.File.Open(path, mode))
            {
                // Seek and go!
                fileStream.Seek(0, System.IO.SeekOrigin.End);

                using (System.IO.StreamWriter stream = new System.IO.StreamWriter(fileStream))
                {
                    foreach (ExportedLanguageKey key in keys)
                    {
                        // Rows with no text are left out of the sheet.
                        if (string.IsNullOrEmpty(key.value))
                        {
                            continue;
                        }

                        string safeLength = string.Empty;
                        // No limit is written as "Infinity"; reading treats text that won't parse
                        // as length 0, which means no limit again.
                        if (key.length <= 0)
                        {
                            // Use a distinct Excel value.
                            safeLength = "Infinity";
                        }
                        else
                        {
                            safeLength = key.length.ToString();
                        }

                        stream.Write(key.key);
                        stream.Write('\t');
                        stream.Write(safeLength);
                        stream.Write('\t');
                        // The value is written as is, so tabs or real line breaks in it would
                        // break the row format unless cleaned up first.
                        stream.Write(key.value);
                        stream.WriteLine();
                    }
                }
            }
            // Opens the file with the operating system's default program after the writer is
            // closed.
            System.Diagnostics.Process.Start(path);
        }

        // Obtains all the exported keys.
        public List<ExportedLanguageKey> GetExportedKeys()
        {
            InitializeLocalizers();

            // The list comes from a pool and is handed to the caller, so whoever receives it
            // decides when it goes back.
            List<ExportedLanguageKey> keys = ListPool<ExportedLanguageKey>.Get();
            HashSet<string> uniqueKeySet = HashSetPool<string>.Get();

            foreach (LocalizationTableEntry entry in GetExportedEntries())
            {
                ILocalizer localizer = GetLocalizerFor(entry.target);
                if (localizer == null)
                {
                    continue;
                }

                var tempKeyList = ListPool<LanguageData.LanguageKey>.Get();
                localizer.Export(entry.target, entry.key, tempKeyList);
                
                foreach (LanguageData.LanguageKey exported in tempKeyList)
                {
                    if (string.IsNullOrEmpty(exported.value))
                    {
                        continue;
                    }

                    // The first exported text for a key wins; later duplicates are dropped
                    // silently.
                    if (uniqueKeySet.Contains(exported.key))
                    {
                        continue;
                    }
                    
                    // The length is 0 when there's no length table or no pattern matches.
                    keys.Add(new ExportedLanguageKey(exported.key, exported.value, maxLengthTable?.GetLength(exported.key) ?? 0));
                    uniqueKeySet.Add(exported.key);
                }

                ListPool<LanguageData.LanguageKey>.Return(tempKeyList);
            }

            HashSetPool<string>.Return(uniqueKeySet);
            return keys;
        }

        // Make sure the new exported file has all the keys of the old exported file and doesn't remove old keys. This is to prevent issues if GDM ever starts to use MULTIPLE loc tables.
        private static void MergeWithExistingFile(string path, List<ExportedLanguageKey> keysToMerge, List<ExportedLanguageKey> allKeys, List<ExportedLanguageKey> changedKeys, List<ExportedLanguageKey> newKeys)
        {
            // Read the existing file into a list.
            List<ExportedLanguageKey> existingKeys = new List<ExportedLanguageKey>();
            if (System.IO.File.Exists(path))
            {
                ReadExistingFile(path, existingKeys);
            }

            // Transform the keys to merge into a dictionary.
            Dictionary<string, ExportedLanguageKey> keysToMergeByKey = new Dictionary<string, ExportedLanguageKey>();
            foreach (ExportedLanguageKey key in keysToMerge)
            {
                // For duplicate keys in the input, the last one wins in this lookup.
                keysToMergeByKey[key.key] = key;
            }

            // Compare both keys and mark any keys which have changed.
            foreach (ExportedLanguageKey existingKey in existingKeys)
            {
                // We need to cleanup the existing keys which might have been created with the old code.
                existingKey.value = LocalizationUtility.CleanUpText(existingKey.value);

                if (keysToMergeByKey.TryGetValue(existingKey.key, out ExportedLanguageKey newText))
                {
                    // Remove the key from the list of new keys because it's not a new key.
                    keysToMerge.Remove(newText);

                    // We need to check if the texts between the two keys are the same. Remember to trim the strings so we don't have case for just trailing space changes.
                    bool languageChanged = !string.Equals(newText.value.Trim(), existingKey.value.Trim(), StringComparison.InvariantCultureIgnoreCase);
                    if (languageChanged)
                    {
                        // We need to mark the key as changed.
                        changedKeys.Add(newText);
                    }

                    allKeys.Add(newText);
                }
                else
                {
                    // Okay so this key on the other table was not found. That's bad! That means we need to put it back in. This might mean we failed to export a key, so we need to validate our logic.
                    allKeys.Add(existingKey);
                }
            }

            // The last step is we need to add any new keys.
            foreach (ExportedLanguageKey newKey in keysToMerge)
            {
                newKeys.Add(newKey);
                allKeys.Add(newKey);
            }
        }

        // Reads an existing file.
        private static void ReadExistingFile(string path, List<ExportedLanguageKey> keys)
        {
            string[] lines = System.IO.File.ReadAllLines(path);

            foreach(string line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }

                try
                {
                    ExportedLanguageKey key = new ExportedLanguageKey();
                    string[] subs = line.Split('\t');

                    // Read the key
                    key.key = subs[0];

                    // Read the character count
                    // For some reason Excel uses Infinity rather than -1 if this were typed by hand. In that case, we can't parse it as an int, so we'll just leave it as zero.
                    int.TryParse(subs[1], out key.length);

                    // Read the value
                    key.value = subs[2].Replace("\\n","\n");

                    keys.Add(key);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Exception while parsing line: \"{0}\".", line);
                    Debug.LogException(e);
                }
            }
        }
    }

    [System.Serializable]
    public class LocalizationTableEntry
    {
        public string key;
        public UnityEngine.Object target;

        public LocalizationTableEntry(string key, UnityEngine.Object target)
        {
            this.key = key;
            this.target = target;
        }
    }
}
