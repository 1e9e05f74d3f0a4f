/*
 * Loads TileHighlight settings: resource node names become ResourceNode assets, and the radius,
 * colour and vertical offset are copied.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(TileHighlight))]
public class CCCTileHighlightModel : ContentCreationComponentModel<TileHighlight>
{
    [CCMValidationFieldAlias("highlightedResourceNodes")]
    public string[] highlightedResourceNodes;
    [CCMValidationFieldAlias("radius")]
    public float radius = -1;
    /// <summary>
    /// Default is white with an alpha of 0.35.
    /// </summary>
    public Color highlightColor = new Color(1,1,1, 0.35f);
    public float yOffset;
    protected override void _LoadData(TileHighlight component)
    {
        component.highlightedResourceNodes = ContentCreationUtil.ResolveGameDataAssets<ResourceNode>(highlightedResourceNodes).ToArray();
        component.radius = radius;
        // The model's yOffset feeds the component's heightOffset.
        component.heightOffset = yOffset;
        component.highlightColor = highlightColor;
    }
}
}
