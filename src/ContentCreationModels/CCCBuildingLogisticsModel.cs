/*
 * Copies two logistics flags from JSON onto BuildingLogistics. The accepted and outgoing product
 * fields are exempted from missing-field validation because this model declares neither.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[CCMValidationSupressMissingFields("acceptedProducts", "outgoingProducts")]
[ContentCreationComponentModel(componentType = typeof(BuildingLogistics))]
public class CCCBuildingLogisticsModel : ContentCreationComponentModel<BuildingLogistics>
{
    public bool canAcceptAndProvideAll;
    public bool isOnlyAccessibleForOwner;
    protected override void _LoadData(BuildingLogistics component)
    {
        component.canAcceptAndProvideAll = canAcceptAndProvideAll;
        component.isOnlyAccessibleForOwner = isOnlyAccessibleForOwner;
    }
}
}
