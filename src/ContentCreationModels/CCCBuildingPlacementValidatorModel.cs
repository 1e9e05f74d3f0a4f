/*
 * Resolves the restriction names from JSON into BuildingPlacementRestriction game-data assets and
 * stores them as an array on a BuildingPlacementValidator.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingPlacementValidator))]
public class CCCBuildingPlacementValidatorModel : ContentCreationComponentModel<BuildingPlacementValidator>
{
    public string[] restrictions;

    protected override void _LoadData(BuildingPlacementValidator component)
    {
        component.restrictions = ContentCreationUtil.ResolveGameDataAssets<BuildingPlacementRestriction>(restrictions).ToArray();
    }
}
}
