/*
 * Generic loader shared by recipe-using components such as factories and gatherer hubs. It
 * resolves recipe, analysis-item and product-icon names to game-data assets and copies the numeric
 * settings. Runtime production statistics are exempted from missing-field validation.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[CCMValidationSupressMissingFields("producedLastMonth", "producedThisMonth", "totalProduced", "currentProducedAverage", "openReservations", "producedLastMonth", "productIcon", "onRecipeChanged")]
public class CCCRecipeUserModelBase<T> : ContentCreationComponentModel<T> where T : RecipeUser
{
    public string initialRecipe;
    
    /// <summary>
    /// Has no initializer, so it stays 0 unless the JSON sets it.
    /// </summary>
    public float productionSpeed;
    public string[] availableRecipes;
    /// <summary>
    /// These name defaults apply when the JSON omits them, so their lookups run even for minimal
    /// data.
    /// </summary>
    public string productionAnalysisItemDef = "UnitsProduced";
    public string efficiencyAnalysisItemDef = "BuildingEfficiency";
    public string productIconPrefab = "ProductIcon";
    public float productIconUpdaterInterval = 1f;
    protected override void _LoadData(T component)
    {
        
        component.initialRecipe = ContentCreationUtil.ResolveGameDataAsset<Recipe>(initialRecipe);
        component.productionSpeed = productionSpeed;
        // Every listed name is resolved as a Recipe and stored as an array.
        component.availableRecipes = ContentCreationUtil.ResolveGameDataAssets<Recipe>(availableRecipes).ToArray();
        component.productionAnalysisItemDef = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(productionAnalysisItemDef);
        component.efficiencyAnalysisItemDef = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(efficiencyAnalysisItemDef);
        // The icon prefab is found in game data under the ProductIcon type, not as a plain asset.
        component.productIconPrefab = ContentCreationUtil.ResolveGameDataAsset<ProductIcon>(productIconPrefab);
        component.productIconUpdaterInterval = productIconUpdaterInterval;

    }
}
}
