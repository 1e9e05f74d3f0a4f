/*
 * Model for ValidResidentialLocation with only the inherited validation error.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(ValidResidentialLocation))]
    public class CCValidResidentialLocationModel : CCBuildingPlacementRestrictionModelBase<ValidResidentialLocation>
    {
    }
}
