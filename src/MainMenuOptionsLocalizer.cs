/*
 * Translates the name, description and value labels of every OptionUIConfig-typed public instance
 * field on a GameOptionsUIConfig. Localize and Export iterate the same reflected fields and share
 * GetKeyPrefix, so each exported key matches the one used at run time. Fields of other types are
 * ignored.
 */
using System.Reflection;
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// Class for localizing all the options in the Options menu on the main menu.
	/// </summary>
	public class MainMenuOptionsLocalizer : Localizer
	{
		public override bool CanLocalize(object obj)
		{
			// Matches only the exact GameOptionsUIConfig type, not subclasses.
			return obj.GetType() == typeof(GameOptionsUIConfig);
		}

		public override void Localize(object target, string key)
		{
			// Reflects on the declared type, public instance fields only.
			var _fields = typeof(GameOptionsUIConfig).GetFields(BindingFlags.Instance | BindingFlags.Public);
			foreach (var field in _fields)
			{
				if (field.FieldType != typeof(GameOptionsUIConfig.OptionUIConfig))
				{
					continue;
				}

				var optionConfig = (GameOptionsUIConfig.OptionUIConfig)field.GetValue(target);
				string keyPrefix = GetKeyPrefix(field);
				optionConfig.name = I18n.Get(keyPrefix + ".name", optionConfig.name);
				optionConfig.description = I18n.Get(keyPrefix + ".description", optionConfig.description);
				// Value labels are indexed from 0, so a field named volume gives
				// "gameoptionsuiconfig.volume.value0", "gameoptionsuiconfig.volume.value1" and so
				// on.
				for (int i = 0; i < optionConfig.values.Length; ++i)
				{
					optionConfig.values[i] = I18n.Get(keyPrefix + ".value" + i, optionConfig.values[i]);
				}
			}
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			// Registers the object under the lower-cased type name, "gameoptionsuiconfig".
			table.Add(new LocalizationTableEntry(target.GetType().Name.ToLower(), (GameOptionsUIConfig)target));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			var fields = typeof(GameOptionsUIConfig).GetFields(BindingFlags.Instance | BindingFlags.Public);
			foreach (var field in fields)
			{
				if (field.FieldType != typeof(GameOptionsUIConfig.OptionUIConfig))
				{
					continue;
				}

				var optionConfig = (GameOptionsUIConfig.OptionUIConfig)field.GetValue(target);
				string keyPrefix = GetKeyPrefix(field);
				// The text is cleaned with CleanUpText on export only. Value keys follow the same
				// 0-based numbering as Localize.
				exported.Add(new LanguageData.LanguageKey(keyPrefix + ".name", LocalizationUtility.CleanUpText(optionConfig.name)));
				exported.Add(new LanguageData.LanguageKey(keyPrefix + ".description", LocalizationUtility.CleanUpText(optionConfig.description)));
				for (int i = 0; i < optionConfig.values.Length; ++i)
				{
					exported.Add(new LanguageData.LanguageKey(keyPrefix + ".value" + i, LocalizationUtility.CleanUpText(optionConfig.values[i])));
				}
			}
		}

		private string GetKeyPrefix(FieldInfo field)
		{
			// Lower-casing both parts keeps keys independent of how the field is capitalised.
			return typeof(GameOptionsUIConfig).Name.ToLower() + "." + field.Name.ToLower();
		}
	}
}
