/*
 * Tree task that gets the first recipe listed for the product in its shared variable unlocked,
 * using its base task's research flow.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
    [TaskCategory("Rise of Industry")]
    [TaskName("Unlock Next Product")]
    public class UnlockNextProductAction : UnlockRecipeAction
    {
        public SharedProductDefinition product;

        protected override Recipe GetRecipeToUnlock()
        {
            return RecipeDatabase.instance.GetRecipes(product.Value)[0];
        }
    }
}
