/*
 * Provides the generic gatherer-hub loader on top of recipe-user loading and registers it for
 * GathererHub. The recipe settings are applied first, then the rebuild flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(GathererHub))]
public class CCCGathererHubModel : CCCGathererHubModelBase<GathererHub>
{
    
}

public class CCCGathererHubModelBase<T> : CCCRecipeUserModelBase<T> where T : GathererHub
{
    public bool rebuildHarvestersAccordingToRecipe;
    protected override void _LoadData(T component)
    {
        base._LoadData(component);
        component.rebuildHarvestersAccordingToRecipe = rebuildHarvestersAccordingToRecipe;

    }
}
}
