/*
 * Copies the building panel name from JSON onto a RegionCenter as a string, without resolving it
 * to any asset.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(RegionCenter))]
public class CCCRegionCenterModel : ContentCreationComponentModel<RegionCenter>
{
    public string buildingPanelName;
    protected override void _LoadData(RegionCenter component)
    {
        component.buildingPanelName = buildingPanelName;
    }
}
}
