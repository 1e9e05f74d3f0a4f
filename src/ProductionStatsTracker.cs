/*
 * Tracks per-product statistics for the local player over a chosen date range: produced amounts,
 * production and distribution costs, ingredient value, sale prices, profit and markup. It
 * registers each building the local player owns and maps its recipe user to the products its
 * recipe makes. Each day's end logs upkeep as production cost into per-product date trees, and
 * dispatch payments are logged as distribution cost. Time events drive the refreshes: day end
 * recomputes, month start moves the range and year start prunes old records. Results sit in
 * dictionaries that the getters read, returning zero for products not cached, and the cost trees
 * are flattened into lists for savegames and rebuilt after load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class ProductionStatsTracker : ManagerBehaviour<ProductionStatsTracker>, IWorldReadyListener, ILateWorldReadyListener
	{
		/// <summary>
		/// Running sum of prices and count of sellers for one product. For example, prices 10, 12
		/// and 14 give 36 over 3, an average of 12. Entries are only created in AddToSoldPrice, so
		/// sellerCount is at least 1 whenever one is read.
		/// </summary>
		private struct PriceSoldStatEntry
		{
			public float price;

			public int sellerCount;

			public float averagePrice => price / (float)sellerCount;
		}

		/// <summary>
		/// One flattened cost record (product, date, amount), used to store a cost tree as a
		/// savegame list.
		/// </summary>
		[Serializable]
		private class SerializedRecordEntry
		{
			public SavegamePrefabIdentifier product;

			public GameDate gameDate;

			public float value;
		}

		[SavegameSpecialSerialized]
		private class AggregatedCostTimeTree : TimeTree<float>
		{
			public AggregatedCostTimeTree()
				: base((float total, float newEntry) => total + newEntry)
			{
			}
		}

		/// <summary>
		/// RecipeUser components of the registered local player buildings, also exposed read-only
		/// through recipeUsers.
		/// </summary>
		private List<RecipeUser> _recipeUsers = new List<RecipeUser>();

		/// <summary>
		/// Share of a recipe's cost given to each product it makes. It is filled the first time
		/// costs are computed.
		/// </summary>
		private Dictionary<ProductDefinition, float> _productCostWeights = new Dictionary<ProductDefinition, float>();

		/// <summary>
		/// The registered recipe users whose current recipe makes each product. RegisterBuilding,
		/// UnregisterBuilding and the recipe-change handler keep it in step.
		/// </summary>
		private readonly Dictionary<ProductDefinition, List<RecipeUser>> _productToRecipeUsers = new Dictionary<ProductDefinition, List<RecipeUser>>();

		/// <summary>
		/// Products the local player can make with any known recipe. Cost, profit and markup are
		/// computed only for these.
		/// </summary>
		private readonly HashSet<ProductDefinition> _availableProducts = new HashSet<ProductDefinition>();

		/// <summary>
		/// Daily upkeep per product, keyed by the first day of the month it was logged in;
		/// _savegameProductCostRecord is its save form.
		/// </summary>
		private readonly Dictionary<ProductDefinition, AggregatedCostTimeTree> _productCostRecord = new Dictionary<ProductDefinition, AggregatedCostTimeTree>();

		[SavegameSerialized]
		private List<SerializedRecordEntry> _savegameProductCostRecord;

		/// <summary>
		/// Dispatch payments per product, keyed by the first day of the month they were paid in.
		/// </summary>
		private readonly Dictionary<ProductDefinition, AggregatedCostTimeTree> _distributionCostRecord = new Dictionary<ProductDefinition, AggregatedCostTimeTree>();

		[SavegameSerialized]
		private List<SerializedRecordEntry> _savegameDistributionCostRecord;

		/// <summary>
		/// Memoized per product. Nothing in this class clears it, so the first computed value is
		/// kept.
		/// </summary>
		private readonly Dictionary<ProductDefinition, float> _ingredientsValueCache = new Dictionary<ProductDefinition, float>();

		private readonly Dictionary<ProductDefinition, float> _productValueCache = new Dictionary<ProductDefinition, float>();

		/// <summary>
		/// This and the caches below hold the results of the last UpdateStats or UpdateCaches run.
		/// </summary>
		private readonly Dictionary<ProductDefinition, PriceSoldStatEntry> _priceSoldCache = new Dictionary<ProductDefinition, PriceSoldStatEntry>();

		private readonly Dictionary<ProductDefinition, float> _productionCostCache = new Dictionary<ProductDefinition, float>();

		private readonly Dictionary<ProductDefinition, float> _distributionCostCache = new Dictionary<ProductDefinition, float>();

		private readonly Dictionary<ProductDefinition, float> _totalCostCache = new Dictionary<ProductDefinition, float>();

		private readonly Dictionary<ProductDefinition, float> _profitCache = new Dictionary<ProductDefinition, float>();

		private readonly Dictionary<ProductDefinition, float> _markupCache = new Dictionary<ProductDefinition, float>();

		private readonly Dictionary<ProductDefinition, int> _producedAmountCache = new Dictionary<ProductDefinition, int>();

		/// <summary>
		/// Raw range bounds. The public properties clamp them when read.
		/// </summary>
		private GameDate _dateFrom = GameDate.MIN_DATE;

		private GameDate _dateTo = GameDate.MIN_DATE;

		public GameDate dateFrom
		{
			get
			{
				// The value read is clamped into MIN_DATE..today, so a range set in the future
				// reads as today.
				if (_dateFrom < GameDate.MIN_DATE)
				{
					return GameDate.MIN_DATE;
				}
				GameDate today = ManagerBehaviour<TimeManager>.instance.today;
				if (_dateFrom > today)
				{
					return today;
				}
				return _dateFrom;
			}
			private set
			{
				_dateFrom = value;
			}
		}

		public GameDate dateTo
		{
			get
			{
				if (_dateTo < GameDate.MIN_DATE)
				{
					return GameDate.MIN_DATE;
				}
				GameDate today = ManagerBehaviour<TimeManager>.instance.today;
				if (_dateTo > today)
				{
					return today;
				}
				return _dateTo;
			}
			private set
			{
				_dateTo = value;
			}
		}

		/// <summary>
		/// Each call wraps the live list in a new read-only view.
		/// </summary>
		public ReadOnlyList<RecipeUser> recipeUsers => new ReadOnlyList<RecipeUser>(_recipeUsers);

		/// <summary>
		/// Cost entries are keyed by this date, so all of a month's costs fall on one date.
		/// </summary>
		private GameDate currentMonthFirstDay
		{
			get
			{
				GameDate today = ManagerBehaviour<TimeManager>.instance.today;
				return new GameDate(today.Year, today.Month, 1);
			}
		}

		public float GetIngredientsValue(ProductDefinition product)
		{
			if (!_ingredientsValueCache.TryGetValue(product, out var value))
			{
				value = ComputeIngredientsValue(product);
				_ingredientsValueCache[product] = value;
			}
			return value;
		}

		/// <summary>
		/// Current global market value of the product, cached on first request.
		/// </summary>
		public float GetProductValue(ProductDefinition product)
		{
			if (!_productValueCache.TryGetValue(product, out var value))
			{
				value = ComputeProductValue(product);
				_productValueCache[product] = value;
			}
			return value;
		}

		/// <summary>
		/// Average price across shops and state trading handlers from the last ComputePriceSold, or
		/// 0 when nothing sold the product.
		/// </summary>
		public float GetPriceSold(ProductDefinition product)
		{
			if (!_priceSoldCache.TryGetValue(product, out var value))
			{
				return 0f;
			}
			return value.averagePrice;
		}

		/// <summary>
		/// This getter and the cost, profit and markup getters below return values from the last
		/// cache update for the current range, or zero for a product that was not computed.
		/// </summary>
		public float GetProductionCost(ProductDefinition product)
		{
			if (!_productionCostCache.TryGetValue(product, out var value))
			{
				return 0f;
			}
			return value;
		}

		public float GetDistributionCost(ProductDefinition product)
		{
			if (!_distributionCostCache.TryGetValue(product, out var value))
			{
				return 0f;
			}
			return value;
		}

		public float GetTotalCost(ProductDefinition product)
		{
			if (!_totalCostCache.TryGetValue(product, out var value))
			{
				return 0f;
			}
			return value;
		}

		public float GetProfit(ProductDefinition product)
		{
			if (!_profitCache.TryGetValue(product, out var value))
			{
				return 0f;
			}
			return value;
		}

		public float GetMarkup(ProductDefinition product)
		{
			if (!_markupCache.TryGetValue(product, out var value))
			{
				return 0f;
			}
			return value;
		}

		public int GetProducedAmount(ProductDefinition product)
		{
			if (!_producedAmountCache.TryGetValue(product, out var value))
			{
				return 0;
			}
			return value;
		}

		/// <summary>
		/// Stores the raw dates and refreshes the caches at once. Sale prices are not recomputed
		/// here.
		/// </summary>
		public void SetStatsTimeRange(GameDate dateFrom, GameDate dateTo)
		{
			this.dateFrom = dateFrom;
			this.dateTo = dateTo;
			UpdateCaches();
		}

		/// <summary>
		/// After a load, existing buildings are registered and stats computed right away. In a new
		/// game the first stats wait for OnInitialBuildCompleted. Either way the time and building
		/// events are subscribed here and removed in OnDestroy.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (isLoadedFromSavegame)
			{
				foreach (Building building in ManagerBehaviour<BuildingManager>.instance.buildingsList)
				{
					RegisterBuilding(building);
				}
				UpdateStats();
			}
			ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
			ManagerBehaviour<TimeManager>.instance.onMonthStart += OnMonthStart;
			ManagerBehaviour<TimeManager>.instance.onYearStart += OnYearStart;
			ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted += OnInitialBuildCompleted;
			ManagerBehaviour<BuildingManager>.instance.OnBuildingRegistered += OnBuildingRegistered;
		}

		private void OnMonthStart(GameDate gd)
		{
			// Moves both bounds forward by a fixed 30 days, keeping the range length, then
			// refreshes the caches. The getters still clamp the bounds to today.
			dateFrom = dateFrom.AddDays(30);
			dateTo = dateTo.AddDays(30);
			UpdateCaches();
		}

		/// <summary>
		/// Splits a multi-output recipe's cost between its products by the inverse of each amount.
		/// For outputs of 1 and 3: inverseAmountSum = 1 + 1/3 = 4/3, so the first gets 0.75 and the second 0.25.
		/// </summary>
		private void InitializeProductionCostWeights()
		{
			foreach (ProductDefinition asset in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
			{
				// Only the first recipe of each product is used, as in GetProductRecipe.
				ReadOnlyList<Recipe> recipes = RecipeDatabase.instance.GetRecipes(asset);
				Recipe recipe = recipes[0];
				float inverseAmountSum = 0f;
				foreach (Product entry in recipe.result.entries)
				{
					inverseAmountSum += 1f / entry.amount;
				}
				foreach (Product entry in recipe.result.entries)
				{
					if (entry._definition == asset)
					{
						_productCostWeights[asset] = 1f / entry.amount / inverseAmountSum;
						break;
					}
				}
			}
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			// After a load, rebuilds the available product set in the late ready phase.
			if (isLoadedFromSavegame)
			{
				UpdateAvailableProducts();
			}
		}

		public override void OnDestroy()
		{
			// Any manager may already be gone at teardown, so each one is null-checked before
			// unsubscribing.
			if (ManagerBehaviour<TimeManager>.instance != null)
			{
				ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
				ManagerBehaviour<TimeManager>.instance.onMonthStart -= OnMonthStart;
				ManagerBehaviour<TimeManager>.instance.onYearStart -= OnYearStart;
			}
			if (ManagerBehaviour<SettlementManager>.instance != null)
			{
				ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted -= OnInitialBuildCompleted;
			}
			if (ManagerBehaviour<BuildingManager>.instance != null)
			{
				ManagerBehaviour<BuildingManager>.instance.OnBuildingRegistered -= OnBuildingRegistered;
			}
			base.OnDestroy();
		}

		private float ComputeIngredientsValue(ProductDefinition product)
		{
			float ingredientsValue = 0f;
			Recipe productRecipe = GetProductRecipe(product);
			foreach (Product ingredient in productRecipe.ingredients)
			{
				ProductPricingInfo pricingInfo = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(ingredient.definition);
				ingredientsValue += pricingInfo.value * ingredient.amount;
			}
			// Worked example: ingredients worth 3 each at amount 4 give 12. If the recipe yields 2
			// of this product, the value is 6 per unit.
			return ingredientsValue / (float)productRecipe.result.Count(product);
		}

		private float ComputeProductValue(ProductDefinition product)
		{
			return ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(product).value;
		}

		private Recipe GetProductRecipe(ProductDefinition product)
		{
			return RecipeDatabase.instance.GetRecipes(product)[0];
		}

		private void OnInitialBuildCompleted(bool isLoadedFromSavegame)
		{
			UpdateStats();
		}

		private void OnDayEnd(GameDate gd)
		{
			LogDailyProductionCost();
			UpdateStats();
		}

		private void OnYearStart(GameDate gd)
		{
			// Pruning is skipped for year 1 and earlier. Otherwise every production and
			// distribution record from MIN_DATE up to the new year's date is removed.
			if (gd.Year <= 1)
			{
				return;
			}
			GameDate inDate = GameDate.MIN_DATE;
			GameDate gameDate = gd;
			foreach (AggregatedCostTimeTree value in _productCostRecord.Values)
			{
				value.RemoveRange(inDate, gameDate);
			}
			foreach (AggregatedCostTimeTree value in _distributionCostRecord.Values)
			{
				value.RemoveRange(inDate, gameDate);
			}
		}

		private void UpdateStats()
		{
			ComputePriceSold();
			UpdateCaches();
		}

		private void LogDailyProductionCost()
		{
			// A recipe user that makes several products is logged once under each of them. The
			// cost weights later split this shared upkeep.
			foreach (KeyValuePair<ProductDefinition, List<RecipeUser>> item in _productToRecipeUsers)
			{
				ProductDefinition key = item.Key;
				List<RecipeUser> value = item.Value;
				AggregatedCostTimeTree productionRecord = _productCostRecord.GetSafe(key);
				foreach (RecipeUser recipeUser in value)
				{
					Upkeep upkeep = recipeUser.GetComponent<Upkeep>();
					if ((bool)upkeep)
					{
						// Monthly upkeep is spread per day. For example, 600 a month logs 20 a
						// day, and with the adding combiner 30 days sum to 600 on the month's
						// first day. Only buildings with an Upkeep component count.
						float dailyUpkeep = upkeep.totalActiveMonthlyUpkeep / 30f;
						productionRecord.Add(currentMonthFirstDay, dailyUpkeep);
					}
				}
			}
		}

		private void ComputePriceSold()
		{
			// Cleared first so that prices from removed shops or changed listings don't carry
			// over.
			_priceSoldCache.Clear();
			foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
			{
				foreach (Shop shop in settlement.buildings.shops)
				{
					foreach (ProductDefinition item in shop.sold)
					{
						AddToSoldPrice(item, shop.GetPrice(item, Player.localPlayer));
					}
				}
			}
			// Every product gets one price per trading handler, so the state counts as a seller
			// even where no shop sells the product.
			foreach (ProductDefinition asset in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
			{
				foreach (StateTradingHandler tradingHandler in State.instance.tradingHandlers)
				{
					AddToSoldPrice(asset, tradingHandler.GetSalePrice(asset, Player.localPlayer));
				}
			}
		}

		private void AddToSoldPrice(ProductDefinition product, float price)
		{
			if (!_priceSoldCache.TryGetValue(product, out var value))
			{
				value = default(PriceSoldStatEntry);
			}
			value.price += price;
			value.sellerCount++;
			_priceSoldCache[product] = value;
		}

		private void UpdateCaches()
		{
			// Order matters here. Cost caches read produced amounts through GetProducedAmount, and
			// profit and markup read GetTotalCost.
			UpdateProducedAmountCache();
			UpdateCostCaches();
			UpdateProfitAndMarkupCaches();
		}

		private void UpdateProducedAmountCache()
		{
			foreach (KeyValuePair<ProductDefinition, List<RecipeUser>> item in _productToRecipeUsers)
			{
				// Products with no producer are skipped, and any amount cached earlier for them is
				// left as is.
				if (item.Value.Count <= 0)
				{
					continue;
				}
				int producedAmount = 0;
				// Sums what each registered recipe user produced of this product within the
				// clamped range.
				foreach (RecipeUser recipeUser in recipeUsers)
				{
					producedAmount += recipeUser.GetProducedInRange(item.Key, dateFrom, dateTo);
				}
				_producedAmountCache[item.Key] = producedAmount;
			}
		}

		private void UpdateCostCaches()
		{
			// Weights are built lazily on the first cost update.
			if (_productCostWeights.Count == 0)
			{
				InitializeProductionCostWeights();
			}
			// Pooled lists are reused for every product and returned at the end.
			List<float> productionCosts = ListPool<float>.Get();
			List<float> distributionCosts = ListPool<float>.Get();
			_productionCostCache.Clear();
			_distributionCostCache.Clear();
			_totalCostCache.Clear();
			foreach (ProductDefinition availableProduct in _availableProducts)
			{
				AggregatedCostTimeTree productionRecord = _productCostRecord.GetSafe(availableProduct);
				productionCosts.Clear();
				productionRecord.GetInRange(dateFrom, dateTo, productionCosts);
				float productionCost = 0f;
				foreach (float cost in productionCosts)
				{
					productionCost += cost;
				}
				// Scaled by this product's weight, so co-products of one recipe share its upkeep.
				productionCost *= _productCostWeights[availableProduct];
				AggregatedCostTimeTree distributionRecord = _distributionCostRecord.GetSafe(availableProduct);
				distributionCosts.Clear();
				distributionRecord.GetInRange(dateFrom, dateTo, distributionCosts).Sum();
				float distributionCost = 0f;
				foreach (float cost in distributionCosts)
				{
					distributionCost += cost;
				}
				float totalCost = productionCost + distributionCost;
				// Ingredient value is added only when some cost was logged and something was
				// produced. For example, production 100 plus distribution 20, with 10 units at
				// ingredient value 5, gives 120 + 50 = 170.
				if (totalCost > 0f)
				{
					int producedAmount = GetProducedAmount(availableProduct);
					if (producedAmount > 0)
					{
						totalCost += (float)producedAmount * GetIngredientsValue(availableProduct);
					}
				}
				_productionCostCache[availableProduct] = productionCost;
				_distributionCostCache[availableProduct] = distributionCost;
				_totalCostCache[availableProduct] = totalCost;
			}
			ListPool<float>.Return(distributionCosts);
			ListPool<float>.Return(productionCosts);
		}

		private void UpdateProfitAndMarkupCaches()
		{
			foreach (ProductDefinition availableProduct in _availableProducts)
			{
				float sales = 0f;
				foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
				{
					// Sales are summed over every settlement for the local player, plus the
					// state's sales.
					sales += settlement.productStatistics.GetSalesFigures(availableProduct, dateFrom, dateTo, Player.localPlayer);
				}
				sales += State.instance.GetSalesFigures(availableProduct, dateFrom, dateTo);
				float totalCost = GetTotalCost(availableProduct);
				_profitCache[availableProduct] = sales - totalCost;
				// Example: sales 340 against total cost 170 give profit 170 and markup 2. With no
				// cost, markup is 0 rather than a division by zero.
				_markupCache[availableProduct] = ((totalCost > 0f) ? (sales / totalCost) : 0f);
			}
		}

		private void OnBuildingRegistered(Building building)
		{
			RegisterBuilding(building);
		}

		private void OnBuildingDemolished(Building building, IActor demolisher, IActor owner)
		{
			UnregisterBuilding(building);
		}

		private void RegisterBuilding(Building building)
		{
			// Buildings of other owners are ignored and get no subscriptions.
			if (!building.GetOwner().Equals(Player.localPlayer))
			{
				return;
			}
			building.onDemolish += OnBuildingDemolished;
			RecipeUser recipeUser = building.GetComponent<RecipeUser>();
			if ((bool)recipeUser)
			{
				_recipeUsers.Add(recipeUser);
				recipeUser.onRecipeChanged.AddListener(OnRecipeUserRecipeChanged);
				// The map is updated here only if a recipe is already set. Later changes arrive
				// through OnRecipeUserRecipeChanged.
				if ((bool)recipeUser.currentRecipe)
				{
					UpdateProductToRecipeUsersMap(recipeUser, null, recipeUser.currentRecipe);
					UpdateAvailableProducts();
				}
			}
			BuildingTransportManager transportManager = building.GetComponent<BuildingTransportManager>();
			if ((bool)transportManager)
			{
				transportManager.paidForDispatch += OnPaidForDispatch;
			}
		}

		/// <summary>
		/// Reverses RegisterBuilding. It stops the dispatch subscription, removes the recipe user
		/// from every product of its current recipe, stops listening for recipe changes and drops
		/// it from the list.
		/// </summary>
		private void UnregisterBuilding(Building building)
		{
			BuildingTransportManager transportManager = building.GetComponent<BuildingTransportManager>();
			if ((bool)transportManager)
			{
				transportManager.paidForDispatch -= OnPaidForDispatch;
			}
			RecipeUser recipeUser = building.GetComponent<RecipeUser>();
			if ((bool)recipeUser)
			{
				if ((bool)recipeUser.currentRecipe)
				{
					foreach (Product item in recipeUser.currentRecipe.result)
					{
						_productToRecipeUsers.GetSafe(item.definition).Remove(recipeUser);
					}
				}
				recipeUser.onRecipeChanged.RemoveListener(OnRecipeUserRecipeChanged);
				_recipeUsers.Remove(recipeUser);
			}
			building.onDemolish -= OnBuildingDemolished;
		}

		private void OnRecipeUserRecipeChanged(RecipeUser recipeUser, Recipe oldRecipe, Recipe newRecipe)
		{
			UpdateProductToRecipeUsersMap(recipeUser, oldRecipe, newRecipe);
			UpdateAvailableProducts();
		}

		private void UpdateProductToRecipeUsersMap(RecipeUser recipeUser, Recipe oldRecipe, Recipe newRecipe)
		{
			// Old outputs are removed before new ones are added. A null recipe on either side is
			// skipped, so a first assignment only adds and a cleared recipe only removes.
			if (oldRecipe != null)
			{
				foreach (Product item in oldRecipe.result)
				{
					_productToRecipeUsers.GetSafe(item.definition).Remove(recipeUser);
				}
			}
			if (newRecipe != null)
			{
				foreach (Product item in newRecipe.result)
				{
					_productToRecipeUsers.GetSafe(item.definition).Add(recipeUser);
				}
			}
			UpdateAvailableProducts();
		}

		private void UpdateAvailableProducts()
		{
			// Rebuilt from scratch using all known recipes of the local player's recipe users, not
			// only their current recipes.
			_availableProducts.Clear();
			foreach (RecipeUser recipeUser in Player.localPlayer.buildings.recipeUsers)
			{
				foreach (Recipe knownRecipe in recipeUser.knownRecipes)
				{
					foreach (Product result in knownRecipe.result)
					{
						_availableProducts.Add(result.definition);
					}
				}
			}
		}

		private void OnPaidForDispatch(BuildingTransportManager transport, TransportRequestHandle request, Vehicle vehicle, float amount)
		{
			// The payment is charged to the requested product on the current month's first day.
			_distributionCostRecord.GetSafe(request.product).Add(currentMonthFirstDay, amount);
		}

		public void OnSavegameSerialize()
		{
			_savegameProductCostRecord = GetSavegameListForRecordDictionary(_productCostRecord);
			_savegameDistributionCostRecord = GetSavegameListForRecordDictionary(_distributionCostRecord);
		}

		private List<SerializedRecordEntry> GetSavegameListForRecordDictionary(Dictionary<ProductDefinition, AggregatedCostTimeTree> dictionary)
		{
			// One entry per product and date, with the product stored as a prefab identifier.
			List<SerializedRecordEntry> list = new List<SerializedRecordEntry>();
			foreach (KeyValuePair<ProductDefinition, AggregatedCostTimeTree> item in dictionary)
			{
				SavegamePrefabIdentifier product = SavegamePrefabIdentifier.Create(item.Key);
				AggregatedCostTimeTree value = item.Value;
				foreach (KeyValuePair<GameDate, float> entry in value)
				{
					list.Add(new SerializedRecordEntry
					{
						product = product,
						gameDate = entry.Key,
						value = entry.Value
					});
				}
			}
			return list;
		}

		public void AfterSavegameLoad()
		{
			// Rebuilds both cost trees from the lists read from the savegame.
			RestoreRecordDictionaryFromSavegameList(_productCostRecord, ref _savegameProductCostRecord);
			RestoreRecordDictionaryFromSavegameList(_distributionCostRecord, ref _savegameDistributionCostRecord);
		}

		private void RestoreRecordDictionaryFromSavegameList(Dictionary<ProductDefinition, AggregatedCostTimeTree> dictionary, ref List<SerializedRecordEntry> savegameList)
		{
			foreach (SerializedRecordEntry savegame in savegameList)
			{
				ProductDefinition key = (ProductDefinition)savegame.product.GetPrefab();
				AggregatedCostTimeTree safe = dictionary.GetSafe(key);
				safe.Add(savegame.gameDate, savegame.value);
			}
			// Cleared through the ref so the flattened list is not kept after restoring.
			savegameList = null;
		}
	}
}
