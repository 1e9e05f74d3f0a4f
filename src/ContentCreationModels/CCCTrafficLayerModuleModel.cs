/*
 * Copies a cooling value for TrafficLayerModule from content data.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(TrafficLayerModule))]
    public class CCCTrafficLayerModuleModel : ContentCreationComponentModel<TrafficLayerModule>
    {
        /// <summary>
        /// The default is integer division: 65535 / 3 = 21845. It is a constant that fits in a
        /// ushort.
        /// </summary>
        public ushort cooling = ushort.MaxValue/3;
        protected override void _LoadData(TrafficLayerModule component)
        {
            component.cooling = cooling;
        }
    }
}
