/*
 * Builds a browsable index of every product from game data and drives a recipe-book panel over it.
 * Products are grouped into a two-level tree: configured building categories, each holding one
 * sub-category per building. Selecting a product shows either the recipes that make it or, in
 * reverse mode, the recipes that use it. Start must run before any selection, because it creates
 * every collection the other methods read. Selection state lives in isSelected flags on the
 * Product and Category objects and in currentRecipes, currentRecipeIndex and
 * currentRecipeBuilding. Product switches are recorded on a back stack that GoBack replays, and
 * Update rebuilds searchResults when the search text changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
	public class RecipeBookUI : MonoBehaviour
	{
		/// <summary>
		/// One search hit: the matched product plus its name with a leading bold tag, built in
		/// Update.
		/// </summary>
		[Serializable]
		public class SearchResult
		{
			public RecipeBookUI.Product product;

			public string resultString;
		}

		/// <summary>
		/// A node of the category tree; top-level nodes have no parent and a sub-category per
		/// building, while building nodes carry the products that building makes.
		/// </summary>
		[Serializable]
		public class Category
		{
			public RecipeBookUI.Category parent;

			public string _categoryName;

			public List<RecipeBookUI.Category> subCategories;

			public List<RecipeBookUI.Product> products;

			public bool isSelected;

			public SVGImporter.SVGAsset icon;

			public string categoryName
			{
				get
				{
					return this._categoryName;
				}
			}

			public Category()
			{
				this.subCategories = new List<RecipeBookUI.Category>();
				this.products = new List<RecipeBookUI.Product>();
			}
		}

		/// <summary>
		/// Per-product cross-reference built once in Start from the recipe database: recipes and
		/// buildings that produce it and recipes that consume it.
		/// </summary>
		[Serializable]
		public class Product
		{
			public ProductDefinition definition;

			public List<Recipe> originRecipes;

			public List<Building> originBuildings;

			public List<Recipe> usedInRecipes;

			public bool isSelected;

			public RecipeBookUI.Category category;

			public string productName
			{
				get
				{
					return this.definition.productName;
				}
			}

			public SVGImporter.SVGAsset icon
			{
				get
				{
					return this.definition.svgIcon;
				}
			}

			public Product()
			{
				this.originRecipes = new List<Recipe>();
				this.usedInRecipes = new List<Recipe>();
				this.originBuildings = new List<Building>();
			}
		}

		/// <summary>
		/// Lazily finds the component, including inactive ones, and runs Start on it when found; a
		/// failed search is retried only once the last one is at least two frames old (searched at
		/// frame 10, the next search is at frame 12).
		/// </summary>
		public static RecipeBookUI instance
		{
			get
			{
				if (RecipeBookUI._instance == null)
				{
					if (RecipeBookUI.lastSearchCheckFrameCount < Time.frameCount - 1)
					{
						RecipeBookUI._instance = (from i in UnityEngine.Object.FindObjectsOfTypeAll(typeof(RecipeBookUI)).Cast<RecipeBookUI>()
						select i).FirstOrDefault<RecipeBookUI>();
						RecipeBookUI.lastSearchCheckFrameCount = Time.frameCount;
					}
					if (RecipeBookUI._instance != null)
					{
						RecipeBookUI._instance.Start();
					}
				}
				return RecipeBookUI._instance;
			}
		}

		public bool showTechTreeButton
		{
			get
			{
				return ManagerBehaviour<GameParametersManager>.instance.world.techTree;
			}
		}

		/// <summary>
		/// True when the shown building is unlocked and at least one recipe in currentRecipes is
		/// unlocked, not necessarily the one on display.
		/// </summary>
		public bool isCurrentRecipeAndBuildingUnlocked
		{
			get
			{
				return Player.localPlayer.techTree.IsBuildingUnlocked(this.currentRecipeBuilding) && this.currentRecipes.Any((Recipe recipe) => Player.localPlayer.techTree.IsRecipeUnlocked(recipe));
			}
		}

		public int currentRecipeIndexPlusOne
		{
			get
			{
				return this.currentRecipeIndex + 1;
			}
		}

		public bool hasSearchResults
		{
			get
			{
				return this.searchResults.Count > 0;
			}
		}

		public bool hasCurrentRecipe
		{
			get
			{
				return this.recipeUi.recipe != null;
			}
		}

		public bool moreThanOneRecipe
		{
			get
			{
				return this.currentRecipes.Count > 1;
			}
		}

		public int recipeCount
		{
			get
			{
				return this.currentRecipes.Count;
			}
		}

		/// <summary>
		/// Pops the previous product and re-selects it in the mode it was shown in; the second Pop
		/// discards the entry that this re-selection itself pushed, so going back does not grow the
		/// history.
		/// </summary>
		public void GoBack()
		{
			if (this.goBackStack.Count > 0)
			{
				Tuple<RecipeBookUI.Product, bool> entry = this.goBackStack.Pop();
				if (entry.obj2)
				{
					this.SelectProductReverse(entry.obj1);
				}
				else
				{
					this.SelectProduct(entry.obj1);
				}
				this.goBackStack.Pop();
			}
		}

		public void SelectPrevRecipe()
		{
			int previousIndex = this.currentRecipeIndex - 1;
			if (previousIndex >= 0)
			{
				this.SelectRecipe(previousIndex);
			}
		}

		public void SelectNextRecipe()
		{
			int nextIndex = this.currentRecipeIndex + 1;
			if (nextIndex < this.currentRecipes.Count)
			{
				this.SelectRecipe(nextIndex);
			}
		}

		public void SelectRecipe(int index)
		{
			this.SelectRecipe(this.currentRecipes[index]);
		}

		/// <summary>
		/// Shows a recipe, records its position in currentRecipes (-1 when absent) and takes the
		/// first building that can make it. It then opens the category of the product whose recipes
		/// are shown.
		/// </summary>
		public void SelectRecipe(Recipe recipe)
		{
			this.currentRecipeIndex = this.currentRecipes.IndexOf(recipe);
			this.recipeUi.recipe = recipe;
			this.currentRecipeBuilding = (from b in RecipeDatabase.instance.GetOriginsOfRecipe(recipe)
			select b).FirstOrDefault<Building>();
			// A product already flagged as selected wins, which is why SelectProduct sets the flag
			// before calling here.
			RecipeBookUI.Product product = (from p in this.productMappings.Values.Where((RecipeBookUI.Product p) => p.isSelected)
			select p).FirstOrDefault<RecipeBookUI.Product>();
			if (product == null)
			{
				// Falls back to the first product made by this recipe; an error is logged when
				// none is.
				product = (from p in this.productMappings.Values.Where((RecipeBookUI.Product p) => p.originRecipes.Contains(recipe))
				select p).FirstOrDefault<RecipeBookUI.Product>();
				if (product == null)
				{
					Debug.LogError("Selected recipe in RecipeBookUI with unknown products");
				}
			}
			if (!product.category.isSelected)
			{
				this.SelectCategory(product.category);
			}
		}

		public void SelectDefaultResult()
		{
			if (this.searchResults.Count > 0)
			{
				this.SelectProduct(this.searchResults[0].product);
				this.searchField.text = string.Empty;
			}
		}

		public void SelectProduct(ProductDefinition definition)
		{
			this.SelectProduct(this.productMappings[definition]);
		}

		/// <summary>
		/// Switches to the recipes that make the product and activates the panel. The product needs
		/// at least one origin recipe, since First throws on an empty list. Re-selecting the
		/// current product does nothing.
		/// </summary>
		public void SelectProduct(RecipeBookUI.Product product)
		{
			base.gameObject.SetActive(true);
			if (this.currentProduct == product)
			{
				return;
			}
			this.DeselectAllProducts();
			// The flag and currentRecipes must be set before SelectRecipe, which looks up the
			// selected product and indexes into currentRecipes.
			product.isSelected = true;
			this.currentRecipes = product.originRecipes;
			this.SelectRecipe(product.originRecipes.First<Recipe>());
			if (!product.category.isSelected)
			{
				this.SelectCategory(product.category);
			}
			// The product being left is pushed, not the new one, so GoBack returns to it in
			// forward mode.
			if (this.currentProduct != null)
			{
				this.goBackStack.Push(new Tuple<RecipeBookUI.Product, bool>(this.currentProduct, false));
			}
			this.currentProduct = product;
		}

		/// <summary>
		/// Same as SelectProduct but lists recipes that consume the product; unlike the forward
		/// path it pushes the product itself, flagged true, and has no early return.
		/// </summary>
		public void SelectProductReverse(RecipeBookUI.Product product)
		{
			this.DeselectAllProducts();
			product.isSelected = true;
			this.currentRecipes = product.usedInRecipes;
			this.SelectRecipe(product.usedInRecipes.First<Recipe>());
			if (!product.category.isSelected)
			{
				this.SelectCategory(product.category);
			}
			this.goBackStack.Push(new Tuple<RecipeBookUI.Product, bool>(product, true));
		}

		public void ToggleCategory(RecipeBookUI.Category category)
		{
			category.isSelected = !category.isSelected;
		}

		/// <summary>
		/// Selects exactly one branch: clears every flag, then marks the category and each ancestor
		/// up to the root.
		/// </summary>
		public void SelectCategory(RecipeBookUI.Category category)
		{
			this.DeselectAllCategories();
			category.isSelected = true;
			for (RecipeBookUI.Category ancestor = category.parent; ancestor != null; ancestor = ancestor.parent)
			{
				ancestor.isSelected = true;
			}
		}

		public void DeselectAllCategories()
		{
			foreach (RecipeBookUI.Category category in this.allCategories)
			{
				category.isSelected = false;
			}
		}

		public void DeselectAllProducts()
		{
			foreach (RecipeBookUI.Product product in this.productMappings.Values)
			{
				product.isSelected = false;
			}
		}

		public void StartBuildMode()
		{
			BuildBuildingMode.instance.PrepareAndStart(this.currentRecipeBuilding, Player.localPlayer, null, null);
		}

		/// <summary>
		/// Rebuilds every collection from scratch, so calling it again discards the current
		/// selection and history.
		/// </summary>
		public void Start()
		{
			this.categories = new List<RecipeBookUI.Category>();
			this.allCategories = new List<RecipeBookUI.Category>();
			this.productMappings = new Dictionary<ProductDefinition, RecipeBookUI.Product>();
			this.goBackStack = new Stack<Tuple<RecipeBookUI.Product, bool>>();
			this.searchResults = new List<RecipeBookUI.SearchResult>();
			foreach (UnityEngine.Object asset in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
			{
				ProductDefinition productDefinition = asset as ProductDefinition;
				RecipeBookUI.Product product = new RecipeBookUI.Product();
				product.definition = productDefinition;
				product.originBuildings.AddRange((from b in RecipeDatabase.instance.GetOriginsOfProduct(productDefinition)
				select b));
				product.originRecipes.AddRange((from p in RecipeDatabase.instance.GetRecipes(productDefinition)
				select p));
				product.usedInRecipes.AddRange((from p in RecipeDatabase.instance.GetRecipesWhereProductIsUsed(productDefinition)
				select p));
				this.productMappings.Add(productDefinition, product);
			}
			foreach (DataCategory dataCategory in this.buildingCategories)
			{
				// A failure in one building category is logged and only that category is left out.
				try
				{
					RecipeBookUI.Category category = new RecipeBookUI.Category();
					category._categoryName = dataCategory.categoryName;
					category.icon = dataCategory.svgIcon;
					// Takes every building whose category lies within the configured one.
					Building[] buildings = GameData.instance.GetAssets<Building>(null).Where((Building b) => b.category != null && b.category.IsInCategory(dataCategory)).ToArray<Building>();
					foreach (Building building in buildings)
					{
						RecipeBookUI.Category subCategory = this.CreateCategory(building, category);
						category.subCategories.Add(subCategory);
					}
					// Ordinal compare sorts by raw character codes, so uppercase names come before
					// lowercase.
					category.subCategories.Sort((RecipeBookUI.Category lhs, RecipeBookUI.Category rhs) => string.Compare(lhs.categoryName, rhs.categoryName, StringComparison.Ordinal));
					this.categories.Add(category);
					this.allCategories.Add(category);
				}
				catch (Exception exception)
				{
					Debug.LogError("Error initializing building category " + dataCategory + " (most likely some game data is invalid or corrupt)");
					Debug.LogException(exception);
				}
			}
		}

		public void OpenTechTree()
		{
			ManagerBehaviour<FullscreenPanelManager>.instance.OpenPanel(this.techTreePanelName);
			TechTreeMainUIViewModel techTreeMainUIViewModel = UnityEngine.Object.FindObjectOfType<TechTreeMainUIViewModel>();
			if (techTreeMainUIViewModel == null)
			{
				return;
			}
			techTreeMainUIViewModel.Filter(this.recipeUi.recipe.Title);
		}

		/// <summary>
		/// Creates a leaf node for one building and adds it to allCategories so
		/// DeselectAllCategories reaches it.
		/// </summary>
		private RecipeBookUI.Category CreateCategory(Building building, RecipeBookUI.Category parent = null)
		{
			RecipeBookUI.Category category = new RecipeBookUI.Category();
			category._categoryName = building.buildingName;
			category.icon = building.svgIcon;
			category.parent = parent;
			// Every ProductDefinition asset must already be in productMappings, or the indexer
			// throws.
			category.products.AddRange(from p in GameData.instance.GetAssets<ProductDefinition>(null)
			where this.productMappings[p].originBuildings.Contains(building)
			select this.productMappings[p]);
			category.products.Sort((RecipeBookUI.Product lhs, RecipeBookUI.Product rhs) => string.Compare(lhs.productName, rhs.productName, StringComparison.Ordinal));
			// A product made by several buildings ends up pointing at the last building node
			// processed.
			foreach (RecipeBookUI.Product product in category.products)
			{
				product.category = category;
			}
			this.allCategories.Add(category);
			return category;
		}

		/// <summary>
		/// Rebuilds results only when the text changed; queries under three characters give an
		/// empty list.
		/// </summary>
		public void Update()
		{
			if (!this.searchField.text.Equals(this._lastSearched))
			{
				this._lastSearched = this.searchField.text;
				if (this._lastSearched.Length < 3)
				{
					this.searchResults = new List<RecipeBookUI.SearchResult>();
				}
				else
				{
					// Case-insensitive substring match; the length check keeps the Insert index
					// inside the name. Query "iro" on "Iron Ore" gives "<b>Iro</b>n Ore".
					this.searchResults = (from kvp in 
						from kvp in this.productMappings
						where kvp.Key.productName.Length >= this._lastSearched.Length && kvp.Key.productName.ToLower().Contains(this._lastSearched.ToLower())
						select kvp
					select new RecipeBookUI.SearchResult
					{
						product = kvp.Value,
						resultString = "<b>" + kvp.Value.definition.productName.Insert(this._lastSearched.Length, "</b>")
					}).ToList<RecipeBookUI.SearchResult>();
				}
			}
		}

		private static RecipeBookUI _instance;

		/// <summary>
		/// Frame of the last failed-or-successful lookup in the instance getter; -1 lets the first
		/// call search at once.
		/// </summary>
		private static int lastSearchCheckFrameCount = -1;

		public string techTreePanelName;

		[GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
		[Header("Config")]
		public DataCategory[] buildingCategories;

		[Header("References")]
		public RecipeUIViewHelper recipeUi;

		public TMP_InputField searchField;

		[Header("Bindings")]
		public List<RecipeBookUI.Category> categories;

		public List<RecipeBookUI.SearchResult> searchResults;

		public int currentRecipeIndex;

		private Dictionary<ProductDefinition, RecipeBookUI.Product> productMappings;

		private RecipeBookUI.Product currentProduct;

		public Building currentRecipeBuilding;

		public List<Recipe> currentRecipes;

		private List<RecipeBookUI.Category> allCategories;

		/// <summary>
		/// Each entry is a product and whether it was shown in reverse (used-in) mode.
		/// </summary>
		private Stack<Tuple<RecipeBookUI.Product, bool>> goBackStack;

		private string _lastSearched;
	}
}
