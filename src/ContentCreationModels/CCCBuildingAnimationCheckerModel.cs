/*
 * Copies the JSON animation settings onto a BuildingEffectsChecker and always switches its forced
 * effects value on, whatever the loaded data says.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingEffectsChecker))]
public class CCCBuildingAnimationCheckerModel : ContentCreationComponentModel<BuildingEffectsChecker>
{
    public bool offsetAnimations = true;
    public float updateInterval = 1f;
    protected override void _LoadData(BuildingEffectsChecker component)
    {
        // Set unconditionally; no model field controls this value.
        component.forceEffectsValue = true;
        component.offsetAnimations = offsetAnimations;
        component.averageUpdateInterval = updateInterval;
    }
}
}
