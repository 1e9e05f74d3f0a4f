using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    /// <summary>
    /// These fields are never copied in LoadData, so only validationError reaches the restriction.
    /// </summary>
    [ContentCreationModelAttribute(entityType = typeof(CanBuildAtExRestriction))]
    public class CCCanBuildAtExRestrictionModel : CCBuildingPlacementRestrictionModelBase<CanBuildAtExRestriction>
    {
        public int minimumWaterDepth;
        public bool validateConnectionTiles = true;
        public bool validateAffectedTilesWithNoTag = true;
        public string waterTag = "Water";
    }
}
