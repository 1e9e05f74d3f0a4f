/*
 * Hands the deserialized waypoint sets straight to the ConnectivityWaypointSet component as the
 * same array reference, with no conversion.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ConnectivityWaypointSet))]
    public class CCConnectivityWaypointSetModel : CCGameObjectEntityModel<ConnectivityWaypointSet>
    {
        public ConnectivityWaypointSet.WaypointSet[] pointSets;

        public override void LoadData()
        {
            obj.pointSets = pointSets;
        }
    }
}
