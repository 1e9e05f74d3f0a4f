namespace ProjectAutomata
{
    /// <summary>
    /// What an event effect changes. Read from content by name.
    /// </summary>
    public enum WorldEventEffectType
    {
        ProductPrice,
        Demand,
        BuildingEfficiency,
        Upkeep,
        BuildingCost,
        RecipeProduction,
        DispatchCost,
        NetworkSpeed,
        PermitCost,
        LoanIntereset,
        StateSoldProductsPrice,
        StateBoughtProductsPrice,
        ResearchSpeed,
        Population,
        Fine,
        Grant
    }
}
