/*
 * Model for AdjacentToNetworkRestriction; it copies the inherited validation error and a network
 * name onto the restriction obj.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(AdjacentToNetworkRestriction))]
    public class CCAdjacentToNetworkRestrictionModel : CCBuildingPlacementRestrictionModelBase<AdjacentToNetworkRestriction>
    {
        public string networkName;

        public override void LoadData()
        {
            base.LoadData();
            obj.networkName = networkName;
        }
    }
}
