/*
 * Copies tile-preview settings onto BuildingPreviewVisualizeTiles. The tag and the two vectors
 * pass through as read, while the material name is looked up as an asset.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingPreviewVisualizeTiles))]
public class CCCBuildingPreviewVisualizeTilesModel : ContentCreationComponentModel<BuildingPreviewVisualizeTiles>
{
    public string targetTag;
    public string material;
    public Vector3 cubeScale;
    public Vector3 cubeOffset;
    protected override void _LoadData(BuildingPreviewVisualizeTiles component)
    {
        component.targetTag = targetTag;
        // Resolved through the plain asset lookup, not the game-data lookup used for most
        // references in these models.
        component.material = ContentCreationUtil.ResolveAsset<Material>(material);
        component.cubeScale = cubeScale;
        component.cubeOffset = cubeOffset;
    }
}
}
