/*
 * Runs a settlement shop building. It picks a random set of products by tag, derives demand for
 * each from a formula, and periodically sets price modifiers from how well each product sold over
 * the last month. Units put into storage are credited to the delivering actor, and each
 * consumption round sells only credited units. The region's permit owner sells first, then other
 * actors fill whatever demand is left. Each sale pulls from storage, pays the actor, dispatches a
 * game action and records dated per-actor figures, while time manager callbacks prune history
 * yearly and count down to the next price update daily. Per-actor histories are flattened into
 * actor-ID lists before saving and rebuilt after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;


namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class Shop : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener, IKillable
	{
		[SavegameSpecialSerialized]
		public class PriceModifiers : SavegameDictionary<ProductDefinition, float>
		{
			/// <summary>
			/// Writes the product's name and then its float modifier, the layout
			/// DeserializeKeyValue reads back.
			/// </summary>
			protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<ProductDefinition, float> kvp)
			{
				writer.Write(kvp.Key.name);
				writer.Write(kvp.Value);
			}

			protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<ProductDefinition, float> kvp)
			{
				bool found = GameData.instance.TryGetAsset(reader, out ProductDefinition product);
				// The modifier is read even when the name no longer resolves, so the next entry
				// starts at the right stream position; the returned flag reports whether the
				// product was found.
				kvp = new KeyValuePair<ProductDefinition, float>(product, reader.ReadSingle());
				return found;
			}
		}

		/// <summary>
		/// Maps each actor to the units of each product it has put into storage and not yet sold.
		/// It is saved as actor id, entry count, then name/amount pairs.
		/// </summary>
		[SavegameSpecialSerialized]
		public class DeliveredByActors : SavegameDictionary<IActor, Dictionary<ProductDefinition, int>>
		{
			protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<IActor, Dictionary<ProductDefinition, int>> kvp)
			{
				writer.Write(kvp.Key.id);
				writer.Write(kvp.Value.Count);
				foreach (var productInfo in kvp.Value)
				{
					writer.Write(productInfo.Key.name);
					writer.Write(productInfo.Value);
				}
			}

			/// <summary>
			/// Products that are no longer known are dropped from the inner dictionary.
			/// </summary>
			protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<IActor, Dictionary<ProductDefinition, int>> kvp)
			{
				IActor actor = ManagerBehaviour<ActorManager>.instance.GetActor(reader.ReadInt32());
				var products = new Dictionary<ProductDefinition, int>();
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					bool found = GameData.instance.TryGetAsset(reader, out ProductDefinition product);
					// The amount is read before checking the lookup so an unknown product still
					// consumes its bytes.
					int amount = reader.ReadInt32();
					if (found)
						products[product] = amount;
				}
				kvp = new KeyValuePair<IActor, Dictionary<ProductDefinition, int>>(actor, products);
				// An entry whose actor id no longer resolves is reported as not found.
				return actor != null;
			}
		}
		
		/// <summary>
		/// Save form of one per-actor ProductInfoCollection, keyed by actor id because the runtime
		/// dictionaries are keyed by IActor; built in OnSavegameSerialize and read in
		/// LoadSavegameProductCollections.
		/// </summary>
		[Serializable]
		[SavegameSpecialSerialized]
		public class SavegameProductCollection
		{
			[SavegameSerialized] public int actorID;
			[SavegameSerialized] public ProductInfoCollection collection;

			public SavegameProductCollection()
			{
			}

			public SavegameProductCollection(int id, ProductInfoCollection productCollection)
			{
				actorID = id;
				collection = productCollection;
			}
		}

		[GameDataObjectProperty(typeof(SettlementType))]
		public List<SettlementType> settlementTypes;

		[GameDataObjectProperty(typeof(SettlementTier))]
		public List<SettlementTier> settlementTiers;

		[GameDataObjectProperty(typeof(Formula))]
		public Formula demandFormula;

		[GameDataObjectProperty(typeof(ProductTag))]
		[SavegameSerialized]	// Serialized because this array can be (in some cases) different between savegames. We also need Shops to be fully initialized after the savegame is loaded, in order to receive correct production/demand per-minute numbers.
		public ProductTag[] soldTags;

		/// <summary>
		/// Upper bound on products kept by Initialize after shuffling; fewer are kept when fewer
		/// products match soldTags.
		/// </summary>
		[FormerlySerializedAs("_maxProducts")]
		public int maxProducts = 9;
		/// <summary>
		/// Shop modifier for products with no entry in _priceModifiers, the baseline for the
		/// high/low demand checks, and the tier value when the settlement config has no price
		/// modifiers.
		/// </summary>
		[FormerlySerializedAs("_defaultModifier")]
		public float defaultModifier = 0f;
		/// <summary>
		/// Range for the random countdown, in days, to the next price modifier update; only counted
		/// down while updatePriceModifiers is set.
		/// </summary>
		[FormerlySerializedAs("_minDaysBetweenPriceUpdates")]
		public int minDaysBetweenPriceUpdates = 45;
		[FormerlySerializedAs("_maxDaysBetweenPriceUpdates")]
		public int maxDaysBetweenPriceUpdates = 90;
		[FormerlySerializedAs("_updatePriceModifiers")]
		public bool updatePriceModifiers = false;

		[FormerlySerializedAs("_mostDemandedProductChangedNotificaation")]
		[GameDataObjectProperty(typeof(NotificationSpecification))]
		public NotificationSpecification mostDemandedProductChangedNotificaation;

		/// <summary>
		/// Passed to the demand formula as shopModifier.
		/// </summary>
		[FormerlySerializedAs("_demandModifier")]
		public int demandModifier;

		public event Action priceModifiersUpdated;
		public event Action demandUpdatedEvent;

		/// <summary>
		/// Chosen once in Initialize, re-sorted by monthly sales on every price update, cleared by
		/// Kill.
		/// </summary>
		[Header("Runtime Debug")]
		[GameDataObjectProperty(typeof(ProductDefinition))]
		[SavegameSerialized]
		public List<ProductDefinition> sold;
		[SavegameSerialized]	// In earlier versions of the game, we'd get an error whenever we load an older savegame, since Shop.initialized was not saved.
		bool initialized = false;

		LazyComponentRef<IProductStorage> _storage;
		[SavegameSerialized]
		PriceModifiers _priceModifiers = new PriceModifiers();
		[SavegameSerialized]
		DeliveredByActors _deliveredByActors = new DeliveredByActors();
		/// <summary>
		/// Base demand per product from UpdateDemand, before the actor and settlement multipliers
		/// applied in GetDemand; it is not saved, so it is recomputed after a load.
		/// </summary>
		readonly Dictionary<ProductDefinition, int> _demand = new Dictionary<ProductDefinition, int>();
		/// <summary>
		/// The three per-actor histories of units sold, revenue and remaining credited stock are
		/// saved through the _savegame* lists rather than directly.
		/// </summary>
		Dictionary<IActor, ProductInfoCollection> _sales = new Dictionary<IActor, ProductInfoCollection>();
		Dictionary<IActor, ProductInfoCollection> _salesFigures = new Dictionary<IActor, ProductInfoCollection>();
		Dictionary<IActor, ProductInfoCollection> _storageFigures = new Dictionary<IActor, ProductInfoCollection>();
		[SavegameSerialized]
		readonly ProductInfoCollection _demandFigures = new ProductInfoCollection();
		[SavegameSerialized]
		readonly ProductInfoCollection _overallSales = new ProductInfoCollection();
		[SavegameSerialized]
		List<SavegameProductCollection> _savegameSales = new List<SavegameProductCollection>();
		[SavegameSerialized]
		List<SavegameProductCollection> _savegameSalesFigures = new List<SavegameProductCollection>();
		[SavegameSerialized]
		List<SavegameProductCollection> _savegameStorageFigures = new List<SavegameProductCollection>();
		[SavegameSerialized]
		int _daysToNextPricesUpdate;

		public IProductStorage storage
		{
			get { return _storage.Get(this); }
		}
		
		[SavegameSerialized]
		bool _isDead = false;
		public bool isDead => _isDead;

		/// <summary>
		/// Get the price of a product,based on global market, value modifiers and local modifiers.
		/// </summary>
		/// <param name="product">Product price</param>
		/// <param name="actor">Who asks the price?</param>
		public float GetPrice(ProductDefinition product, IActor actor)
		{
			// The global and shop modifiers add together and the actor's regional factor
			// multiplies, e.g. price 10, global 0.1, shop 0.2, actor 1.5 gives 10 × 1.3 × 1.5 =
			// 19.5.
			ProductPricingInfo info = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(product);
			return info.price
				* (1f + info.modifier + GetShopModifier(product))
				* actor.modifiers.GetProductPriceModifier(product, building.region);
		}

		/// <summary>
		/// Returns the extra price modifier of a particular product in this shop,
		/// or the default modifier if the product has none.
		/// </summary>
		public float GetShopModifier(ProductDefinition product)
		{
			if (!_priceModifiers.TryGetValue(product, out var modifier))
			{
				return defaultModifier;
			}
			return modifier;
		}

		public bool IsHighDemandProduct(ProductDefinition product)
		{
			// A product whose modifier equals the default is neither high nor low demand.
			return GetShopModifier(product) > defaultModifier;
		}

		public bool IsLowDemandProduct(ProductDefinition product)
		{
			return GetShopModifier(product) < defaultModifier;
		}

		/// <summary>
		/// Returns, per product, how many times any units of it were sold.
		/// </summary>
		public Dictionary<ProductDefinition, int> ConsumeStoredProducts(Dictionary<ProductDefinition, int> preAlloc = null)
		{
			// A caller-supplied dictionary is reused, so its existing counts are added to rather
			// than reset.
			DictionaryPool<ProductDefinition, int>.GetIfNull(ref preAlloc);
			foreach (var product in sold)
			{
				// Adds one per round in which any unit sold, not the number of units.
				if (ConsumeProduct(product))
				{
					if (!preAlloc.TryGetValue(product, out var value))
					{
						value = 0;
					}
					preAlloc[product] = value + 1;
				}
			}

			//	check for broken deliveredByActors data	//
			foreach (var product in sold)
			{
				int count = storage.Count(product);
				int deliveredCount = GetDeliveredByActorCount(product, Player.localPlayer);
				foreach (var aiPlayer in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
				{
					deliveredCount += GetDeliveredByActorCount(product, aiPlayer);
				}

				// Storage should never hold more than the local and AI players are credited with;
				// e.g. 12 stored against 8 + 2 credited pulls the 2 uncredited units.
				if (count > deliveredCount)
				{
					Debug.LogError($"Error in {buildingName} of {settlement.settlementName}. " +
					               $"{product.productName} count {count} != delivered {deliveredCount}.");
					storage.Pull(product, count - deliveredCount);
				}
			}
			return preAlloc;
		}

		/// <summary>
		/// Consume a no. units of product from the Shop storage, once per product demand per Actor,
		/// Also register counts and prices per Actor, to make economy data available for the Economy Overview panel.
		/// </summary>
		/// <param name="product">Product to consume.</param>
		private bool ConsumeProduct(ProductDefinition product)
		{
			// The permit owner of the settlement's region gets first claim on demand.
			var permit = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(settlement.region);
			var soldCount = 0;

			// there is a permit owner, who sells first
			if (permit != null)
			{
				var demand = GetDemand(product, permit);
				soldCount += ConsumeProduct(product, permit, demand);
			}

			// then the rest of the actors
			foreach (var actor in ManagerBehaviour<ActorManager>.instance.actors)
			{
				if (actor == permit) continue;

				var demand = GetDemand(product, actor);
				// Demand is one shared pool: each actor's demand is reduced by what earlier actors
				// sold, e.g. the permit owner sells 6 of a demand of 10, so the next actor with
				// demand 10 may sell 4.
				demand = Mathf.Max(demand - soldCount, 0);

				// everything has been sold
				if (demand == 0)
				{
					// The loop stops at the first actor with nothing left, so later actors get no
					// turn this round even if their modified demand is higher.
					break;
				}

				var sold = ConsumeProduct(product, actor, demand);
				soldCount += sold;
			}

			// Recorded demand is the largest single actor's demand, not a sum.
			int maxDemand = 0;
			foreach (var actor in ManagerBehaviour<ActorManager>.instance.actors)
			{
				maxDemand = Mathf.Max(maxDemand, GetDemand(product, actor));
			}
			_overallSales.Add(product, soldCount, ManagerBehaviour<TimeManager>.instance.today);
			_demandFigures.Add(product, maxDemand, ManagerBehaviour<TimeManager>.instance.today);
			
			return soldCount > 0;
		}

		private int ConsumeProduct(ProductDefinition product, IActor actor, int demand)
		{
			var deliveredByActor = GetDeliveredByActor(actor);
			deliveredByActor.TryGetValue(product, out var deliveredCount);

			// An actor sells at most the smallest of stock, remaining demand and its own credited
			// units, e.g. stock 20, demand 5, credited 3 gives 3.
			var count = Mathf.Min(storage.Count(product), demand, deliveredCount);
			// Returning here skips all figures, so rounds without a sale leave no per-actor
			// entries.
			if (count == 0) return 0;

			// actual sale of units from Shop storage
			storage.Pull(product, count);
			// Revenue uses this actor's price; the sales history stores it truncated to int, while
			// the full float amount is paid.
			var sales = count * GetPrice(product, actor);

			Utils.GetSafe(_salesFigures, actor, null)
				.Add(product, (int) sales, ManagerBehaviour<TimeManager>.instance.today);
			Utils.GetSafe(_sales, actor, null)
				.Add(product, count, ManagerBehaviour<TimeManager>.instance.today);

			if (count > 0)
			{
				deliveredByActor[product] = Mathf.Max(0, deliveredCount - count);
				// Money moves from State.instance.money to the actor's account.
				ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(State.instance.money, actor.money, sales, ManagerBehaviour<MoneyManager>.instance.productTradeCategory, transform.position);
				
				var gameAction = new ProductSoldGameAction(this, product, actor, count);
				ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new GameActionPerformedEvent(gameAction, actor));
			}

			// Logs the actor's credited units still unsold after this sale.
			Utils.GetSafe(_storageFigures, actor, null)
				.Add(product, Utils.GetSafe(deliveredByActor, product, 0), ManagerBehaviour<TimeManager>.instance.today);

			return count;
		}

		IActor GetSenderActor(IActor actor)
		{
			// Deliveries made as State.instance are credited to the local player, the same key the
			// integrity check in ConsumeStoredProducts reads.
			return actor == State.instance ? Player.localPlayer : actor;
		}
		
		Dictionary<ProductDefinition, int> GetDeliveredByActor(IActor actor)
		{
			return Utils.GetSafe(_deliveredByActors, actor, default(Dictionary<ProductDefinition, int>));
		}

		/// <summary>
		/// Get the demand for a specific product, adjusted by the actor's demand modifier and the settlement's demand multiplier.
		/// </summary>
		public int GetDemand(ProductDefinition product, IActor actor)
		{
			if (isDead) return 0;
			
			// Products with no computed base demand, such as those without a recipe, report zero.
			if (!_demand.TryGetValue(product, out var demand))
			{
				return 0;
			}

			// A null actor uses a modifier of 1; e.g. base 8, modifier 1.25, settlement multiplier
			// 1.5 rounds to 15.
			var modifier = actor?.modifiers.GetDemandModifier(product, building.region) ?? 1;
			return Mathf.RoundToInt(demand * modifier * settlement.GetDemandMultiplier());
		}

		public int GetSoldCount(ProductDefinition product, GameDate fromDate, GameDate toDate)
		{
			return _overallSales.GetProductInfo(product, fromDate, toDate);
		}

		public int GetSoldCount(ProductDefinition product, GamePeriod period)
		{
			// The window ends today and starts one period earlier.
			return _overallSales.GetProductInfo(product, ManagerBehaviour<TimeManager>.instance.today - period, ManagerBehaviour<TimeManager>.instance.today);
		}

		public int GetSoldCount(IActor actor, ProductDefinition product, GamePeriod period)
		{
			return Utils.GetSafe(_sales, actor, null).GetProductInfo(product, ManagerBehaviour<TimeManager>.instance.today - period, ManagerBehaviour<TimeManager>.instance.today);
		}
		public int GetSalesFigures(IActor actor, ProductDefinition product, GamePeriod period)
		{
			return Utils.GetSafe(_salesFigures, actor, null).GetProductInfo(product, ManagerBehaviour<TimeManager>.instance.today - period, ManagerBehaviour<TimeManager>.instance.today);
		}
		
		public int GetSalesFigures(IActor actor, ProductDefinition product, GameDate fromDate, GameDate toDate)
		{
			return Utils.GetSafe(_salesFigures, actor, null).GetProductInfo(product, fromDate, toDate);
		}
		
		public int GetSoldCount(IActor actor, ProductDefinition product, GameDate fromDate, GameDate toDate)
		{
			return Utils.GetSafe(_sales, actor, null).GetProductInfo(product, fromDate, toDate);
		}

		public List<ProductInfoCollection.SaleInfo> GetSoldCountRanged(IActor actor, ProductDefinition product, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
		{
			return Utils.GetSafe(_sales, actor, null).GetInRange(product, fromDate, toDate, preAlloc);
		}

		public List<ProductInfoCollection.SaleInfo> GetSalesFiguresRanged(IActor actor, ProductDefinition product, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
		{
			return Utils.GetSafe(_salesFigures, actor, null).GetInRange(product, fromDate, toDate, preAlloc);
		}

		public List<ProductInfoCollection.SaleInfo> GetDemandRanged(ProductDefinition product, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
		{
			return _demandFigures.GetInRange(product, fromDate, toDate, preAlloc);
		}

		public List<ProductInfoCollection.SaleInfo> GetStorageRanged(IActor actor, ProductDefinition product, GameDate from, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
		{
			return Utils.GetSafe(_storageFigures, actor, null).GetInRange(product, from, toDate, preAlloc);
		}

		public int GetDeliveredByActorCount(ProductDefinition product, IActor actor)
		{
			var deliveredByActor = GetDeliveredByActor(actor);
			deliveredByActor.TryGetValue(product, out var deliveredCount);
			return deliveredCount;
		}

		public float GetSupplyOverPeriod(ProductDefinition product, IActor actor, GamePeriod period)
		{
			// Compares sales across all actors against this actor's demand, clamped to the range 0
			// to 1.
			return Mathf.Clamp01((float) GetSoldCount(product, period) / GetDemand(product, actor));
		}

		/// <summary>
		/// Returns true if the shop has sold at least the demanded amount of soldCount products over the provided period for the actor.
		/// </summary>
		public bool SuppliedOverPeriod(GamePeriod period, int soldCount, IActor actor)
		{
			int suppliedCount = 0;
			foreach (var product in sold)
			{
				// Uses overall sales, not this actor's, and returns as soon as soldCount products
				// qualify.
				if (GetSoldCount(product, period) >= GetDemand(product, actor))
				{
					if (++suppliedCount >= soldCount)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		private void InitializeTimeManagerCallbacks() 
		{
			var timeManager = ManagerBehaviour<TimeManager>.instance;
			// Removing before adding keeps a single subscription although both OnBuilt and
			// OnWorldBecameReady call this.
			timeManager.onYearEnd -= OnTimeManagerYearEnd;
			timeManager.onYearEnd += OnTimeManagerYearEnd;
			timeManager.onDayEnd -= OnTimeManagerDayEnd;
			timeManager.onDayEnd += OnTimeManagerDayEnd;
		}

		private void OnTimeManagerYearEnd(GameDate date)
		{
			// Drops the year of history ending one year before today, so the most recent year
			// stays available to the period queries.
			var to = ManagerBehaviour<TimeManager>.instance.today - GamePeriod.year;
			var from = to - GamePeriod.year;
			_overallSales.Remove(from, to);
			_demandFigures.Remove(from, to);

			foreach (var collection in _storageFigures)
			{
				collection.Value.Remove(from, to);
			}

			foreach (var collection in _salesFigures)
			{
				collection.Value.Remove(from, to);
			}
			foreach (var collection in _sales)
			{
				collection.Value.Remove(from, to);
			}
		}

		private void OnTimeManagerDayEnd(GameDate date)
		{
			// The countdown only decreases while updatePriceModifiers is set; UpdatePriceModifiers
			// draws a new one.
			if (updatePriceModifiers && --_daysToNextPricesUpdate <= 0)
			{
				UpdatePriceModifiers();
			}
		}

		public void OnBuilt(Building building)
		{
			Initialize();
			InitializeTimeManagerCallbacks();
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// Initialize does nothing for an already initialized shop, so a loaded shop keeps its
			// saved products, and the unsaved demand is rebuilt instead.
			Initialize();
			InitializeTimeManagerCallbacks();
			if (isLoadedFromSavegame)
			{
				UpdateDemand();
			}
		}

		public void OnPut(ProductDefinition productDefinition, int amount, IActor putter)
		{
			// Subscribed to storage.onPut in Start; the credit added here caps what ConsumeProduct
			// lets this actor sell.
			var key = GetSenderActor(putter);
			var deliveryPerActor = GetDeliveredByActor(key);

			if (!deliveryPerActor.TryGetValue(productDefinition, out var total))
			{
				total = 0;
			}

			deliveryPerActor[productDefinition] = total + amount;
		}

		/// <summary>
		/// 	Picks the products sold by the Shop once, then calculates their demand and price modifiers.
		/// </summary>
		public void Initialize()
		{
			if (initialized) return;
			
			var allProducts = new List<ProductDefinition>();
			// Candidates are all products carrying any of soldTags.
			foreach (var asset in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
			{
				ProductDefinition product = asset as ProductDefinition;
				if (product.HasAnyTag(soldTags))
				{
					allProducts.Add(product);
				}
			}

			Utils.Shuffle(allProducts, true);

			if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
			{
				// Required tutorial products are moved to the front so Take keeps them.
				ForceTutorialRequiredProducts(allProducts);
			}
			sold = allProducts.Take(maxProducts).ToList(); // select random products to fill the shop on startup

			// Both updates need sold to be set; no price notification is raised here because
			// _priceModifiers is still empty.
			UpdateDemand();
			UpdatePriceModifiers();
			initialized = true;
		}

		private static void ForceTutorialRequiredProducts(IList<ProductDefinition> products)
		{
			WorldData worldData = ManagerBehaviour<TutorialManager>.instance.tutorial.worldData;
			foreach (var productDefinition in worldData.productsAlwaysSoldByShops)
			{
				// Required products absent from the candidates are skipped; each found one goes to
				// index 0, so the last listed ends up first.
				var index = products.IndexOf(productDefinition);
				if (index < 0)
				{
					continue;
				}

				products.RemoveAt(index);
				products.Insert(0, productDefinition);
			}
		}

		private void UpdatePriceModifiers()
		{
			// Ascending by units sold over the last month, so the least-sold products take the
			// first tiers.
			sold.Sort((x, y) => GetSoldCount(x, GamePeriod.month) - GetSoldCount(y, GamePeriod.month));

			if (_priceModifiers.Count > 0) 	// the previous round of price modifiers had at least one item (this is true again from 2nd round on)
			{
				ManagerBehaviour<NotificationManager>.instance.AddNotification(mostDemandedProductChangedNotificaation, building);
				_priceModifiers.Clear();	// clear this game's product and price dict
			}

			// Tiers are used in order, each covering productCount consecutive positions of the
			// sorted list.
			var priceModifiers = settlement.config.shops.priceModifiers;
			for (var i = 0; i < sold.Count; ++i)
			{
				var product = sold[i];
				float modifier = 0;
				if (priceModifiers == null || priceModifiers.Length == 0)
				{
					modifier = defaultModifier;
				}
				else
				{
					var count = 0;
					foreach (var productModifier in priceModifiers)
					{
						count += productModifier.productCount;
						// E.g. tiers (2, +0.3) and (3, 0): positions 0–1 get 0.3, positions 2–4
						// get 0, and positions from 5 on keep 0 because no tier covers them.
						if (i < count)
						{
							modifier = productModifier.priceModifier;
							break;
						}
					}
				}

				// The difficulty price offset is added to every product.
				modifier += ManagerBehaviour<GameParametersManager>.instance.difficulty.prices;
				_priceModifiers[product] = modifier;
			}

			// The next update is scheduled a random number of days ahead, drawn from the
			// deterministic world random.
			_daysToNextPricesUpdate = World.instance.deterministicRandom.Next(minDaysBetweenPriceUpdates, maxDaysBetweenPriceUpdates + 1);
			priceModifiersUpdated?.Invoke();
		}

		/// <summary>
		/// Calculates amount of products that people in the town/settlement want to buy this period for this Shop/building;
		/// </summary>
		public void UpdateDemand()
		{
			// Settlement-wide arguments are set once; the loop overwrites the per-product fields.
			var formulaArguments = new ShopFormulaArguments
			{
				consumeInterval = settlement.config.growth.consumeProductsInterval,
				difficulty = ManagerBehaviour<GameParametersManager>.instance.difficulty.demand,
				population = settlement.population,
				shopModifier = demandModifier
			};

			foreach (var product in sold)
			{
				// Products without a producing recipe get no new value, so _demand keeps whatever
				// it already held for them.
				if (!TryGetProductRecipe(product, out var recipe, out var amount)) continue;

				var tier = RecipeDatabase.instance.GetRecipeTier(recipe);
				formulaArguments.producedAmount = amount;
				formulaArguments.tierValue = settlement.config.shops.demandTierModifiers[tier];
				formulaArguments.timeToProduce = recipe.gameDays;

				// Demand is at least 1 before rounding.
				var d = Mathf.Max(1, (float) demandFormula.Evaluate(formulaArguments));
				_demand[product] = Mathf.RoundToInt(d);
			}
			demandUpdatedEvent?.Invoke();
		}

		bool TryGetProductRecipe(ProductDefinition product, out Recipe recipe, out int amount)
		{
			amount = 0;
			// Only the first recipe is used; amount is how many units of this product it yields,
			// and false is returned if it does not list the product.
			recipe = RecipeDatabase.instance.GetRecipes(product).FirstOrDefault();
			if (!recipe)
			{
				return false;
			}

			foreach (var productEntry in recipe.result.entries)
			{
				if (productEntry.definition == product)
				{
					amount = productEntry.amount;
					return true;
				}
			}
			return false;
		}

		void Update()
		{
			var orderedProducts = ListPool<ProductDefinition>.Get();	// Shop sold
			var unorderedProducts = ListPool<ProductDefinition>.Get();	// empty by default

			// The logistics update receives a pooled copy of sold each frame rather than the list
			// itself.
			orderedProducts.AddRange(sold);
			logistics.UpdateLogistics(orderedProducts, unorderedProducts);

			ListPool<ProductDefinition>.Return(orderedProducts);
			ListPool<ProductDefinition>.Return(unorderedProducts);
		}

		public void Kill()
		{
			// Once dead, GetDemand returns 0 and the emptied sold list means consumption rounds
			// sell nothing.
			_isDead = true;
			transport?.CancelAllRequests();
			GetComponent<ManualDestinationManager>()?.ClearAllSlots();
			sold.Clear();
			_storage.Clear();
		}
		public void Resurrect() { throw new NotSupportedException(); }

		void Start()
		{
			storage.onPut += OnPut;
		}

		void OnDestroy()
		{
			storage.onPut -= OnPut;
			var timeManager = ManagerBehaviour<TimeManager>.instance;
			// The time manager may already be gone during teardown.
			if (timeManager != null)
			{
				timeManager.onYearEnd -= OnTimeManagerYearEnd;
				timeManager.onDayEnd -= OnTimeManagerDayEnd;
			}
		}

		public void OnSavegameSerialize()
		{
			// Actor references are replaced by ids; the ProductInfoCollection objects themselves
			// are passed by reference.
			_savegameSales = _sales.Select(kvp => new SavegameProductCollection(kvp.Key.id, kvp.Value)).ToList();
			_savegameSalesFigures = _salesFigures.Select(kvp => new SavegameProductCollection(kvp.Key.id, kvp.Value)).ToList();
			_savegameStorageFigures = _storageFigures.Select(kvp => new SavegameProductCollection(kvp.Key.id, kvp.Value)).ToList();
		}

		public void AfterSavegameLoad()
		{
			_overallSales.AfterSavegameLoad();
			_demandFigures.AfterSavegameLoad();
			LoadSavegameProductCollections(_sales, _savegameSales);
			LoadSavegameProductCollections(_salesFigures, _savegameSalesFigures);
			LoadSavegameProductCollections(_storageFigures, _savegameStorageFigures);
		}

		void LoadSavegameProductCollections(Dictionary<IActor, ProductInfoCollection> map, List<SavegameProductCollection> save)
		{
			// Cleared first, so runtime entries are replaced by the saved ones; ids are resolved
			// through ActorManager.
			map.Clear();
			foreach (var collection in save)
			{
				collection.collection.AfterSavegameLoad();
				map.Add(ManagerBehaviour<ActorManager>.instance.GetActor(collection.actorID), collection.collection);
			}
		}
	}
}
