/*
 * Registers a Settlement GameObject model with registerLookup disabled; its LoadData sets no data.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(registerLookup = false, entityType = typeof(Settlement))]
    public class CCSettlementBlankModel : CCGameObjectEntityModel<Settlement>
    {
        public override void LoadData()
        {
        }
    }
}
