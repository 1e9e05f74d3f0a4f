/*
 * Holds the shared logic for option screens built on ConfigurableOptionsUI<TOption>; subclasses
 * only decide which UI type they accept. For every option returned by GetOptions, a name key, a
 * description key and one key per value name are built from the UI's optionsType and the option's
 * id. Localize and Export construct keys identically, so exported text lines up with run-time
 * lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace ProjectAutomata
{
	/// <summary>
	/// Base class for localizers that localize world options or difficulty options.
	/// </summary>
	/// <typeparam name="TOption">The type of option being localized.</typeparam>
	public abstract class NewGameOptionsLocalizer<TOption> : Localizer where TOption : NewGameOption
	{
		public override void Localize(object target, string key)
		{
			var ui = (ConfigurableOptionsUI<TOption>)target;
			foreach (var option in ui.GetOptions())
			{
				// GetKeyPrefix is recomputed on each call, but it depends only on the UI, so every
				// key for this screen shares one prefix.
				option.displayName = I18n.Get(GetKeyForOption(GetKeyPrefix(ui), option, "name"), option.displayName);
				option.description = I18n.Get(GetKeyForOption(GetKeyPrefix(ui), option, "description"), option.description);
				for (int i = 0; i < option.valueNames.Length; ++i)
				{
					option.valueNames[i] = I18n.Get(GetKeyForOption(GetKeyPrefix(ui), option, "value" + i), option.valueNames[i]);
				}
			}
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			// The cast throws if the target is not a ConfigurableOptionsUI of this localizer's
			// option type.
			table.Add(new LocalizationTableEntry(target.GetType().Name.ToLower(), (ConfigurableOptionsUI<TOption>)target));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			var ui = (ConfigurableOptionsUI<TOption>)target;
			foreach (var option in ui.GetOptions())
			{
				exported.Add(new LanguageData.LanguageKey(GetKeyForOption(GetKeyPrefix(ui), option, "name"), LocalizationUtility.CleanUpText(option.displayName)));
				exported.Add(new LanguageData.LanguageKey(GetKeyForOption(GetKeyPrefix(ui), option, "description"), LocalizationUtility.CleanUpText(option.description)));
				for (int i = 0; i < option.valueNames.Length; ++i)
				{
					exported.Add(new LanguageData.LanguageKey(GetKeyForOption(GetKeyPrefix(ui), option, "value" + i), LocalizationUtility.CleanUpText(option.valueNames[i])));
				}
			}
		}

		private string GetKeyPrefix(ConfigurableOptionsUI<TOption> ui)
		{
			// The options type is formatted into the prefix as-is. Lower-casing happens afterwards
			// in GetKeyForOption.
			return string.Format("{0}.options", ui.optionsType);
		}

		private string GetKeyForOption(string prefix, NewGameOption option, string fieldName)
		{
			// The whole key is lower-cased, prefix included. A prefix "World.options", option id
			// "Seed" and field "value2" give "world.options.seed.value2".
			return string.Format("{0}.{1}.{2}", prefix, option.id, fieldName).ToLower();
		}
	}
}
