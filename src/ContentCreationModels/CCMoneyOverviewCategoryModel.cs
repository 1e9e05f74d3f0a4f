/*
 * Copies a money overview category's display name, type and UI order onto its asset, and resolves
 * the listed bill category names into a MoneyBillCategory list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(MoneyOverviewCategory))]

    public class CCMoneyOverviewCategoryModel : CCSingleSOModel<MoneyOverviewCategory>
    {

        public string displayName;

        [JsonConverter(typeof(StringEnumConverter))]
        public MoneyOverviewCategory.Type type;

        public int uiOrder;

        public string[] billCategories;

        public override void LoadData()
        {
            obj.displayName = displayName;
            obj.type = type;
            obj.uiOrder = uiOrder;
            // Resolves through ContentCreationUtil.ResolveAssets, not the game-data lookup that
            // the category fields in the other models use.
            obj.billCategories = ContentCreationUtil.ResolveAssets<MoneyBillCategory>(billCategories).ToList();
        }
    }

}
