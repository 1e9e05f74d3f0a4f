/*
 * Sets a building tag's implicit-only flag and, when names are given, resolves its implied tags;
 * with no impliedTags the asset keeps its current list.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(BuildingTag))]
    public class CCBuildingTagModel : CCSingleSOModel<BuildingTag>
    {
        public bool onlyImplicit;
        public string[] impliedTags;

        public override void LoadData()
        {
            obj.onlyImplicit = onlyImplicit;
            if (impliedTags != null)
            {
                obj.impliedTags = ContentCreationUtil.ResolveGameDataAssets<BuildingTag>(impliedTags).ToArray();
            }
        }
    }
}
