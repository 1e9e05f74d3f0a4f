/*
 * Shared loader for data category assets and their subclasses: it copies the group and display
 * names and links a parent category by name from game data.
 */
using System;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    public class CCDataCategoryModelBase<T> : CCSingleSOModel<T> where T : DataCategory
    {

        public string parentCategory;

        public string categoryGroupName;

        [CCMValidationFieldAlias("categoryName")]
        public string displayName;

        public override void LoadData()
        {
            obj.categoryGroupName = categoryGroupName;
            obj.categoryName = displayName;
            // With no parent name, the asset keeps its current parent.
            if (!String.IsNullOrEmpty(parentCategory))
                obj.parentCategory = GameData.instance.GetAsset<DataCategory>(parentCategory);
        }


    }
}
