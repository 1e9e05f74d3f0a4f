using System;
using System.Collections.Generic;
using TMPro;

namespace ProjectAutomata
{
	/// <summary>
	/// Localizer for TextMeshPro Textboxes. These are commonly bound via our own custom data binding
	/// framework, which takes precedence over this localizer. Therefore if a TMP control is bound
	/// to data we won't localize that control, since presumably the bound data will also be localized.
	/// </summary>
	public class TextMeshProLocalizer : Localizer
	{
		public override bool CanLocalize(object obj)
		{
			return obj.GetType() == typeof(TextMeshProUGUI);
		}

		public override void Localize(object target, string key)
		{
			var tmp = (TextMeshProUGUI)target;
			tmp.text = I18n.Get(key, tmp.text);
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			var tmp = (TextMeshProUGUI)target;

			// A text box bound through either binding type gets no table entry, so it is never
			// exported or localized here.
			if (IsBound<global::UI.DataBindings.DataBindingTMProTextLeaf>(tmp, (binding) => binding.text) ||
				IsBound<global::UI.DataBindings.DataBindingTMProParameterizedTextLeaf>(tmp, (binding) => binding.text))
			{
				// Don't localize bound controls, the bound data is localized instead.
				return;
			}

			// The hierarchy-based key changes when the GameObject is moved or renamed.
			string key = LocalizationUtility.GetKeyFromHierarchy(tmp.gameObject);
			
			table.Add(new LocalizationTableEntry(key, tmp));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			exported.Add(new LanguageData.LanguageKey(tableKey, LocalizationUtility.CleanUpText(((TextMeshProUGUI)target).text)));
		}

		private bool IsBound<T>(TextMeshProUGUI tmp, Func<T, TextMeshProUGUI> boundObjectGetter)
		{
			var bindings = tmp.GetComponents<T>();
			foreach (var binding in bindings)
			{
				// Compared by reference, so a binding that targets a different text component on
				// the same object does not count.
				if (tmp == boundObjectGetter(binding))
				{
					return true;
				}
			}

			return false;
		}
	}
}
