/*
 * Loads efficiency settings onto a BuildingEfficiency: the two modifier tables are copied, unlock
 * names are resolved to TechTreeUnlock assets, and the starting index is passed through.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(BuildingEfficiency))]
public class CCCBuildingEfficiencyModel : ContentCreationComponentModel<BuildingEfficiency>
{
    public float[] basicEfficiencyModifierValues = new float[]{0.25f, 0.5f, 0.75f, 1, 1.25f, 1.5f, 2};
    public float[] upkeepModifierValues = new float[]{0f, 0.4f, 0.6f, 0.8f, 1, 1.5f, 2};
    public string[] unlocks;

    /// <summary>
    /// With the default tables, index 3 points at 1 in the efficiency values and 0.8 in the upkeep
    /// values.
    /// </summary>
    public int initialEfficiencyIndex = 3;
    protected override void _LoadData(BuildingEfficiency component)
    {
        // ToArray hands the component a new array, so later edits to the model's array do not
        // reach it.
        component.basicEfficiencyModifierValues = basicEfficiencyModifierValues.ToArray();
        component.upkeepModifierValues = upkeepModifierValues.ToArray();
        // Null or empty names become null entries instead of lookups, so each unlock stays at the
        // same position as its name.
        component.unlocks = unlocks.Select(x => string.IsNullOrEmpty(x) ? null : GameData.instance.GetAsset<TechTreeUnlock>(x)).ToArray();
        component.initialEfficiencyIndex = initialEfficiencyIndex;

    }
}
}
