/*
 * Fills a SettlementNameList asset with its display name, UI order and list of names.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Object = UnityEngine.Object;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(SettlementNameList))]
    public class CCSettlementNameList : CCSingleSOModel<SettlementNameList>
    {
        public string displayName;
        public int uiOrder;
        public string[] names;

        public override void LoadData()
        {
            obj.displayName = displayName;
            obj.uiOrder = uiOrder;
            // ToList turns the array into a List, and it throws if names is null.
            obj.names = names.ToList();
        }
    }
}
