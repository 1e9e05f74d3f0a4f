/*
 * Configures Upkeep: the monthly amount is resolved as a Formula and both analysis items as
 * game-data assets. The two condition flags are copied and default to true.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(Upkeep))]
public class CCCUpkeepModel : ContentCreationComponentModel<Upkeep>
{
    public string monthlyUpkeep;
    public bool requireCanWorkState = true;
    public bool onlyIfUserEnabled = true;
    /// <summary>
    /// Unlike the recipe-user analysis items, these two names have no defaults.
    /// </summary>
    public string upkeepAnalysisItemDef;
    public string uptimeAnalysisItemDef;
    protected override void _LoadData(Upkeep component)
    {
        component.monthlyUpkeep = ContentCreationUtil.ResolveGameDataAsset<Formula>(monthlyUpkeep);
        component.requireCanWorkState = requireCanWorkState;
        component.onlyIfUserEnabled = onlyIfUserEnabled;
        component.upkeepAnalysisItemDef = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(upkeepAnalysisItemDef);
        component.uptimeAnalysisItemDef = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(uptimeAnalysisItemDef);
    }
}
}
