/*
 * Translates the parameterizedText template of a DataBindingTMProParameterizedTextLeaf.
 * InitializeTable derives the key from the component's game object hierarchy. Export writes the
 * cleaned template under the table key it is given, and Localize reads the text back with the key
 * passed in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Localizer for <see cref="UI.DataBindings.DataBindingTMProParameterizedTextLeaf"/> objects.
	/// </summary>
	public class ParameterizedBindingLocalizer : Localizer
	{
		public override bool CanLocalize(object obj)
		{
			// Exact type match on the binding leaf, so derived types are not accepted.
			return obj.GetType() == typeof(global::UI.DataBindings.DataBindingTMProParameterizedTextLeaf);
		}

		public override void Localize(object target, string key)
		{
			var binding = (global::UI.DataBindings.DataBindingTMProParameterizedTextLeaf)target;
			
			// Uses the caller's key rather than recomputing it from the hierarchy, so it relies on
			// the key registered by InitializeTable.
			binding.parameterizedText = I18n.Get(key, binding.parameterizedText);
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			var component = (global::UI.DataBindings.DataBindingTMProParameterizedTextLeaf)target;
			// The key comes purely from the hierarchy, with no suffix.
			string key = LocalizationUtility.GetKeyFromHierarchy(component.gameObject);
			table.Add(new LocalizationTableEntry(key, component));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			exported.Add(new LanguageData.LanguageKey(tableKey,
				LocalizationUtility.CleanUpText(((global::UI.DataBindings.DataBindingTMProParameterizedTextLeaf)target).parameterizedText)));
		}
	}
}
