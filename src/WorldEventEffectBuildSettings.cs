using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// The objects a scenario picked for one event effect; a list left null means none were
    /// picked, and the effect's filter chooses instead.
    /// </summary>
    public struct WorldEventEffectBuildSettings
    {
        public IList<Recipe> recipes;
        public IList<Building> buildings;
        public IList<ProductDefinition> products;
    }
}
