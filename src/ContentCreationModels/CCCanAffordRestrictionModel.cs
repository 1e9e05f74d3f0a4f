/*
 * Model for CanAffordRestriction, carrying only the validation error inherited from the base.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(CanAffordRestriction))]
    public class CCCanAffordRestrictionModel : CCBuildingPlacementRestrictionModelBase<CanAffordRestriction>
    {
    }
}
