/*
 * Flattens a recipe into fixed slots for UI binding: up to three ingredients, up to three results,
 * and their storage counts from the configured building. Each frame, Update computes the effective
 * production time as the recipe's game days divided by the building recipe user's speed. It calls
 * UpdateRecipeUi to refresh the slot fields only when the recipe or that time has changed. Storage
 * counts are read every frame while a recipe is set, using the has-flags that UpdateRecipeUi last
 * set. Entries beyond the third are never shown.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata {
	/// <summary>
	/// Handles the data context for displaying recipes.
	/// </summary>
	public class RecipeUIViewHelper : MonoBehaviour {
		#region fields

		/// <summary>
		/// These hold the recipe and production time that Update saw on the previous frame, so it
		/// can detect changes.
		/// </summary>
		private Recipe _oldRecipe;
		private float _oldProductionTime;
		private LazyComponentRef<RecipeUser> _recipeUser;

		[Header("Config")]
		public Recipe recipe;

		public Building building;

		[Header("UI Binding Fields")] 
		public ProductDefinition ingredient1;
		public ProductDefinition ingredient2;
		public ProductDefinition ingredient3;
		
		public SVGImporter.SVGAsset ingredient1Image;
		public SVGImporter.SVGAsset ingredient2Image;
		public SVGImporter.SVGAsset ingredient3Image;

		public string ingredient1Name;
		public string ingredient2Name;
		public string ingredient3Name;

		public int ingredient1Amt;
		public int ingredient2Amt;
		public int ingredient3Amt;
		
		public int ingredient1InStorage;
		public int ingredient2InStorage;
		public int ingredient3InStorage;

		public bool hasIngredient1;
		public bool hasIngredient2;
		public bool hasIngredient3;
		
		public bool hasProductStorage;

		public string ingredient1Tooltip;
		public string ingredient2Tooltip;
		public string ingredient3Tooltip;

		public SVGImporter.SVGAsset result1Image;
		public int result1InStorageAmt;
		public string result1Name;
		public int result1Amt;

		public SVGImporter.SVGAsset result2Image;
		public int result2InStorageAmt;
		public string result2Name;
		public int result2Amt;

		public SVGImporter.SVGAsset result3Image;
		public int result3InStorageAmt;
		public string result3Name;
		public int result3Amt;

		public bool hasResult1;
		public bool hasResult2;
		public bool hasResult3;

		public ProductDefinition result1;
		public ProductDefinition result2;
		public ProductDefinition result3;

		public SVGImporter.SVGAsset recipeImage;
		public string recipeName;
		public float recipeDays;

		/// <summary>
		/// Each pair of flags splits an amount into one, two, or three or more. For example,
		/// result1Amt 2 makes the 2-or-more flag true and the 3-or-more flag false. An empty result
		/// slot holds -1, so both of its flags are false.
		/// </summary>
		public bool result1AmtIs2OrMore
		{
			get
			{
				return this.result1Amt > 1;
			}
		}

		public bool result1AmtIs3OrMore
		{
			get
			{
				return this.result1Amt > 2;
			}
		}

		public bool result2AmtIs2OrMore
		{
			get
			{
				return this.result2Amt > 1;
			}
		}

		public bool result2AmtIs3OrMore
		{
			get
			{
				return this.result2Amt > 2;
			}
		}

		public bool result3AmtIs2OrMore
		{
			get
			{
				return this.result3Amt > 1;
			}
		}

		public bool result3AmtIs3OrMore
		{
			get
			{
				return this.result3Amt > 2;
			}
		}

		public bool ingredient1AmtIs2OrMore
		{
			get
			{
				return this.ingredient1Amt > 1;
			}
		}

		public bool ingredient1AmtIs3OrMore
		{
			get
			{
				return this.ingredient1Amt > 2;
			}
		}

		public bool ingredient2AmtIs2OrMore
		{
			get
			{
				return this.ingredient2Amt > 1;
			}
		}

		public bool ingredient2AmtIs3OrMore
		{
			get
			{
				return this.ingredient2Amt > 2;
			}
		}

		public bool ingredient3AmtIs2OrMore
		{
			get
			{
				return this.ingredient3Amt > 1;
			}
		}

		public bool ingredient3AmtIs3OrMore
		{
			get
			{
				return this.ingredient3Amt > 2;
			}
		}

		public string recipeDaysString
		{
			get
			{
				// Shows up to two decimals with trailing zeros dropped, so 2.5 shows as 2.5 and
				// 3.0 shows as 3, using the current culture's separator.
				return recipeDays.ToString("0.##");
			}
		}

		/// <summary>
		/// Null when no building is set, which makes Update fall back to a speed of 1.
		/// </summary>
		private RecipeUser recipeUser { get { return building ? _recipeUser.Get(building) : null; } }

		#endregion

		#region public methods

		public void OpenRecipeBook(ProductDefinition ingredient)
		{
			RecipeBookUI.instance.SelectProduct(ingredient);
		}

		public void Update()
		{
			// With no recipe the time is infinity. For example, 4 game days at speed 2 gives 2
			// days, and a speed of 0 also yields infinity.
			var time = recipe?.gameDays ?? float.PositiveInfinity;
			time /= recipeUser?.GetFinalProductionSpeed() ?? 1f;

			bool different = recipe != _oldRecipe;
			// Mathf.Approximately keeps tiny floating-point drift in the speed from triggering a
			// full refresh.
			bool speedChange = !Mathf.Approximately(time, _oldProductionTime);

			// These are stored before the check, so the next frame compares against this frame's
			// values even when no refresh runs.
			_oldRecipe = recipe;
			_oldProductionTime = time;

			// UpdateRecipeUi reads recipe directly, so it runs only while a recipe is set and
			// it or the time differs from the old one.
			if (recipe && (different || speedChange))
			{
				UpdateRecipeUi(time);
			}

			if (recipe)
			{
				// Counts are read every frame, not only when something changes, because stock does
				// not depend on the recipe or the time.
				var productStorage = building?.GetComponent<IProductStorage>();
				hasProductStorage = productStorage != null;

				if (hasProductStorage)
				{
					// When the recipe changes, UpdateRecipeUi runs earlier in the same frame, so
					// these flags match the current recipe. They guard each index; for example, a
					// recipe with one ingredient never reads entries[1].
					ingredient1InStorage =
						hasIngredient1 ? productStorage.Count(recipe.ingredients.entries[0].definition) : 0;
					ingredient2InStorage =
						hasIngredient2 ? productStorage.Count(recipe.ingredients.entries[1].definition) : 0;
					ingredient3InStorage =
						hasIngredient3 ? productStorage.Count(recipe.ingredients.entries[2].definition) : 0;

					result1InStorageAmt = hasResult1
						? productStorage.Count(recipe.result.entries[0].definition)
						: 0;
					result2InStorageAmt = hasResult2
						? productStorage.Count(recipe.result.entries[1].definition)
						: 0;
					result3InStorageAmt = hasResult3
						? productStorage.Count(recipe.result.entries[2].definition)
						: 0;
				}
			}
		}

		/// <summary>
		/// Update recipe UI.
		/// </summary>
		/// <param name="productionTime">Production time.</param>
		private void UpdateRecipeUi(float productionTime)
		{
			// Slot n is filled only when there are at least n entries. For example, two
			// ingredients fill slots 1 and 2 and leave slot 3 as null, 0 and empty.
			hasIngredient1 = recipe.ingredients.entries.Count > 0;
			hasIngredient2 = recipe.ingredients.entries.Count > 1;
			hasIngredient3 = recipe.ingredients.entries.Count > 2;

			ingredient1 = hasIngredient1 ? recipe.ingredients.entries[0].definition : null;
			ingredient2 = hasIngredient2 ? recipe.ingredients.entries[1].definition : null;
			ingredient3 = hasIngredient3 ? recipe.ingredients.entries[2].definition : null;

			hasResult1 = recipe.result.entries.Count > 0;
			hasResult2 = recipe.result.entries.Count > 1;
			hasResult3 = recipe.result.entries.Count > 2;

			ingredient1Image = hasIngredient1 ? recipe.ingredients.entries[0].definition.svgIcon : null;
			ingredient2Image = hasIngredient2 ? recipe.ingredients.entries[1].definition.svgIcon : null;
			ingredient3Image = hasIngredient3 ? recipe.ingredients.entries[2].definition.svgIcon : null;

			ingredient1Amt = hasIngredient1 ? recipe.ingredients.entries[0].amount : 0;
			ingredient2Amt = hasIngredient2 ? recipe.ingredients.entries[1].amount : 0;
			ingredient3Amt = hasIngredient3 ? recipe.ingredients.entries[2].amount : 0;

			// Empty result slots get -1, while empty ingredient slots get 0.
			result1Amt = hasResult1 ? recipe.result.entries[0].amount : -1;
			result2Amt = hasResult2 ? recipe.result.entries[1].amount : -1;
			result3Amt = hasResult3 ? recipe.result.entries[2].amount : -1;

			result1Image = hasResult1 ? recipe.result.entries[0].definition.svgIcon : null;
			result1Name = hasResult1 ? recipe.result.entries[0].definition.productName : string.Empty;

			result2Image = hasResult2 ? recipe.result.entries[1].definition.svgIcon : null;
			result2Name = hasResult2 ? recipe.result.entries[1].definition.productName : string.Empty;

			result3Image = hasResult3 ? recipe.result.entries[2].definition.svgIcon : null;
			result3Name = hasResult3 ? recipe.result.entries[2].definition.productName : string.Empty;

			result1 = hasResult1 ? recipe.result.entries[0].definition : null;
			result2 = hasResult2 ? recipe.result.entries[1].definition : null;
			result3 = hasResult3 ? recipe.result.entries[2].definition : null;

			ingredient1Name = hasIngredient1 ? recipe.ingredients.entries[0].definition.productName : string.Empty;
			ingredient2Name = hasIngredient2 ? recipe.ingredients.entries[1].definition.productName : string.Empty;
			ingredient3Name = hasIngredient3 ? recipe.ingredients.entries[2].definition.productName : string.Empty;

			recipeImage = recipe.SvgIcon;
			// ToUpper uses the current culture's casing rules.
			recipeName = recipe.Title.ToUpper();
			// recipeDays holds the speed-adjusted time, not the recipe's raw game days.
			recipeDays = productionTime;
		}
		#endregion
	}
}
