/*
 * Translates the text held in a WorldEventManagerViewModel's uiLocalizedText. First it handles two
 * arrays of building and product tag name mappings, then every public string field of
 * uiLocalizedText, each keyed by its field name. Localize and Export follow the same order and key
 * scheme through GetFullKey, so exported keys match the lookups. Export writes values as they are,
 * without CleanUpText.
 */
using System.Collections.Generic;
using System.Reflection;

namespace ProjectAutomata
{
	/// <summary>
	/// Class for localizing the <see cref="WorldEventManagerViewModel"/> view model.
	/// </summary>
	public class WorldEventManagerViewModelLocalizer : Localizer
	{
		/// <summary>
		/// This is the shared first segment of every key this class produces, and it is also the
		/// table key.
		/// </summary>
		private const string KEY_PREFIX = "worldeventeffectui";
		private const string BUILDING_TAG_MAPPING_KEY = "buildingtag";
		private const string PRODUCT_TAG_MAPPING_KEY = "producttag";

		public override bool CanLocalize(object obj)
		{
			return obj is WorldEventManagerViewModel;
		}

		public override void Localize(object target, string key)
		{
			var uiLocalizedText = ((WorldEventManagerViewModel)target).uiLocalizedText;
			var tagNames = uiLocalizedText.tagNames;

			// Localize the maps for building and product names
			for (int i = 0; i < tagNames.buildings.Length; ++i)
			{
				var mapping = tagNames.buildings[i];
				// Mappings are numbered from 1, so the first building tag uses
				// "worldeventeffectui.buildingtag1".
				mapping.name = I18n.Get(GetFullKey(BUILDING_TAG_MAPPING_KEY + (i + 1)), mapping.name);
			}
			for (int i = 0; i < tagNames.products.Length; ++i)
			{
				var mapping = tagNames.products[i];
				// Product tags use the same 1-based scheme, "worldeventeffectui.producttag1" and
				// upward.
				mapping.name = I18n.Get(GetFullKey(PRODUCT_TAG_MAPPING_KEY + (i + 1)), mapping.name);
			}

			// Localize all the statically defined keys
			var fields = uiLocalizedText.GetType().GetFields();
			foreach (var field in fields)
			{
				if (field.FieldType == typeof(string))
				{
					var value = (string)field.GetValue(uiLocalizedText);
					// The field name becomes the key after lower-casing, so a field EffectTitle
					// maps to "worldeventeffectui.effecttitle".
					field.SetValue(uiLocalizedText, I18n.Get(GetFullKey(field.Name), value));
				}
			}
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			table.Add(new LocalizationTableEntry(KEY_PREFIX, (WorldEventManagerViewModel)target));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			var uiLocalizedText = ((WorldEventManagerViewModel)target).uiLocalizedText;
			var tagNames = uiLocalizedText.tagNames;

			// Export the maps for building and product names
			for (int i = 0; i < tagNames.buildings.Length; ++i)
			{
				var mapping = tagNames.buildings[i];
				// The mapping name is exported raw, matching the key Localize builds for the same
				// index.
				exported.Add(new LanguageData.LanguageKey(GetFullKey(BUILDING_TAG_MAPPING_KEY + (i + 1)), mapping.name));
			}
			for (int i = 0; i < tagNames.products.Length; ++i)
			{
				var mapping = tagNames.products[i];
				exported.Add(new LanguageData.LanguageKey(GetFullKey(PRODUCT_TAG_MAPPING_KEY + (i + 1)), mapping.name));
			}

			// Export all the statically defined keys
			var fields = uiLocalizedText.GetType().GetFields();
			foreach (var field in fields)
			{
				if (field.FieldType == typeof(string))
				{
					var value = (string)field.GetValue(uiLocalizedText);
					// String fields are exported under the same name-based keys Localize uses,
					// again without cleaning.
					exported.Add(new LanguageData.LanguageKey(GetFullKey(field.Name), value));
				}
			}
		}

		private string GetFullKey(string key)
		{
			// Trim only strips whitespace at the ends of the joined key. Lower-casing makes
			// lookups ignore field-name capitalisation.
			return string.Format("{0}.{1}", KEY_PREFIX, key).Trim().ToLower();
		}
	}
}
