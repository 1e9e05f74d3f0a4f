/*
 * Fills a ProductTag asset from authored data: the implied tag names are resolved to ProductTag
 * assets and stored as an array, and the onlyImplicit flag is copied across.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ProductTag))]
    public class CCProductTagModel : CCSingleSOModel<ProductTag>
    {
        public bool onlyImplicit;
        public string[] impliedTags;
        
        public override void LoadData()
        {
            obj.impliedTags = ContentCreationUtil.ResolveGameDataAssets<ProductTag>(impliedTags).ToArray();
            obj.onlyImplicit = onlyImplicit;
        }
    }
}
