/*
 * Previews a recipe while the pointer is over a list row and restores the list's current recipe
 * when it leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UI.DataBindings;

namespace ProjectAutomata {
	public class FactoryRecipeHoverUIHelper : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

		[Header("Options")]
		public RecipeUIViewHelper view;
		public DataBindingListElement listElement;
		public UIRecipeListBinding recipeListBinding;

		public void OnPointerEnter(PointerEventData eventData) {

			// The explicit cast throws InvalidCastException if the element's cached object is of
			// another type.
			var entry = (UIRecipeListBinding.RecipeListEntry)listElement.cachedObject;
			view.recipe = entry.recipe;
		}

		public void OnPointerExit(PointerEventData eventData) {
			recipeListBinding.SetCurrentRecipeToView();
		}
	}
}
