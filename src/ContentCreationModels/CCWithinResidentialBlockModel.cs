/*
 * Model for WithinResidentialBlock with only the inherited validation error.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(WithinResidentialBlock))]
    public class CCWithinResidentialBlockModel : CCBuildingPlacementRestrictionModelBase<WithinResidentialBlock>
    {
    }
}
