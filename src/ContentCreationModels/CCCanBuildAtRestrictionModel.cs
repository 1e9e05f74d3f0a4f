/*
 * Model for CanBuildAtRestriction with only the inherited validation error.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(CanBuildAtRestriction))]
    public class CCCanBuildAtRestrictionModel : CCBuildingPlacementRestrictionModelBase<CanBuildAtRestriction>
    {
    }
}
