/*
 * Model for ConnectedToNetworkRestriction; it copies the inherited validation error and a network
 * name onto the restriction obj.
 */
using ProjectAutomata.ContentCreationModels;

namespace ProjectAutomata.ContentCreationModels

{
    [ContentCreationModelAttribute(entityType = typeof(ConnectedToNetworkRestriction))]
    public class CCConnectedToNetworkRestrictionModel : CCBuildingPlacementRestrictionModelBase<ConnectedToNetworkRestriction>
    {
        public string networkName;

        public override void LoadData()
        {
            base.LoadData();
            obj.networkName = networkName;
        }
    }
}
