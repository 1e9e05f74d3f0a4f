/*
 * Exposes the recipe user as a Farm and reports whether any farm modules exist.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public class FarmUIView : RecipeUserUIView
    {
        public Farm farm =>
            recipeUser as Farm;

        public bool hasFarms => moduleOwner?.moduleCount > 0;
    }
}
