/*
 * Localizes arbitrary objects: CanLocalize tells which targets it handles, Localize applies one
 * key to a target, InitializeTable fills a collection of table entries for a target, and Export
 * adds the target's language keys under a table key to a collection.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ILocalizer
	{
		bool CanLocalize(object obj);

		void Localize(object target, string key);

		void InitializeTable(object target, ICollection<LocalizationTableEntry> table);

		void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported);
	}
}
