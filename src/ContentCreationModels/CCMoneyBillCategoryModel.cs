/*
 * Copies a bill category's display name into categoryName and resolves its SVG icon by name onto
 * the MoneyBillCategory asset.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(MoneyBillCategory))]

    public class CCMoneyBillCategoryModel : CCSingleSOModel<MoneyBillCategory>
    {

        [CCMValidationFieldAlias("categoryName")]
        public string displayName;

        public string svgIcon;

        public override void LoadData()
        {
            obj.categoryName = displayName;
            obj.svgIcon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
        }
    }

}
