/*
 * Model for InOwnerWaterBodyRestriction with only the inherited validation error.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(InOwnerWaterBodyRestriction))]
    public class CCInOwnerWaterBodyRestrictionModel : CCBuildingPlacementRestrictionModelBase<InOwnerWaterBodyRestriction>
    {
    }
}
