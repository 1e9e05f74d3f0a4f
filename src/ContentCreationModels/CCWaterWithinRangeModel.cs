/*
 * Model for WaterWithinRange; it copies the inherited validation error and an integer range onto
 * obj.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(WaterWithinRange))]
    public class CCWaterWithinRangeModel : CCBuildingPlacementRestrictionModelBase<WaterWithinRange>
    {
        public int range;

        public override void LoadData()
        {
            base.LoadData();
            obj.range = range;
        }
    }
}
