/*
 * Translates the text of an OpenSimpleTextTooltip component. The key is derived from its game
 * object's hierarchy, and Export writes the cleaned text under that table key.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// Localizes the <see cref="OpenSimpleTextTooltip"/>.
	/// </summary>
	public class TooltipLocalizer : Localizer
	{
		public override bool CanLocalize(object obj)
		{
			// Exact type match, so subclasses of OpenSimpleTextTooltip are not handled here.
			return obj.GetType() == typeof(OpenSimpleTextTooltip);
		}

		public override void Localize(object target, string key)
		{
			OpenSimpleTextTooltip tooltip = (OpenSimpleTextTooltip)target;
			tooltip.text = I18n.Get(key, tooltip.text);
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			var tooltip = (OpenSimpleTextTooltip)target;
			// The ".tooltip" suffix keeps this key apart from the key TextMeshProLocalizer
			// derives, with no suffix, for a text component on the same game object.
			string key = LocalizationUtility.GetKeyFromHierarchy(tooltip.gameObject) + ".tooltip";
			table.Add(new LocalizationTableEntry(key, tooltip));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			exported.Add(new LanguageData.LanguageKey(tableKey, LocalizationUtility.CleanUpText(((OpenSimpleTextTooltip)target).text)));
		}
	}
}
