/*
 * Maps HouseVisualization to content data. The empty _LoadData leaves the component unchanged.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(HouseVisualization))]
    public class CCCResidentialBuildingVisualizationModel : ContentCreationComponentModel<HouseVisualization>
    {
        protected override void _LoadData(HouseVisualization component)
        {
        }
    }
}
