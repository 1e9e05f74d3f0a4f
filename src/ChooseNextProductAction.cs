/*
 * Picks the next product to work on for the current goal. It walks the goal product's first recipe
 * depth first and chooses the first ingredient whose daily net production falls short of that
 * recipe's daily use, recording the product that needs it as the parent. If nothing falls short,
 * the goal product itself is chosen with no parent.
 */
using BehaviorDesigner.Runtime.Tasks;
namespace ProjectAutomata {
	[TaskCategory("Rise of Industry")]
	[TaskName("Choose Next Product")]
	public class ChooseNextProductAction : AiPlayerAction {

		public SharedAiProductGoal productGoal;
		public SharedProductDefinition result;
		public SharedProductDefinition parentProduct;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			result.Value = productGoal.Value.product;
			// Cleared so that a parent from an earlier run is not kept when the goal product
			// itself is chosen.
			parentProduct.Value = null;
			ProductDefinition neededIngredient, neededFor;
			if (NeedsIngredient(state.player.zones, result.Value, out neededIngredient, out neededFor)) {
				result.Value = neededIngredient;
				parentProduct.Value = neededFor;
			}
			return TaskStatus.Success;
		}

		bool NeedsIngredient(IProductionTracker production, ProductDefinition product, out ProductDefinition neededIngredient, out ProductDefinition neededFor) {
			neededIngredient = null;
			neededFor = null;
			var recipes = RecipeDatabase.instance.GetRecipes(product);
			var recipe = recipes[0];
			foreach (var ingredient in recipe.ingredients) {
				// Recursing before testing this ingredient means a shortfall deeper in the chain
				// is chosen ahead of this one.
				if (NeedsIngredient(production, ingredient.definition, out neededIngredient, out neededFor)) {
					return true;
				}
				// Daily use for one recipe: for example, 4 units over 2 game days gives 2 per day.
				var usage = ingredient.amount / recipe.gameDays;
				if (production.GetDailyNetProduction(ingredient.definition) < usage) {
					neededIngredient = ingredient.definition;
					neededFor = product;
					return true;
				}
			}
			return false;
		}
	}
}
