/*
 * Building model with no fields of its own, kept out of the entity lookup table.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Building), registerLookup = false)]
    public class CCBuildingBlankModel : CCBuildingModelBase
    {
    }
}
