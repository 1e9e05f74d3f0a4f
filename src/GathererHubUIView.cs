/*
 * Exposes the recipe user as a GathererHub and reports whether any harvester modules exist.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public class GathererHubUIView : RecipeUserUIView
    {
        public GathererHub hub => recipeUser as GathererHub;

        public bool hasHarvesters => moduleOwner?.moduleCount > 0;
    }
}
