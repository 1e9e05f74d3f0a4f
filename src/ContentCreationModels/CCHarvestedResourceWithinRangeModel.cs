/*
 * Model for HarvestedResourceWithinRange with no data beyond the inherited validation error.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(HarvestedResourceWithinRange))]
    public class CCHarvestedResourceWithinRangeModel : CCBuildingPlacementRestrictionModelBase<HarvestedResourceWithinRange>
    {
    }
}
