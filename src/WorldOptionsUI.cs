/*
 * Builds the world settings panel from WorldOption assets and exposes the chosen values as typed
 * properties. Dynamic options take their choices from game data assets of a type found by name.
 * They are listed as enum entries using each asset's name field or object name. The heightmap
 * option becomes an action toggle that records whether selection is open and adds or removes its
 * description as the panel's default. Every other option becomes an enum list starting at the
 * asset's initial index.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class WorldOptionsUI : ConfigurableOptionsUI<WorldOption>
    {
        public GeneralLocalizations generalLocalizations;
        public ToggleGroup activeActionsToggleGroup;
        public string heightmap;
        public int waterLevel;
        public bool heightmapSelectionOpen;

        public DriveLaneSide roadOrientation => Get<DriveLaneSide>("roadOrientation");

        public SettlementNameList settlementNames =>
            GetDynamic<SettlementNameList>("townNameGenerator");

        /// <summary>
        /// Zero when the aiPlayers option is missing; otherwise the generator's count for the
        /// current map size.
        /// </summary>
        public int aiNumber => GetDynamic<AINumberGenerator>("aiPlayers")?.GetAICount(mapSize) ?? 0;

        public GameObject composition =>
            GetOptionValue<GameObject>("composition", 0);

        public int mapSize => Get<int>("mapSize");

        /// <summary>
        /// Both pass the mapSize option's current reading as the lookup, tying these values to the
        /// map size choice.
        /// </summary>
        public float mapSizePollutionIntensity => GetOptionValue<float>("mapSizePollutionIntensity", ReadOption("mapSize"));
        public bool staticBatching => GetOptionValue<bool>("staticBatching", ReadOption("mapSize"));

        [Obsolete("River count is now based on map size in world composition")]
        public int rivers => Get<int>("rivers");
        public float regionSize => 1f;


        protected override void InitializeOption(WorldOption option)
        {
            base.InitializeOption(option);

            if (option is DynamicWorldOption dynamicOption)
            {
                var type = ReflectionHelper.GetTypeFast(dynamicOption.typeFullName);

                if (type == null)
                {
                    Debug.LogError(
                        $"Cannot find dynamic option type '{dynamicOption.typeFullName}'.");
                    return;
                }

                // The assets stored here are the list GetDynamic later indexes by the selected
                // entry, so names and assets share order.
                dynamicOption.SetAssets(GameData.instance.GetAssetsRO(type));

                // When the field is missing or holds null, the asset's object name is shown
                // instead.
                var nameField = type.GetField(dynamicOption.nameField);

                var stringValues = dynamicOption.assets
                    .Select(x => nameField?.GetValue(x) ?? x.name)
                    .Cast<string>()
                    .ToArray();

                var uiTyped = _idToUi[dynamicOption.id].Value as EnumOptionUI;
                uiTyped.SetEnumValues(stringValues);
            }
            else if (option is WorldOptionHeightmap)
            {
                var optionUi = _idToUi[option.id].Value as ActionOptionUI;
                optionUi.Initialize(
                    getter: () => heightmapSelectionOpen,
                    setter: v =>
                    {
                        // Opening makes this option's description the fallback shown when no model
                        // is given; closing removes that fallback.
                        heightmapSelectionOpen = (bool)v;

                        if ((bool)v)
                            descriptionController.AddDescriptionDefault(descriptions[optionUi]);
                        else
                            descriptionController.RemoveDescriptionDefault(descriptions[optionUi]);
                    },
                    title: option.displayName
                );

                optionUi.SetButtonText(generalLocalizations.ui.select);
                optionUi.SetToggleGroup(activeActionsToggleGroup);
            }
            
        }

        protected override OptionUI CreateOption(WorldOption option)
        {
            // The heightmap gets an action button; every other option, dynamic ones included, gets
            // an enum list.
            if (option is WorldOptionHeightmap)
                return Create<ActionOptionUI>(OptionsUI.OptionType.Action);

            return Create<EnumOptionUI>(OptionsUI.OptionType.Enum);
        }

        protected override int GetInitialValue(WorldOption option)
        {
            return option.initialValueIndex;
        }

        protected override OptionDescriptionModel GetDescription(WorldOption option)
        {
            return new WorldOptionDescriptionModel(option.displayName, option.description, option);
        }
        
        public T GetDynamic<T>(string id) where T : UnityEngine.Object
        {
            var opt = optionList.OfType<DynamicWorldOption>().FirstOrDefault(x => x.id == id);

            if (opt == null)
            {
                Debug.LogError($"Cannot find dynamic option '{id}'.");
                return default;
            }

            // The selected index picks from the assets set in InitializeOption, cast to T; a
            // missing option logs an error and returns null.
            return (T)opt.assets[ReadOption(id)];
        }
    }
}
