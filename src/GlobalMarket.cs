/*
 * Prices every product definition from its recipe chain when the world becomes ready, then
 * periodically adjusts a per-product modifier from settlement demand, sales and stock.
 * InitializePrices walks all recipes, and pricing a recipe first prices any unpriced ingredient by
 * recursing into that ingredient's first recipe, so base values flow from raw inputs up to
 * finished goods. A product keeps the first price computed for it. At each day end a counter
 * triggers UpdatePrices, which runs as a coroutine and raises pricesUpdated when it is done. Saved
 * modifiers and trends are reapplied only after base prices are rebuilt, because they are matched
 * to existing dictionary entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class GlobalMarket : ManagerBehaviour<GlobalMarket>, IWorldReadyListener
	{
		#region Properties

		/// <summary>
		/// Window passed to sold-count queries in ComputePriceModifier, built from the update
		/// interval.
		/// </summary>
		public GamePeriod salesImpactPeriod => new GamePeriod(0, 0, _updateIntervalInDays);

		#endregion

		#region Fields

		[GameDataObjectProperty(typeof(Formula))] public Formula upkeepComponentFormula;
		[GameDataObjectProperty(typeof(Formula))] public Formula priceModifierFormula;
		[SerializeField, GameDataObjectProperty(typeof(ProductDefinition))] private ProductDefinition[] _ignoredProducts;
		/// <summary>
		/// Filled only by ComputeProductPrice and read by every lookup, so a product missing here
		/// gets a default ProductPricingInfo.
		/// </summary>
		private readonly Dictionary<ProductDefinition, ProductPricingInfo> _pricingInfoByProduct = new Dictionary<ProductDefinition, ProductPricingInfo>();
		private readonly IDictionary<ProductDefinition, Formula> _formulasByProduct = new Dictionary<ProductDefinition, Formula>();
		[SerializeField, Range(0f, 1f)] private float _randomModifierChance = 0.5f;
		[SerializeField, Range(1, 30)] private int _updateIntervalInDays = 30;
		/// <summary>
		/// Union of end-game products and the serialized _ignoredProducts; these skip the demand
		/// formula in ComputePriceModifier.
		/// </summary>
		private readonly ICollection<ProductDefinition> _ignoredProductsInternal = new HashSet<ProductDefinition>();
		/// <summary>
		/// Counts day ends since the last price update; it is saved so the interval carries on
		/// across loads.
		/// </summary>
		[SavegameSerialized] private int _daysSinceLastUpdate;
		#endregion

		#region Public Methods

		public ProductPricingInfo GetPricingInfo(ProductDefinition product)
		{
			// A missing product logs an error and yields a new default instance that is not added
			// to the dictionary.
			if (!_pricingInfoByProduct.TryGetValue(product, out var pricingInfo))
			{
				Debug.LogError($"Cannot find pricing info for product '{product.productName}'.");
				return new ProductPricingInfo();
			}

			return pricingInfo;
		}

		public float GetFinalPrice(ProductDefinition product, IActor actor = null)
		{
			var pricingInfo = GetPricingInfo(product);
			var priceModifier = actor?.modifiers.GetProductPriceModifier(product) ?? 1f;

			// Example: price 10, modifier 0.05 and no actor give 10 * 1.05 * 1 = 10.5; an actor's
			// own product price modifier multiplies on top.
			return pricingInfo.price * (1f + pricingInfo.modifier) * priceModifier;
		}

		public int GetProductDemand(ProductDefinition product, IActor actor)
		{
			var demand = 0;

			// Demand is summed over all settlements for the given actor.
			foreach (var settlement in SettlementManager.instance.settlements)
				demand += settlement.productStatistics.GetDemand(product, actor);

			return demand;
		}

		public int GetStoredAmount(ProductDefinition product)
		{
			var stored = 0;

			foreach (var settlement in SettlementManager.instance.settlements)
				stored += settlement.productStatistics.GetStoredCount(product);

			return stored;
		}

		public int GetSoldAmount(ProductDefinition product, GamePeriod period)
		{
			var sold = 0;

			foreach (var settlement in SettlementManager.instance.settlements)
				sold += settlement.productStatistics.GetSoldCount(product, period);

			// Sales recorded by State are added to the settlement totals.
			sold += State.instance.GetSoldCount(product, period);

			return sold;
		}

		#endregion

		#region Private Methods

		private void InitializePrices()
		{
			foreach (ProductDefinition productDefinition in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
			{
				// Each product's price formula is cached before any recipe is priced, because
				// ComputeProductPrice looks formulas up here.
				_formulasByProduct[productDefinition] = productDefinition.price;
				if (productDefinition.endGameProduct)
					_ignoredProductsInternal.Add(productDefinition);
			}

			foreach (var ignored in _ignoredProducts)
				_ignoredProductsInternal.Add(ignored);

			// Unpriced ingredients are priced on demand inside ComputeIngredientsValue, and an
			// already priced product keeps its first price, so the visiting order decides which
			// recipe prices a product made by several recipes.
			foreach (Recipe recipe in GameData.instance.GetAssetsRO(typeof(Recipe)))
				InizializeRecipePricingInfo(recipe);
		}

		private void InizializeRecipePricingInfo(Recipe recipe)
		{
			var upkeepComponent = GetUpkeepPriceComponent(recipe);
			var ingredientsValue = ComputeIngredientsValue(recipe);
			int recipeOutput = 0;

			// Example: a recipe yielding 2 of A and 1 of B gives recipeOutput 3; A is priced with
			// productOutput 2 and B with 1, and both share the same upkeep component and
			// ingredient value.
			foreach (Product resultingProduct in recipe.result.entries)
				recipeOutput += resultingProduct.amount;

			foreach (Product resultingProduct in recipe.result.entries)
				ComputeProductPrice(resultingProduct.definition, upkeepComponent, ingredientsValue, resultingProduct.amount, recipeOutput, recipe.gameDaysForPriceCalculation);
		}

		private float GetUpkeepPriceComponent(Recipe recipe)
		{
			// With no upkeep formula, no origin building or no Upkeep component, the upkeep part
			// of the price is 0.
			if (!upkeepComponentFormula)
				return 0f;

			// Only the first building that produces the recipe is used.
			Building origin = RecipeDatabase.instance.GetOriginsOfRecipe(recipe).FirstOrDefault();
			if (!origin)
			{
				Debug.LogError($"Cannot find origin of recipe '{recipe.Title}'!");
				return 0f;
			}

			Upkeep upkeep = origin.GetComponent<Upkeep>();
			if (!upkeep)
				return 0f;

			float upkeepCost = upkeep.GetMonthlyUpkeep(Upkeep.GetMonthlyUpkeepOptions.PURE, UpkeepModifierType.ALL);

			// Only the first required module's upkeep is added; a recipe with no module adds 0.
			Building module = recipe.requiredModules.FirstOrDefault();
			float moduleUpkeep = module?.GetComponent<Module>()?.ModuleUpkeep() ?? 0f;

			var args = new ProductPriceUpkeepComponentFormulaArguments(upkeepCost, moduleUpkeep);
			return (float)upkeepComponentFormula.Evaluate(args);
		}

		private float ComputeIngredientsValue(Recipe recipe)
		{
			float ingredientsValue = 0f;
			foreach (Product ingredient in recipe.ingredients.entries)
			{
				if (!ingredient.definition)
				{
					Debug.LogErrorFormat("Null ingredient in recipe '{0}'.", recipe.name);
					continue;
				}

				// Ingredient costs use value, which excludes the category price multiplier.
				if (!_pricingInfoByProduct.TryGetValue(ingredient.definition, out ProductPricingInfo ingredientPricing))
				{
					// For an unpriced ingredient, the first recipe that produces it is priced and
					// the lookup is retried; if that still fails, the ingredient is skipped and
					// adds nothing.
					Recipe ingririentProductionRecipe = GetProductRecipe(ingredient.definition);
					if (!ingririentProductionRecipe)
					{
						Debug.LogErrorFormat("No recipe for product {0}.", ingredient.definition.productName);
						continue;
					}
					InizializeRecipePricingInfo(ingririentProductionRecipe);
					if (!_pricingInfoByProduct.TryGetValue(ingredient.definition, out ingredientPricing))
					{
						Debug.LogErrorFormat("Could not compute price for product {0}.", ingredient.definition.productName);
						continue;
					}
				}

				// Example: 3 units of an ingredient with value 4 add 12.
				ingredientsValue += ingredientPricing.value * ingredient.amount;
			}

			return ingredientsValue;
		}

		private Recipe GetProductRecipe(ProductDefinition product)
		{
			return RecipeDatabase.instance.GetRecipes(product).FirstOrDefault();
		}

		private ProductPricingInfo ComputeProductPrice(ProductDefinition product, float upkeepComponent, float ingredientsValue, int productOutput, int recipeOutput, float recipeDays)
		{
			// An already priced product keeps its existing info, so the first recipe that reaches
			// a product fixes its value.
			if (_pricingInfoByProduct.TryGetValue(product, out var existing))
				return existing;

			// A missing or null formula returns a default instance that is not stored, so a later
			// recipe can still price the product.
			if (!_formulasByProduct.TryGetValue(product, out Formula formula) || formula == null)
			{
				Debug.LogErrorFormat("No price formula for product '{0}'.", product.productName);
				return new ProductPricingInfo();
			}

			var args = new ProductPriceFormulaArguments(upkeepComponent, ingredientsValue, productOutput, recipeOutput, recipeDays);
			var result = (float)formula.Evaluate(args);

			// value feeds the ingredient costs of downstream recipes; price adds the product
			// category multiplier and is the base used by GetFinalPrice.
			return _pricingInfoByProduct[product] = new ProductPricingInfo
			{
				value = result,
				price = result * product.productCategory.priceMultiplier
			};
		}

		#endregion

		#region IWorldReadyListener Interface

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// Base prices are rebuilt before saved data is applied, since saved entries are
			// matched against _pricingInfoByProduct.
			InitializePrices();

			TimeManager.instance.onDayEnd += OnDayEnd;

			if (isLoadedFromSavegame)
			{
				foreach (var data in _serializedPricingInfo)
				{
					// Entries whose prefab no longer resolves are skipped.
					var product = (ProductDefinition)data.product.GetPrefab();
					if (!product)
						continue;

					if (!_pricingInfoByProduct.TryGetValue(product, out var pricingInfo))
					{
						Debug.LogErrorFormat("Serialized pricing info for product {0} missing on savegame load.", product.productName);
						continue;
					}

					// Only modifier and trend are restored; value and price come from the fresh
					// computation.
					pricingInfo.modifier = data.modifier;
					pricingInfo.trend = data.trend;
				}
			}
		}

		#endregion

		#region TimeManager Callbacks
		private void OnDayEnd(GameDate gd)
		{
			// Example: with an interval of 30, the update runs on the 30th day end after the
			// previous one, and the counter then restarts at 0.
			if (++_daysSinceLastUpdate >= _updateIntervalInDays)
			{
				// The local player is the actor used for demand lookups.
				UpdatePrices(Player.localPlayer);
				_daysSinceLastUpdate = 0;
			}
		}

		#endregion

		#region Savegame

		public void OnSavegameSerialize()
		{
			// Captures modifier and trend for every priced product into the serialized list.
			_serializedPricingInfo = _pricingInfoByProduct.Select(kv => new SerializedPricingInfo()
			{
				product = SavegamePrefabIdentifier.Create(kv.Key),
				modifier = kv.Value.modifier,
				trend = kv.Value.trend
			}).ToList();
		}

		[Serializable]
		internal class SerializedPricingInfo
		{
			public SavegamePrefabIdentifier product;
			public float modifier;
			public PriceTrend trend;
		}

		[SavegameSerialized] private IList<SerializedPricingInfo> _serializedPricingInfo = new List<SerializedPricingInfo>();

		#endregion

		#region Events

		public event Action pricesUpdated;

		#endregion

		#region Private methods

		private void UpdatePrices(IActor actor)
		{
			StartCoroutine(UpdatePricesAsync(actor));
		}

		private IEnumerator UpdatePricesAsync(IActor actor)
		{
			int yieldCount = 0;

			foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
			{
				// Yields one frame before every fifth product. For example, 12 products yield
				// twice, before the 5th and the 10th, which spreads the work over three frames.
				if (++yieldCount == 5)
				{
					yieldCount = 0;
					yield return null;
				}

				var pricingInfo = GetPricingInfo(product);
				var updatedModifier = ComputePriceModifier(product, actor);

				// A nearly unchanged modifier marks the trend stable and keeps the old modifier;
				// otherwise the trend follows the direction of change.
				if (Mathf.Approximately(pricingInfo.modifier, updatedModifier))
					pricingInfo.trend = PriceTrend.STABLE;
				else
				{
					pricingInfo.trend = updatedModifier > pricingInfo.modifier
						? PriceTrend.GOING_UP
						: PriceTrend.GOING_DOWN;

					pricingInfo.modifier = updatedModifier;
				}
			}

			// Raised once, after all products are processed.
			pricesUpdated?.Invoke();
		}

		private float ComputePriceModifier(ProductDefinition product, IActor actor)
		{
			float priceMod = 0;
			// Ignored products keep a formula result of 0 and only receive the random step below.
			if (!_ignoredProductsInternal.Contains(product))
			{
				int demand = 0;
				int wanted = 0;
				int stored = 0;

				foreach (SettlementBase settlement in SettlementManager.instance.settlements)
				{
					var stats = settlement.productStatistics;

					demand += stats.GetDemand(product, actor);
					wanted += stats.GetSoldCount(product, salesImpactPeriod);
					stored += stats.GetStoredCount(product);
				}

				// Sales recorded by State count towards the sold figure in the same way as
				// settlement sales.
				wanted += State.instance.GetSoldCount(product, salesImpactPeriod);

				var args = new GlobalMarketPriceModifierFormulaArguments
				{
					demand = demand,
					sold = wanted,
					stored = stored
				};

				// The formula's result is in percentage points and is scaled by 0.01 at the end.
				priceMod = (float)priceModifierFormula.Evaluate(args);
			}
			// Non-positive results are doubled, so a drop weighs twice as much as an equal rise;
			// for example, -3 becomes -6.
			int factor = (priceMod > 0f) ? 1 : 2;
			priceMod = factor * priceMod;

			// Random modifier
			var modifierPercentage = GetPricingInfo(product).modifier * 100f;
			// Equilibrium means the stored modifier, as a percentage, already matches the new
			// target.
			var isEquiliubrium = Mathf.Approximately(modifierPercentage, priceMod);
			var randomGenerator = World.instance.deterministicRandom;

			float randomMod = 0;
			// At equilibrium, with chance _randomModifierChance, the target moves one percentage
			// point up or down at even odds, drawn from the world's deterministic random source.
			if (isEquiliubrium && randomGenerator.NextDouble() < _randomModifierChance)
				randomMod = (randomGenerator.NextDouble() < .5f ? 1 : -1);


			// Example: a target of -6 with a stored modifier of -0.06 may give -0.07 or -0.05,
			// while a stored 0.02 against a target of -6 gives -0.06.
			priceMod = 0.01f * (priceMod + randomMod);
			return priceMod;
		}

		#endregion
	}
}
