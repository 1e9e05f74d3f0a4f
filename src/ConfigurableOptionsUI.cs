/*
 * Builds a generic settings panel from option assets. Each option's chosen value index is stored
 * in PlayerPrefs, and typed values are read back from the asset by that index. Bootstrap loads and
 * filters the assets, then InitializeOption creates one control per visible option and binds it to
 * the stored pref, so the control and PlayerPrefs share the same state. Subclasses supply the
 * control type, the starting value and the description through the three abstract methods.
 * Bootstrap must run before any lookup through _idToUi.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
    public abstract class ConfigurableOptionsUI<TOption> : OptionsUI
        where TOption : NewGameOption
    {
        [GameDataObjectProperty(typeof(GameMode))] public GameMode gameMode;
        public string            optionsType;

        /// <summary>
        /// Maps option id to the asset and its control. Only non-hidden options get an entry, so
        /// indexing with a hidden id throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, KeyValuePair<TOption, OptionUI>> _idToUi;
        /// <summary>
        /// Holds every option for the current game mode, hidden ones included, so Get can still
        /// read hidden values.
        /// </summary>
        protected List<TOption>                                       optionList = new List<TOption>();

        public IEnumerable<TOption> GetOptions()
        {
            return optionList;
        }

        public override void Bootstrap()
        {
            optionList.Clear();
            GameData.instance.GetAssets(optionList);
            // Keeps only options whose includedModes lists this panel's gameMode.
            optionList.RemoveAll(o => !o.includedModes.Contains(gameMode));
            // Ascending uiOrdering fixes the order in which controls are created and added.
            // Options with equal uiOrdering have no guaranteed order.
            optionList.Sort((lhs, rhs) => lhs.uiOrdering.CompareTo(rhs.uiOrdering));
            _idToUi = new Dictionary<string, KeyValuePair<TOption, OptionUI>>();
            foreach (var option in optionList)
                if (!option.hidden)
                    InitializeOption(option);
        }

        protected virtual void InitializeOption(TOption option)
        {
            // ReadOption returns -1 when no pref exists, so only unset options receive the
            // subclass's initial value.
            if (ReadOption(option) < 0)
                WriteOption(option, GetInitialValue(option));

            var ui       = CreateOption(option);
            var enumOpUi = ui as EnumOptionUI;
            // The control reads and writes PlayerPrefs through these closures rather than holding
            // its own copy of the value.
            ui.Initialize(
                          () => ReadOption(option),
                          value => WriteOption(option, (int) value),
                          option.displayName
                         );
            // Uses Unity's object truth test, so only enum controls receive the option's value
            // names as their entries.
            if (enumOpUi)
                enumOpUi.SetEnumValues(option.valueNames);
            RegisterDescription(ui, GetDescription(option));
            options.Add(ui);

            _idToUi[option.id] = new KeyValuePair<TOption, OptionUI>(option, ui);
        }

        protected int ReadOption(string optionId)
        {
            // -1 is the marker for a pref that was never written, and InitializeOption relies on
            // it.
            return PlayerPrefs.GetInt(GetOptionPrefKey(optionId), -1);
        }

        protected int ReadOption(TOption option)
        {
            return ReadOption(option.id);
        }

        protected void WriteOption(string optionId, int value)
        {
            PlayerPrefs.SetInt(GetOptionPrefKey(optionId), value);
        }

        protected void WriteOption(TOption option, int value)
        {
            WriteOption(option.id, value);
        }

        protected T Get<T>(string optionId)
        {
            try
            {
                // Any exception while converting, such as an index outside the option's values
                // array, is logged and turned into default(T).
                return GetOptionValue<T>(optionId, ReadOption(optionId));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return default(T);
            }
        }

        protected string[] GetValueNames(string optionId)
        {
            // First throws InvalidOperationException when no option has that id.
            return optionList.First(o => o.id == optionId).valueNames;
        }

        protected virtual T GetOptionValue<T>(string optionId, int index)
        {
            var opt  = optionList.FirstOrDefault(o => o.id == optionId);
            var type = typeof(T);
            if (type.IsEnum)
            {
                // For enum types, an option that yields ints has its int reinterpreted as T
                // through boxing.
                var casted = opt as INewGameOption<int>;
                if (casted != null)
                    return (T) (object) casted.GetValue(index);
            }

            var castedOption = opt as INewGameOption<T>;
            // Also reached when the id matches no option, since the as-cast of null gives null.
            if (castedOption == null)
            {
                Debug.LogError($"Could not find option with id: {optionId}");
                return default(T);
            }

            return castedOption.GetValue(index);
        }

        string GetOptionPrefKey(string optionId)
        {
            // Example: optionsType "difficulty" and id "prices" give the key "difficulty_prices".
            return string.Format("{0}_{1}", optionsType, optionId);
        }

        public int GetOptionSelection(string optionId)
        {
            var op = _idToUi[optionId].Value;
            // Non-enum controls report 0.
            if (op is EnumOptionUI ui)
                return ui.selectionControl.value;
            return 0;
        }

        public IEnumerable<KeyValuePair<string, int>> GetOptionSelections()
        {
            // Reports id and selected index pairs, only for options marked saved that are shown
            // with an enum control.
            return _idToUi.Where(o => o.Value.Key.saved && o.Value.Value is EnumOptionUI)
                          .Select(o => new KeyValuePair<string, int>(o.Key, ((EnumOptionUI) o.Value.Value).GetValue()));
        }

        protected abstract OptionUI CreateOption(TOption option);

        protected abstract int GetInitialValue(TOption option);

        protected abstract OptionDescriptionModel GetDescription(TOption option);
    }
}
