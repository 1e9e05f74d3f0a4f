/*
 * Localizes a serialized set of tutorials through a single TutorialLocalizer. The same localizer
 * also builds the exported table entries and is registered with the base table's localizer list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class TutorialLocalizationTable : LocalizationTable
    {
        [SerializeField]
        private Tutorial[] _tutorials;

        private ILocalizer _localizer = new TutorialLocalizer();

        protected override void DoLocalize()
        {
            foreach (Tutorial tutorial in _tutorials)
            {
                _localizer.Localize(tutorial, string.Empty);
            }
        }

        protected override void AddLocalizers(List<ILocalizer> localizers)
        {
            localizers.Add(_localizer);
        }

        protected override IEnumerable<LocalizationTableEntry> GetExportedEntries()
        {
            // A new list is built on every call and filled by each tutorial in array order.
            var createdEntries = new List<LocalizationTableEntry>();

            foreach (Tutorial tutorial in _tutorials)
            {
                _localizer.InitializeTable(tutorial, createdEntries);
            }

            return createdEntries;
        }
    }
}
