/*
 * Base model for placement restrictions; LoadData copies the validation error text onto obj.
 */
namespace ProjectAutomata.ContentCreationModels
{
    public class CCBuildingPlacementRestrictionModelBase<T> : CCSingleSOModel<T> where T:BuildingPlacementRestriction
    {
        public string validationError;

        public override void LoadData()
        {
            obj.validationError = validationError;
        }
    }
}
