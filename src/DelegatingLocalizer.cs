/*
 * Hands the localization of a MonoBehaviour to a table component on the same game object.
 * CanLocalize checks for a LocalizationTable component, while Localize and Export fetch a
 * HardcodedLocalizationTable component and forward the work to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Objects containing controls to localize delegate the work of localizing them to a
	/// <see cref="LocalizationTable"/> object.
	/// </summary>
	public class DelegatingLocalizer : ILocalizer
	{
		public bool CanLocalize(object obj)
		{
			var monoBehaviour = obj as MonoBehaviour;
			// The "as" cast yields null for anything that is not a MonoBehaviour. Unity's bool
			// conversion then makes the result false instead of throwing.
			return monoBehaviour && monoBehaviour.GetComponent<LocalizationTable>();
		}

		public void Localize(object target, string key)
		{
			GetLocalizationTable(target).Localize();
		}

		public void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			// The key is the object's name with ".localizationtable" appended, so an object named
			// "OptionsPanel" gives "OptionsPanel.localizationtable".
			string fullKey = string.Format("{0}.localizationtable", ((MonoBehaviour)target).name);
			table.Add(new LocalizationTableEntry(fullKey, (MonoBehaviour)target));
		}

		public void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			var localizationTable = GetLocalizationTable(target);
			// The component's own InitializeTable runs before its exported keys are read. Each key
			// is then converted with ToLanguageKey.
			localizationTable.InitializeTable();
			foreach (var exportedKey in localizationTable.GetExportedKeys())
			{
				exported.Add(exportedKey.ToLanguageKey());
			}
		}

		private HardcodedLocalizationTable GetLocalizationTable(object obj)
		{
			return ((MonoBehaviour)obj).GetComponent<HardcodedLocalizationTable>();
		}
	}
}
