/*
 * Model for WithinOwnerRange with only the inherited validation error.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(WithinOwnerRange))]
    public class CCWithinOwnerRangeModel : CCBuildingPlacementRestrictionModelBase<WithinOwnerRange>
    {
    }
}
