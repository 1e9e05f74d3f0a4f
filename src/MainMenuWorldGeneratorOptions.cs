/*
 * Builds the options of a new-game screen: a fixed set of world settings (composition, seed,
 * starting balance, size, tech tree, difficulty, town industries, regions) followed by options
 * generated by reflection from the selected composition's MonoBehaviour fields marked with
 * WGBehaviourUserFieldAttribute. Each option gets a getter and setter closure over this object, so
 * the chosen settings live in its public fields and in two dictionaries. In expert view each
 * percentage or enum field gets its own control; otherwise fields sharing a presetName are grouped
 * under one preset selector that writes every member field at once. Update polls the composition
 * selector each frame and calls Rebuild when it changes, as ToggleExpertMode does after flipping
 * expertView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// New Game Tab options
    /// </summary>
    public class MainMenuWorldGeneratorOptions : OptionsUI
    {
        /// <summary>
        /// compositionId and difficultyId are indexes into compositions and difficultyNames
        /// respectively, exposed under a Debug header.
        /// </summary>
        [Header("Debug")]
        public int compositionId;
        public int difficultyId;

        public string seed;
        public WorldSize worldSize;
        public bool expertView;
        public bool techTreeEnabled;
        public bool townIndustries;
        public bool regionsEnabled;
        public int startingBalance;
        /// <summary>
        /// Copied into startingBalance in Awake; startingBalance is the value the starting loan
        /// option reads and writes.
        /// </summary>
        public int defaultStartingBalance = 10;
        public bool starterLoanEnabled;

        /// <summary>
        /// compositions and compositionNames are built from the same array in the same order, so
        /// compositionId indexes both.
        /// </summary>
        private GameObject[] compositions;
        private string[] compositionNames;
        private string[] difficultyNames;
        /// <summary>
        /// Kept so Update can poll the composition selector directly.
        /// </summary>
        private EnumOptionUI compositionOption;

        // User Fields and Values
        public Dictionary<WGUserSpecification.BehaviourFieldIdentifier, object> fieldIdentifierValues;
        /// <summary>
        /// Maps each preset group's key attribute to the preset index currently chosen for that
        /// group; filled only in the regular view.
        /// </summary>
        public Dictionary<WGBehaviourUserFieldAttribute, int> groupedFieldValues;
        public enum WorldSize
        {
            Small, // 256 x 256
            Medium, // 512 x 512
            Large // 1024 x 1024
        }

        public override void Awake()
        {
            // Each WGComposition asset contributes its GameObject, whose name is uppercased for
            // display on the next line.
            compositions = GameData.instance.GetAssets<WGComposition>().Select(comp => comp.gameObject).ToArray();
            compositionNames = compositions.Select(c => c.name.ToUpper()).ToArray();
            compositionId = 0;
            // The difficulty presets' names, in the order the difficulty options sort them.
            difficultyNames = GameData.instance.GetAssets<Preset>().OrderBy(p => p).Select(p => p.displayName).ToArray();

            startingBalance = defaultStartingBalance;

            base.Awake();
        }

        public override void Bootstrap()
        {
            // The composition selector is created first and kept in compositionOption; its setter
            // stores the chosen index, and Update also copies it and rebuilds.
            compositionOption = Create<EnumOptionUI>(OptionType.Enum);
            compositionOption.Initialize(
                () => compositionId,
                (object val) =>
                {
                    compositionId = (int)val;
                },
                "World Generator Composition"
            );
            compositionOption.SetEnumValues(compositionNames);
            options.Add(compositionOption);

            // Seed
            StringOptionUI opt = Create<StringOptionUI>(OptionType.String);
            opt.Initialize(
                () => seed,
                val =>
                {
                    seed = (string)val;
                },
                "Seed"
            );
            options.Add(opt);

            IntOptionUI startingBalanceOption = Create<IntOptionUI>(OptionType.Int);
            startingBalanceOption.Initialize(
                () => startingBalance,
                val =>
                {
                    startingBalance = (int)val;
                },
                "Starting loan ($ millions)"
            );
            options.Add(startingBalanceOption);

            EnumOptionUI size = Create<EnumOptionUI>(OptionType.Enum);
            size.Initialize(
                () => worldSize,
                (object val) =>
                {
                    worldSize = (WorldSize)val;
                },
                "World size (Large may lag)"
                );
            size.SetEnumValues(Utils.GetEnumValuesStringArray(typeof(WorldSize)));
            options.Add(size);

            // Booleans are shown as a two-entry enum: index 1 means ENABLED and any other index
            // DISABLED, so true reads back as 1.
            EnumOptionUI techTreeOption = Create<EnumOptionUI>(OptionType.Enum);
            techTreeOption.Initialize(
                () => techTreeEnabled ? 1 : 0,
                (object val) =>
                {
                    techTreeEnabled = (int)val == 1;
                },
                "Tech Tree"
            );
            techTreeOption.SetEnumValues(new string[]{ "DISABLED", "ENABLED" });
            options.Add(techTreeOption);

            EnumOptionUI difficultyOption = Create<EnumOptionUI>(OptionType.Enum);
            difficultyOption.Initialize(
                () => difficultyId,
                (object val) =>
                {
                    difficultyId = (int)val;
                },
                "Difficulty"
            );
            difficultyOption.SetEnumValues(difficultyNames);
            options.Add(difficultyOption);

            // Set to true each time Bootstrap runs, so this option and Regions below open on
            // ENABLED.
            townIndustries = true;
            EnumOptionUI townIndustriesOption = Create<EnumOptionUI>(OptionType.Enum);
            townIndustriesOption.Initialize(
                () => townIndustries ? 1 : 0,
                (object val) =>
                {
                    townIndustries = (int)val == 1;
                },
                "Town Industries"
            );
            townIndustriesOption.SetEnumValues(new string[]{ "DISABLED", "ENABLED" });
            options.Add(townIndustriesOption);

            regionsEnabled = true;
            EnumOptionUI regionsOption = Create<EnumOptionUI>(OptionType.Enum);
            regionsOption.Initialize(
                () => regionsEnabled ? 1 : 0,
                (object val) =>
                {
                    regionsEnabled = (int)val == 1;
                },
                "Regions"
            );
            regionsOption.SetEnumValues(new string[]{ "DISABLED", "ENABLED" });
            options.Add(regionsOption);

            // The composition-specific options are appended to options after all the fixed ones.
            CompositionBootstrap();
        }

        /// <summary>
        /// expertView decides, in CompositionBootstrap, between per-field controls and grouped
        /// preset selectors.
        /// </summary>
        public void ToggleExpertMode()
        {
            expertView = !expertView;
            Rebuild();
        }

        private void CompositionBootstrap()
        {
            // compositionId must index an existing composition; with no WGComposition assets this
            // throws IndexOutOfRangeException.
            GameObject composition = compositions[compositionId];
            // Both dictionaries are recreated on each call, so values chosen for a previous
            // composition are dropped and fields start from the new composition's own values.
            fieldIdentifierValues = new Dictionary<WGUserSpecification.BehaviourFieldIdentifier, object>();
            groupedFieldValues = new Dictionary<WGBehaviourUserFieldAttribute, int>();

            // Collects the public fields of every MonoBehaviour on the composition that carry
            // WGBehaviourUserFieldAttribute.
            List<FieldInfo> behaviourFields = composition.GetComponents<MonoBehaviour>().SelectMany(b => b.GetType().GetFields()).Where(fi => fi.HasAttribute(typeof(WGBehaviourUserFieldAttribute), true)).ToList();
            List<Tuple<WGUserSpecification.BehaviourFieldIdentifier, FieldInfo>> behaviourFieldIdentifiers = behaviourFields.Select(field =>
            {
                // Takes the first attribute assignable to WGBehaviourUserFieldAttribute, so
                // subclasses such as the percentage and enum attributes tested below are found
                // too.
                WGBehaviourUserFieldAttribute attribute = (WGBehaviourUserFieldAttribute)field.GetCustomAttributes(true).Where(a => typeof(WGBehaviourUserFieldAttribute).IsAssignableFrom(a.GetType())).FirstOrDefault();
                // We know this cast won't fail
                WGUserSpecification.BehaviourFieldIdentifier fieldIdentifier = new WGUserSpecification.BehaviourFieldIdentifier(field.DeclaringType, field.Name, attribute);
                // Seeds the stored value with the field's current value on the first component of
                // its declaring type.
                fieldIdentifierValues.Add(fieldIdentifier, field.GetValue(composition.GetComponent(field.DeclaringType)));
                return new Tuple<WGUserSpecification.BehaviourFieldIdentifier, FieldInfo>(fieldIdentifier, field);
            }).ToList();

            if (expertView)
            {
                foreach (Tuple<WGUserSpecification.BehaviourFieldIdentifier, FieldInfo> fieldInfo in behaviourFieldIdentifiers)
                {
                    FieldInfo field = fieldInfo.obj2;
                    WGUserSpecification.BehaviourFieldIdentifier fieldIdentifier = fieldInfo.obj1;

                    WGBehaviourUserFieldAttribute attribute = fieldIdentifier.fieldAttribute;
                    // Only percentage and enum attributes get a control here; fields with other
                    // attribute types stay in fieldIdentifierValues but have no option.
                    if (  attribute is WGBehaviourUserFloatPercentageFieldAttribute)
                    {
                        WGBehaviourUserFloatPercentageFieldAttribute floatAttribute = (WGBehaviourUserFloatPercentageFieldAttribute)fieldIdentifier.fieldAttribute;
                        PercentageOptionUI percentageOption = Create<PercentageOptionUI>(OptionType.Percentage);
                        percentageOption.Initialize(
                            () => fieldIdentifierValues.ContainsKey(fieldIdentifier) ? (float)fieldIdentifierValues[fieldIdentifier] : 0,
                            (object val) =>
                            {
                                UpdateFloatPercentageParameter(fieldIdentifier, (float)val);
                            },
                            attribute.name != null ? attribute.name : field.Name
                        );
                        // The slider range comes from the attribute with a 0.01 step, and
                        // remapText01 is turned on.
                        percentageOption.SetSliderProps((float)floatAttribute.min, (float)floatAttribute.max, 0.01f, true);
                        options.Add(percentageOption);
                    }
                    else if (attribute is WGBehaviourUserEnumFieldAttribute)
                    {
                        var enumAttribute = (WGBehaviourUserEnumFieldAttribute)fieldIdentifier.fieldAttribute;
                        EnumOptionUI enumOption = Create<EnumOptionUI>(OptionType.Enum);
                        // The enum setter stores the selected index object as is, unlike
                        // percentage fields, which are remapped first.
                        enumOption.Initialize(
                                () => fieldIdentifierValues.ContainsKey(fieldIdentifier) ? fieldIdentifierValues[fieldIdentifier] : 0,
                                (object val) => UpdateParameter(fieldIdentifier, val),
                                attribute.name != null ? attribute.name : field.Name
                            );
                        // Choices are the names of the field's own enum type.
                        enumOption.SetEnumValues(Utils.GetEnumValuesStringArray(field.FieldType));
                        options.Add(enumOption);
                    }
                }
            }
            else
            {
                // Regular view only shows preset options
                var groupedUserFields = behaviourFieldIdentifiers.Select(field =>
                {
                    // Re-reads the field's attribute the same way as above and pairs it with its
                    // identifier.
                    WGBehaviourUserFieldAttribute attribute = (WGBehaviourUserFieldAttribute)field.obj2.GetCustomAttributes(true).Where(a => typeof(WGBehaviourUserFieldAttribute).IsAssignableFrom(a.GetType())).FirstOrDefault();
                    return new Tuple<WGUserSpecification.BehaviourFieldIdentifier, WGBehaviourUserFieldAttribute>(field.obj1, attribute);
                }).Where(p => p.obj2.presetName != null).GroupBy(p => p.obj2.presetName, e => e).Where(g => g.Count() > 0).Select(g => {
                    // Only fields with a presetName are kept, grouped by that name; each group's
                    // key is the attribute of its first field, which supplies presetName, presets
                    // and standardPresetValue for the whole group.
                    List<Tuple<WGUserSpecification.BehaviourFieldIdentifier, WGBehaviourUserFieldAttribute>> fieldList = g.ToList();
                    return new KeyValuePair<WGBehaviourUserFieldAttribute, List<Tuple<WGUserSpecification.BehaviourFieldIdentifier, WGBehaviourUserFieldAttribute>>>(fieldList[0].obj1.fieldAttribute, fieldList);
                });

                // Build behaviour fields options
                foreach (KeyValuePair<WGBehaviourUserFieldAttribute, List<Tuple<WGUserSpecification.BehaviourFieldIdentifier, WGBehaviourUserFieldAttribute>>> group in groupedUserFields)
                {
                    // groupedUserFields is a lazy query, so this loop and the next each run it
                    // again; this first pass only seeds every group with its standardPresetValue
                    // index, and fieldIdentifierValues keeps the component values until the
                    // group's setter runs.
                    groupedFieldValues.Add(group.Key, group.Key.standardPresetValue);
                }
                foreach (KeyValuePair<WGBehaviourUserFieldAttribute, List<Tuple<WGUserSpecification.BehaviourFieldIdentifier, WGBehaviourUserFieldAttribute>>> group in groupedUserFields)
                {
                    WGBehaviourUserFieldAttribute fieldAttribute = group.Key;
                    EnumOptionUI enumOption = Create<EnumOptionUI>(OptionType.Enum);
                    enumOption.Initialize(
                        () => groupedFieldValues[group.Key],
                        (object val) =>
                        {
                            // Picking index i writes presetValues[i] of every field in the group,
                            // so each member's presetValues needs at least as many entries as the
                            // group's presets; with presets LOW and HIGH and a field's
                            // presetValues 0.2 and 0.8, choosing HIGH stores 0.8.
                            int index = (int)val;
                            groupedFieldValues[group.Key] = index;
                            foreach (Tuple<WGUserSpecification.BehaviourFieldIdentifier, WGBehaviourUserFieldAttribute> p in group.Value)
                            {
                                WGUserSpecification.BehaviourFieldIdentifier fieldIdentifier = p.obj1;
                                WGBehaviourUserFieldAttribute attribute = p.obj2;
                                UpdateParameter(fieldIdentifier, attribute.presetValues[index]);
                            }
                        },
                        group.Key.presetName
                    );
                    enumOption.SetEnumValues(group.Key.presets);
                    options.Add(enumOption);
                }
            }
        }

        public void Update()
        {
            // Polls every frame: the selector's UI is read into its model and compared with
            // compositionId, and a change triggers Rebuild without going through the option's
            // setter.
            compositionOption.UpdateModelFromUI();
            if (compositionId != compositionOption.GetValue())
            {
                compositionId = compositionOption.GetValue();
                Rebuild();
            }
        }

        private void UpdateParameter(WGUserSpecification.BehaviourFieldIdentifier fieldIdentifier, object val)
        {
            // Inserts or overwrites the stored value for the identifier; the expert and preset
            // setters all end here.
            if (!fieldIdentifierValues.ContainsKey(fieldIdentifier))
            {
                fieldIdentifierValues.Add(fieldIdentifier, val);
            }
            else
            {
                fieldIdentifierValues[fieldIdentifier] = val;
            }
        }

        private void UpdateFloatPercentageParameter(WGUserSpecification.BehaviourFieldIdentifier fieldIdentifier, float val)
        {
            // Remapped value
            WGBehaviourUserFloatPercentageFieldAttribute attribute = (WGBehaviourUserFloatPercentageFieldAttribute)fieldIdentifier.fieldAttribute;
            // Remaps the value from the 0 to 1 range onto the attribute's min to max range before
            // storing it.
            float remappedVal = FloatRemap.Remap((float)val, 0f, 1f, attribute.min, attribute.max);
            UpdateParameter(fieldIdentifier, remappedVal);
        }

        public void Stage()
        {
        }

        private int GetWorldSize(WorldSize worldSize)
        {
            // Returns the side length for each size, so Medium gives 512; any value outside the
            // three cases gives 0.
            switch (worldSize)
            {
                case WorldSize.Small: return 256;
                case WorldSize.Medium: return 512;
                case WorldSize.Large: return 1024;
            }
            return 0;
        }
    }
}
