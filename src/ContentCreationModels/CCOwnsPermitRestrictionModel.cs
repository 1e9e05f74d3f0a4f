/*
 * Model for OwnsPermitRestriction. Besides the base validation error it copies onto obj an array
 * of tile tags to validate and two switches, both starting true, for connection tiles and untagged
 * affected tiles.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(OwnsPermitRestriction))]
    public class CCOwnsPermitRestrictionModel : CCBuildingPlacementRestrictionModelBase<OwnsPermitRestriction>
    {
        public string[] validateAffectedTilesWithTags;
        public bool validateConnectionTiles = true;
        public bool validateAffectedTilesWithNoTag = true;

        public override void LoadData()
        {
            base.LoadData();
            obj.validateConnectionTiles = validateConnectionTiles;
            obj.validateAffectedTilesWithTags = validateAffectedTilesWithTags;
            obj.validateAffectedTilesWithNoTag = validateAffectedTilesWithNoTag;
        }
    }
}
