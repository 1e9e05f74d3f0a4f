/*
 * Passes the name format string onto a BuildingNameGenerator; the generator's name-state fields
 * are exempted from missing-field validation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingNameGenerator))]
[CCMValidationSupressMissingFields("nameUpToDate", "usingCustomName")]
public class CCCBuildingNameGeneratorModel : ContentCreationComponentModel<BuildingNameGenerator>
{
    /// <summary>
    /// Used when the JSON does not supply a format.
    /// </summary>
    public string nameFormat = "%n %i";
    protected override void _LoadData(BuildingNameGenerator component)
    {
        component.nameFormat = nameFormat;
    }
}
}
