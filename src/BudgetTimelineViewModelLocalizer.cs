/*
 * Swaps the title of each entry in a budget timeline view model's timeSizeElements array for its
 * translated text. InitializeTable registers the whole view model under one fixed key. Export
 * emits one key per element carrying its current title, and Localize reads those same keys back,
 * so both loops must build keys the same way.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// Class for localizing the <see cref="BudgetTimelineViewModel"/> view model.
	/// </summary>
	public class BudgetTimelineViewModelLocalizer : Localizer
	{
		private const string KEY_PREFIX = "budgettimelineviewmodel";
		private const string TIME_SIZE_ELEMENT_PREFIX = "timesizeelement";

		public override bool CanLocalize(object obj)
		{
			return obj is BudgetTimelineViewModel;
		}

		public override void Localize(object target, string key)
		{
			var viewModel = (BudgetTimelineViewModel)target;
			for (int i = 0; i < viewModel.timeSizeElements.Length; ++i)
			{
				var sizeElement = viewModel.timeSizeElements[i];
				// Keys are numbered from 1, not 0. The first element uses
				// "budgettimelineviewmodel.timesizeelement1" and the third
				// "budgettimelineviewmodel.timesizeelement3". The current title is also passed to
				// I18n.Get.
				sizeElement.title = I18n.Get(
					string.Format("{0}.{1}{2}", KEY_PREFIX, TIME_SIZE_ELEMENT_PREFIX, i + 1), sizeElement.title);
			}
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			table.Add(new LocalizationTableEntry(KEY_PREFIX, (BudgetTimelineViewModel)target));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			var viewModel = (BudgetTimelineViewModel)target;
			for (int i = 0; i < viewModel.timeSizeElements.Length; ++i)
			{
				var sizeElement = viewModel.timeSizeElements[i];
				// Uses the same format and 1-based numbering as Localize, so each exported key
				// matches the one looked up later.
				string fullKey = string.Format("{0}.{1}{2}", KEY_PREFIX, TIME_SIZE_ELEMENT_PREFIX, i + 1);
				exported.Add(new LanguageData.LanguageKey(fullKey, sizeElement.title));
			}
		}
	}
}
