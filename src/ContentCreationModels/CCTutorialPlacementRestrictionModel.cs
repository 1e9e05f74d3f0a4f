/*
 * Model for TutorialPlacementRestriction with no data beyond the inherited validation error.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(TutorialPlacementRestriction))]
    public class CCTutorialPlacementRestrictionModel : CCBuildingPlacementRestrictionModelBase<TutorialPlacementRestriction>
    {
    }
}
