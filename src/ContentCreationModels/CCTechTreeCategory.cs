/*
 * Fills a TechTreeCategory asset: the base data-category loading runs first, then the SVG icon is
 * resolved by name and uiOrder is copied.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(TechTreeCategory))]
    public class CCTechTreeCategory : CCDataCategoryModelBase<TechTreeCategory>
    {
        [CCMValidationFieldAlias("icon")]
        public string svgIcon;
        public int uiOrder;

        public override void LoadData()
        {
            // Keeps the base class's loading ahead of the fields added here.
            base.LoadData();
            obj.icon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
            obj.uiOrder = uiOrder;
        }
    }
}
