/*
 * Sets a BuildingTopology's affected tiles either from a rectangle given by four offsets or from
 * an explicit list of entries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingTopology))]
[CCMValidationSupressMissingFields("affectedTiles")]
public class CCCBuildingTopologyModel : ContentCreationComponentModel<BuildingTopology>
{
    public int xMinOffset;
    public int xMaxOffset;
    public int yMinOffset;
    public int yMaxOffset;
    private BuildingTopologyEntry[] toplogyOverride;
    protected override void _LoadData(BuildingTopology component)
    {
        // A null or empty override falls back to the rectangle, so the four offsets only matter
        // when no entries are given.
        if(toplogyOverride == null || toplogyOverride.Length == 0)
        {
            component.InitFromRect(xMinOffset, xMaxOffset, yMinOffset, yMaxOffset);
        }
        else
        {
            component.affectedTiles = toplogyOverride;
        }
    }
}
}
