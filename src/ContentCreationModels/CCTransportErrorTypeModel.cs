/*
 * Loads a TransportErrorType asset by resolving its notification name from game data and storing
 * the result on obj.
 */
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(TransportErrorType))]
    public class CCTransportErrorTypeModel : CCSingleSOModel<TransportErrorType>
    {
        public string notification;
        public override void LoadData()
        {
            obj.notification = ContentCreationUtil.ResolveGameDataAsset<NotificationSpecification>(notification);
        }
    }
}
