/*
 * Fills a product definition asset: the name, endgame and contract flags are copied, while tags,
 * category, sprite icon, SVG icon and price formula are resolved by name.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ProductDefinition))]

    public class CCProductDefinitionModel : CCSingleSOModel<ProductDefinition>
    {

        /// <summary>
        /// Names a Formula asset, resolved in LoadData, instead of holding the price formula text.
        /// </summary>
        [CCMValidationFieldAlias("price")]
        public string priceFormula;

        [CCMValidationFieldAlias("productName")]
        public string displayName;

        [CCMValidationFieldAlias("endGameProduct")]
        public bool isEndgameProduct;

        public bool disableContracts;

        public string category;

        /// <summary>
        /// Defaults to an empty array, so a product without tags resolves to an empty tag array.
        /// </summary>
        public string[] tags = new string[0];

        public string icon;

        public string svgIcon;

        public string visualRepresentation;

        public override void LoadData()
        {
            obj.productName = displayName;
            obj.endGameProduct = isEndgameProduct;
            obj.disableContracts = disableContracts;
            obj.tags = ContentCreationUtil.ResolveGameDataAssets<ProductTag>(tags).ToArray();
            obj.category = ContentCreationUtil.ResolveGameDataAsset<DataCategory>(category);
            obj.icon = ContentCreationUtil.ResolveGameDataAsset<Sprite>(icon);
            obj.svgIcon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
            obj.price = ContentCreationUtil.ResolveGameDataAsset<Formula>(priceFormula);
        }
    }
}
