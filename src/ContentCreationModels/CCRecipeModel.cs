/*
 * Fills a Recipe asset from authored JSON. LoadData copies the scalar settings, builds the
 * ingredient and result ProductLists by calling Get on each CCProductSubModel, and resolves module
 * building names and the SVG icon to assets.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Recipe))]
    public class CCRecipeModel : CCSingleSOModel<Recipe>
    {
        public bool excludeInRecipeGraph;
        public float gameDays;
        /// <summary>
        /// Validation reports this field under the name Title, which is the runtime field LoadData
        /// writes it to.
        /// </summary>
        [CCMValidationFieldAlias("Title")]
        public string displayName;
        public bool usedByWaterResourceHarvester;

        public string[] requiredModules;

        public string[] requiredResourceNodeProducts;

        [CCMValidationFieldAlias("SvgIcon")]
        public string svgIcon;

        public CCProductSubModel[] ingredients;
        public CCProductSubModel[] result;

        public override void LoadData()
        {
            obj.excludeInRecipeGraph = excludeInRecipeGraph;
            obj.gameDays = gameDays;
            obj.Title = displayName;
            obj.usedByWaterResourceHarvester = usedByWaterResourceHarvester;
            
            // Without this guard, a recipe with no ingredients would throw in Select. Here
            // obj.ingredients is simply left as the new instance has it.
            if (!ReferenceEquals(ingredients, null))
            {
                obj.ingredients = new ProductList(ingredients.Select(i => i.Get()));
            }
            if (!ReferenceEquals(result, null))
            {
                obj.result = new ProductList(result.Select(i => i.Get()));
            }

            // Each module name must resolve to a Building asset. The resolved sequence is then
            // frozen into an array.
            obj.requiredModules = ContentCreationUtil.ResolveGameDataAssets<Building>(requiredModules).ToArray();
            obj.SvgIcon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
        }
    }
}
