/*
 * Translates the parameterizedText of a DataBindingTooltipLeaf. InitializeTable keys the component
 * by its game object hierarchy, Export writes the cleaned text under the table key, and Localize
 * looks the text up with the key it receives.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Localizer for <see cref="UI.DataBindings.DataBindingTooltipLeaf"/> objects.
	/// </summary>
	public class ParameterizedTooltipLocalizer : Localizer
	{
		public override bool CanLocalize(object obj)
		{
			// Only the exact tooltip leaf type is accepted.
			return obj.GetType() == typeof(global::UI.DataBindings.DataBindingTooltipLeaf);
		}

		public override void Localize(object target, string key)
		{
			var tooltip = (global::UI.DataBindings.DataBindingTooltipLeaf)target;
			
			// The key is supplied by the caller, not rebuilt here.
			tooltip.parameterizedText = I18n.Get(key, tooltip.parameterizedText);
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			var component = (global::UI.DataBindings.DataBindingTooltipLeaf)target;
			// Unlike TooltipLocalizer, no ".tooltip" suffix is appended to the hierarchy key.
			string key = LocalizationUtility.GetKeyFromHierarchy(component.gameObject);
			table.Add(new LocalizationTableEntry(key, component));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			exported.Add(new LanguageData.LanguageKey(tableKey,
				LocalizationUtility.CleanUpText(((global::UI.DataBindings.DataBindingTooltipLeaf)target).parameterizedText)));
		}
	}
}
