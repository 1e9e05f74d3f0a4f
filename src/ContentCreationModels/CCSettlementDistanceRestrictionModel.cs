/*
 * Model for SettlementDistanceRestriction; it copies minimum and maximum distance and resolves the
 * distance formula by name through game data.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(SettlementDistanceRestriction))]
    public class CCSettlementDistanceRestrictionModel : CCBuildingPlacementRestrictionModelBase<SettlementDistanceRestriction>
    {
        public int minDistance;
        public int maxDistance;
        public string distanceFormula;

        public override void LoadData()
        {
            base.LoadData();
            obj.minDistance = minDistance;
            obj.maxDistance = maxDistance;
            // A null or empty formula name gives a null formula without any lookup.
            obj.distanceFormula = ContentCreationUtil.ResolveGameDataAsset<Formula>(distanceFormula);
        }
    }
}
