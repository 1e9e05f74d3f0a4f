/*
 * Sets the producer building's recipe to the first recipe of the chosen product. It fails when no
 * producer is set. It succeeds without changes when the building has no recipe user or is in the
 * gatherer category.
 */
using BehaviorDesigner.Runtime.Tasks;
namespace ProjectAutomata {
	[TaskCategory("Rise of Industry")]
	[TaskName("Set Recipe")]
	public class SetRecipe : AiPlayerAction {

		public BuildingCategory gathererCategory;
		public SharedProductDefinition product;
		public SharedBuilding producer;

		protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state) {
			var building = producer.Value;
			if (ReferenceEquals(building, null)) {
				return TaskStatus.Failure;
			}
			if (ReferenceEquals(building.recipeUser, null)) {
				return TaskStatus.Success;
			}
			if (!building.category.IsInCategory(gathererCategory)) {
				var recipes = RecipeDatabase.instance.GetRecipes(product.Value);
				var recipe = recipes[0];
				building.recipeUser.currentRecipe = recipe;
			}
            return TaskStatus.Success;
        }
	}
}
