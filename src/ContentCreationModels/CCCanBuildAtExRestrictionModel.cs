/*
 * Model for CanBuildAtExRestriction. On top of the base validation error it carries a minimum
 * water depth, two tile validation switches that start true and a water tag that starts as Water,
 * and LoadData copies all of them onto obj.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(CanBuildAtExRestriction))]
    public class CCCanBuildAtExRestrictionModel : CCBuildingPlacementRestrictionModelBase<CanBuildAtExRestriction>
    {
        public int minimumWaterDepth;
        public bool validateConnectionTiles = true;
        public bool validateAffectedTilesWithNoTag = true;
        public string waterTag = "Water";

        public override void LoadData()
        {
            base.LoadData();
            obj.minimumWaterDepth = minimumWaterDepth;
            obj.validateConnectionTiles = validateConnectionTiles;
            obj.validateAffectedTilesWithNoTag = validateAffectedTilesWithNoTag;
            obj.waterTag = waterTag;
        }
    }
}
