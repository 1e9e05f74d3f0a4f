/*
 * Translates a tutorial's step descriptions and the descriptions of objectives shown in the
 * tutorial UI. Localize and Export walk steps and objectives in the same order, skip hidden
 * objectives the same way, and build keys through the same helpers, so exported keys match those
 * read at run time.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// Localizer for the <see cref="Tutorial"/>.
	/// </summary>
	public class TutorialLocalizer : Localizer
	{
		public override bool CanLocalize(object obj)
		{
			return obj is Tutorial;
		}

		public override void Localize(object target, string key)
		{
			var tutorial = (Tutorial)target;

			// Steps are numbered from 0 in keys.
			for (int i = 0; i < tutorial.steps.Length; ++i)
			{
				var step = tutorial.steps[i];

				// Update the step's description text
				step.description = I18n.Get(GetStepKey(tutorial, i), step.description);

				// Update the objectives text
				int j = 0;
				foreach (var objective in step.objectives)
				{
					// The counter j only advances for visible objectives, so hidden objectives get
					// no key and visible ones are numbered without gaps. The sequence visible,
					// hidden, visible gives objective0 and objective1.
					if (!objective.visibleInTutorialUI)
					{
						continue;
					}

					objective.description = I18n.Get(GetObjectiveKey(tutorial, i, j++), objective.description);
				}
			}
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			var tutorial = (Tutorial)target;
			// The table key is the raw tutorialName, while the text keys use the space-stripped,
			// lower-cased prefix.
			table.Add(new LocalizationTableEntry(tutorial.tutorialName, tutorial));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			var tutorial = (Tutorial)target;
			for (int i = 0; i < tutorial.steps.Length; ++i)
			{
				var step = tutorial.steps[i];

				// Export the step's description text
				exported.Add(new LanguageData.LanguageKey(GetStepKey(tutorial, i), LocalizationUtility.CleanUpText(step.description)));

				// Export the objectives text
				int j = 0;
				foreach (var objective in step.objectives)
				{
					// This applies the same visibility skip as Localize, which keeps objective
					// numbering identical between export and lookup.
					if (!objective.visibleInTutorialUI)
					{
						continue;
					}

					string objectiveKey = GetObjectiveKey(tutorial, i, j++);
					exported.Add(new LanguageData.LanguageKey(objectiveKey, LocalizationUtility.CleanUpText(objective.description)));
				}
			}
		}

		private string GetStepKey(Tutorial tutorial, int stepIndex)
		{
			return string.Format("{0}.step{1}.description", GetKeyPrefixForTutorial(tutorial), stepIndex);
		}

		private string GetObjectiveKey(Tutorial tutorial, int stepIndex, int objectiveIndex)
		{
			// For a tutorial named "Getting Started" this gives
			// "gettingstarted.step2.objective0.description" for step 2's first visible objective.
			return string.Format("{0}.step{1}.objective{2}.description", GetKeyPrefixForTutorial(tutorial), stepIndex, objectiveIndex);
		}

		private string GetKeyPrefixForTutorial(Tutorial tutorial)
		{
			// Only space characters are removed, and then the name is lower-cased.
			return tutorial.tutorialName.Replace(" ", string.Empty).ToLower();
		}
	}
}
