/*
 * Localizes the objects in the game data collection rather than a scene hierarchy. Each
 * localization pass and each export walks GameData.instance.objects, takes the first matching
 * localizer from the base table, and skips objects that no localizer handles. Export entries come
 * from each localizer's InitializeTable filling one shared list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class GameDataLocalizationTable : LocalizationTable
    {
        /*************************************** Inner methods *************************************/

        protected override void DoLocalize()
        {
            foreach (Object target in GameData.instance.objects)
            {
                ILocalizer localizer = GetLocalizerFor(target);
                if (localizer == null)
                {
                    continue;
                }

                // No per-object key is stored for game data, so an empty string is passed as the
                // key.
                localizer.Localize(target, string.Empty);
            }
        }

        protected override void AddLocalizers(List<ILocalizer> localizers)
        {
            localizers.Add(new AdbAssetLocalizer());
            localizers.Add(new DelegatingLocalizer());
            localizers.Add(new ResourceNodeLocalizer());
        }

        protected override IEnumerable<LocalizationTableEntry> GetExportedEntries()
        {
            List<LocalizationTableEntry> list = new List<LocalizationTableEntry>();

            foreach (Object target in GameData.instance.objects)
            {
                ILocalizer localizer = GetLocalizerFor(target);
                if (localizer == null)
                {
                    continue;
                }

                localizer.InitializeTable(target, list);
            }

            return list;
        }
    }
}
