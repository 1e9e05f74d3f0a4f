/*
 * Difficulty panel that stores each option's index in PlayerPrefs, computes the combined score
 * modifier and keeps a preset dropdown in step with the individual options. ImportPresetValues
 * builds a table from Preset and PresetValue assets. Each frame, Update reads the preset dropdown
 * and applies a newly chosen preset; otherwise it drops back to the last preset when an option no
 * longer matches the chosen one. GetDifficultyParameters applies a preset and packs the resulting
 * values for a new game. A visible option with id "preset" must exist, since Update looks it up
 * directly.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    public class DifficultyOptionsUI : ConfigurableOptionsUI<DifficultyOption>
    {
        public TextMeshProUGUI scoreModifierText;
        int                    _currentPreset = -1;
        /// <summary>
        /// Holds one entry per Preset in sorted order, mapping each option to its value index. The
        /// preset dropdown's index selects an entry, so both must use the same ordering.
        /// </summary>
        List<KeyValuePair<Preset, Dictionary<DifficultyOption, int>>> _presetValues = new List<KeyValuePair<Preset,
            Dictionary<DifficultyOption, int>>>();
        int preset
        {
            // Stored like any other option, under the "preset" id.
            get => ReadOption("preset");
            set => WriteOption("preset", value);
        }
        /// <summary>
        /// Each property reads its option's current pref index and converts it; unset or unreadable
        /// values come back as default.
        /// </summary>
        public float startingLoan => Get<float>("startingLoan");
        public float prices       => Get<float>("prices");
        public bool  infiniteResources => Get<bool>("infiniteResources");
        public int resourceFrequency => Get<int>("resourceFrequency");
        public WorldEventDifficultyValue eventDifficulty => Get<WorldEventDifficultyValue>("eventDifficulty");
        public float upkeep   => Get<float>("upkeep");
        public float dispatch => Get<float>("dispatch");
        public bool  terraforming      => Get<bool>("terraforming");
        public PollutionIntensity pollutionIntensity => Get<PollutionIntensity>("pollutionIntensity");
        public bool               traffic        => Get<bool>("traffic");
        public bool               easyChains     => Get<bool>("easyChains");
        public int                currentPreset  => _currentPreset;
        /// <summary>
        /// Floor for ComputeScoreModifier, so the score never reaches zero or below.
        /// </summary>
        public float minScore = 0.05f;

        public override void Bootstrap()
        {
            // The preset table is rebuilt before the base class builds the controls.
            ImportPresetValues();
            base.Bootstrap();
        }

        protected override void InitializeOption(DifficultyOption option)
        {
            // Dynamic options fill their valueNames here, before the base method hands those names
            // to the enum control.
            if (option is IDynamicDifficultyOption dynamicOption)
                dynamicOption.Initialize();
            base.InitializeOption(option);
        }

        void ImportPresetValues()
        {
            _presetValues.Clear();
            var presetValues = GameData.instance.GetAssets<PresetValue>();
            var presets = GameData.instance.GetAssets<Preset>();
            // Preset.CompareTo orders by descending uiOrder, the same order
            // DynamicDifficultyOptionPreset uses for its value names.
            presets.Sort();
            foreach (var pr in presets)
            {
                var dict = new Dictionary<DifficultyOption, int>();
                foreach (var presetValue in presetValues)
                    if (presetValue.preset == pr)
                        dict[presetValue.option] = presetValue.valueIndex;
                _presetValues.Add(new KeyValuePair<Preset, Dictionary<DifficultyOption, int>>(pr, dict));
            }

            // Both lists go back to the pool once the table is built and are not kept.
            ListPool<PresetValue>.Return(presetValues);
            ListPool<Preset>.Return(presets);
        }

        protected override OptionUI CreateOption(DifficultyOption option)
        {
            var opUI = Create<EnumOptionUI>(OptionType.Enum);
            if (opUI is DifficultyEnumOptionUI ui)
            {
                // Only the difficulty-specific control can show per-value score modifiers.
                ui.SetScoreModifiers(option.scoreModifiers);
            }

            return opUI;
        }

        protected override int GetInitialValue(DifficultyOption option)
        {
            // Returns the option's currently stored index, which is -1 when none is stored.
            return ReadOption(option);
        }

        protected override OptionDescriptionModel GetDescription(DifficultyOption option)
        {
            // Any option that changes the score shows the warning in its description.
            var scoreWarning = option.scoreModifiers.Length > 0;
            return new DifficultyOptionDescriptionModel(option.displayName, option.description, scoreWarning);
        }

        public float ComputeScoreModifier()
        {
            // Starts at 100% and adds each visible option's modifier for its selected index.
            // Example: modifiers -0.2 and +0.1 give 0.9, while modifiers summing to -1.1 give
            // -0.1, which the floor raises to 0.05.
            var score = 1f;
            foreach (var option in optionList)
            {
                if (option.hidden || option.scoreModifiers.Length == 0)
                    continue;

                if (!(_idToUi[option.id].Value is EnumOptionUI difficultyUI))
                    continue;

                var value = difficultyUI.selectionControl.value;
                try
                {
                    // A selection outside scoreModifiers adds nothing.
                    score += option.scoreModifiers[value];
                }
                catch
                {
                }
            }

            return Mathf.Max(minScore, score);
        }

        void ApplyPreset(int presetIndex = -1)
        {
            // An out-of-range index, including the default -1, falls back to the current preset.
            if (presetIndex < 0 || presetIndex >= _presetValues.Count)
                presetIndex = _currentPreset;
            var preset = _presetValues[presetIndex];

            // A preset with no values leaves every option untouched and skips the sync.
            if (preset.Value.Count <= 0)
                return;

            // Negative value indexes in a preset leave that option's stored value as it is.
            foreach (var difficultyOption in optionList)
                if (presetIndex < _presetValues.Count
                 && preset.Value.TryGetValue(difficultyOption, out var valueIndex)
                 && valueIndex >= 0)
                    WriteOption(difficultyOption, valueIndex);
            // Runs once, after all prefs are written.
            SyncLogicToUI();
        }

        /// <summary>
        /// Checks every option the current preset defines against its control's selection; options
        /// without a control are skipped. The first mismatch switches the stored preset and the
        /// preset dropdown to the last entry of the table.
        /// </summary>
        void ValidatePreset()
        {
            foreach (var option in optionList)
            {
                if (_currentPreset >= 0 && _currentPreset < _presetValues.Count)
                {
                    var currentPreset = _presetValues[_currentPreset];
                    if (currentPreset.Value.TryGetValue(option, out var presetIndex))
                    {
                        if (!_idToUi.TryGetValue(option.id, out var optionUi))
                            continue;
                        if (optionUi.Value is EnumOptionUI optionEnumUI)
                        {
                            var value = optionEnumUI.selectionControl.value;
                            if (value != presetIndex)
                            {
                                // invalid configuration
                                this.preset = _presetValues.Count - 1;
                                this.preset = _presetValues.Count - 1;
                                var presetEnumUI =
                                    (EnumOptionUI) _idToUi["preset"].Value;
                                // On the next Update the dropdown's new index differs from
                                // _currentPreset, so that entry becomes current and ApplyPreset
                                // runs for it; a preset with no values leaves the options as they
                                // are.
                                presetEnumUI.selectionControl.value = this.preset;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each frame this refreshes the total score text, mirrors the preset dropdown into
        /// PlayerPrefs and reacts to a change.
        /// </summary>
        void Update()
        {
            if (scoreModifierText)
                scoreModifierText.text = $"{ComputeScoreModifier() * 100:0.#}%";

            var presetUI = _idToUi["preset"].Value as EnumOptionUI;
            if (presetUI)
            {
                preset = presetUI.selectionControl.value;
                if (_currentPreset != preset)
                {
                    _currentPreset = preset;
                    ApplyPreset();
                    // Returning skips ValidatePreset in the frame a preset is applied.
                    return;
                }
            }

            ValidatePreset();
        }

        public DifficultyParameters GetDifficultyParameters(int presetIndex)
        {
            // Applying the preset first writes its indexes to PlayerPrefs, which the properties
            // below then read.
            ApplyPreset(presetIndex);
			var parameters = new DifficultyParameters();
			parameters.dispatch = dispatch;
			parameters.eventChanceModifier = eventDifficulty.chanceModifier;
			parameters.eventDifficulty = eventDifficulty.effect;
			parameters.infiniteResources = infiniteResources;
			parameters.loan = startingLoan;
			parameters.pollutionFalloff = pollutionIntensity.falloff;
			parameters.pollutionIntensity = pollutionIntensity.intensity;
			parameters.prices = prices;
			parameters.resourceDifficultyIndex = resourceFrequency;
			parameters.scoreModifier = ComputeScoreModifier();
			// Help flags are always on here.
			parameters.showHelpButtons = true;
			parameters.spawnHelp = true;
			parameters.terraforming = terraforming;
			parameters.traffic = traffic;
			parameters.upkeep = upkeep;
			parameters.easyChains = easyChains;
			return parameters;
		}
    }
}
