/*
 * Runs a building's recipe-based production. Each frame, Update starts a new production line when
 * CanStartProducing allows it, then ticks every running line. When a line completes,
 * FinishProduction records the output, raises events and logs analysis data. The lines come from
 * the virtual StartProducing. The protected helpers move goods through productStorage, with
 * openReservations holding the output slots reserved in between. Changing currentRecipe rebuilds
 * storage, reservations, lines and logistics. TimeManager month and year callbacks roll the
 * counters and trim dated history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    using static ProductionSpeedModifierType;

    /// <summary>
    /// Fields marked SavegameSerialized persist: the recipe, counters, dated histories,
    /// reservations and efficiency frame counts. Icons, running lines and the cached storage are
    /// rebuilt at runtime.
    /// </summary>
    [SavegameEntityComponent]
    public class RecipeUser : BuildingBehaviour, ICopyableSettings, IBuildingBuiltCallbackReceiver, IDiscoverable
    {

        /// <summary>
        /// Output slots reserved for results still in production. Handles are pooled and go back to
        /// the pool manager on owner change, destroy and recipe change.
        /// </summary>
        [SavegameSerialized] public List<StorageReservationHandle> openReservations = new List<StorageReservationHandle>();

        [NonSerialized] private IProductStorage _storage;

        /// <summary>
        /// Dated per-product records that back the range queries; OnYearEnd trims them.
        /// </summary>
        [SavegameSerialized] protected ProductInfoCollection producedGoods = new ProductInfoCollection();
        [SavegameSerialized] protected ProductInfoCollection consumedGoods = new ProductInfoCollection();
        
        /// <summary>
        /// Looked up on the same GameObject on first use and cached; while none is found, the
        /// lookup repeats on each access.
        /// </summary>
        public IProductStorage productStorage
        {
            get
            {
                if (_storage == null)
                {
                    _storage = GetComponent<IProductStorage>();
                }

                return _storage;
            }
        }

        public event ProductionCompleteDelegate onProductProduced;

        [GameDataObjectProperty(typeof(Recipe))] public Recipe initialRecipe;
        public float productionSpeed;
        [GameDataObjectProperty(typeof(Recipe))]
        [FormerlySerializedAs("AvailableRecipes")]
        public Recipe[] availableRecipes;

        /// <summary>
        /// Returns all availableRecipes when the owner has no ITechTreeAgent, otherwise only the
        /// unlocked ones. The Where filter is deferred, so unlock state is read when the sequence
        /// is enumerated.
        /// </summary>
        public IEnumerable<Recipe> knownRecipes
        {
            get
            {
                ITechTreeAgent techTree = building.buildingOwner.Get<ITechTreeAgent>();
                
                if (techTree != null)
                {
                    return availableRecipes.Where(recipe => techTree.IsRecipeUnlocked(recipe));
                }

                return availableRecipes;
            }
        }

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition productionAnalysisItemDef;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition efficiencyAnalysisItemDef;

        public Stat producedGoodsStat;

        /// <summary>
        /// Assigning this directly skips the icon update and the reset done in
        /// NewRecipeWasSelected.
        /// </summary>
        [SavegameSerialized] protected Recipe _currentRecipe;
        
        [SavegameSerialized] public int producedLastMonth;
        [SavegameSerialized] public int producedThisMonth;
        [SavegameSerialized] public int totalProduced;

        [SavegameSerialized] public AverageStatistic currentProducedAverage;

        /// <summary>
        /// Their ratio is the efficiency logged at month end; for example, 200 frames with 150
        /// units of work gives 75.
        /// </summary>
        [SavegameSerialized] protected float productionFrames;
        [SavegameSerialized] protected float framesSpentProducing;
        
        [FormerlySerializedAs("_productIconPrefab")]
        public ProductIcon productIconPrefab;
        [FormerlySerializedAs("_productIcon")]
        public ProductIcon productIcon;
        [SerializeField]
        public float productIconUpdaterInterval = 1;
        private float _productIconUpdateTime = 0;

        private LazyComponentRef<IBuildingEfficiency> _efficiency;

        /// <summary>
        /// Assigning the same recipe does nothing, so storage is not cleared. A different recipe
        /// updates the icon, then runs NewRecipeWasSelected with the previous recipe.
        /// </summary>
        public Recipe currentRecipe
        {
            get => _currentRecipe;
            set
            {
                if (_currentRecipe == value)
                    return;

                var oldRecipe = _currentRecipe;
                _currentRecipe = value;
                if (productIcon != null)
                {
                    productIcon.SetProductIcon(_currentRecipe.SvgIcon);
                }

                NewRecipeWasSelected(oldRecipe);
            }
        }

        /// <summary>
        /// This is the first result entry, or null when there is no recipe, no result list, or an
        /// empty one.
        /// </summary>
        public Product currentOutput => (currentRecipe == null || currentRecipe.result == null) ? null : 
            (currentRecipe.result.entries.Count == 0 ? null : currentRecipe.result.entries[0]);
        
        /// <summary>
        /// Reports true and ignores writes here; FinishProduction still sets it false for derived
        /// types that keep it.
        /// </summary>
        public virtual bool isProducing
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Added to productionFrames each frame; it is also the work threshold below which Update
        /// reports a stall.
        /// </summary>
        protected virtual int productionFactor
        {
            get
            {
                return 1;
            }
        }
        
        private IBuildingEfficiency efficiency => _efficiency.Get(this);
        
        private List<ProductionUpdateDelegate> productionLines = new List<ProductionUpdateDelegate>();

        /// <summary>
        /// workAmount counts toward efficiency, and complete removes the line. ignoreProduction
        /// lets a line end without FinishProduction.
        /// </summary>
        public struct ProductionStatus
        {
            public int workAmount;
            public bool complete;
            public bool ignoreProduction;

            public ProductionStatus(int workAmount, bool complete, bool ignoreProduction = false)
            {
                this.workAmount = workAmount;
                this.complete = complete;
                this.ignoreProduction = ignoreProduction;
            }
        }
        
        public virtual void Awake()
        {
            producedThisMonth = 0;
            producedLastMonth = 0;
            currentProducedAverage = new AverageStatistic(10);
        }

        public virtual void Start()
        {
            if (analysis != null)
            {
                analysis.InitializeAnalysisItemDefUsages(new[] { productionAnalysisItemDef });
                analysis.InitializeAnalysisItemDefUsages(new[] { efficiencyAnalysisItemDef });
            }

            // Only the local player's buildings get a product icon; UpdateProductIcon skips
            // buildings without one.
            if (building.GetOwner() == Player.localPlayer)
            {
                productIcon = Instantiate(productIconPrefab);
                productIcon.Initialize(building.gameObject);
                if (currentOutput != null)
                {
                    productIcon.SetProductIcon(currentRecipe.SvgIcon);
                }
            }
            if (currentOutput != null && productIcon != null)
            {
                productIcon.SetProductIcon(currentRecipe.SvgIcon);
            }

            building.onOwnerChanged += OnOwnerChanged;

            ManagerBehaviour<TimeManager>.instance.onYearEnd += OnYearEnd;
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }

        /// <summary>
        /// Creates the icon when the local player gains the building and destroys it when they lose
        /// it. Pending reservations are returned and running lines dropped, so production in
        /// progress ends without FinishProduction.
        /// </summary>
        protected virtual void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
        {
            if (newOwner == Player.localPlayer)
            {
                productIcon = Instantiate(productIconPrefab);
                productIcon.Initialize(building.gameObject);
            
                if (currentOutput != null)
                {
                    productIcon.SetProductIcon(currentRecipe.SvgIcon);
                }
            }
            else if (oldOwner == Player.localPlayer)
            {
                Destroy(productIcon);
            }

            foreach (var reservation in openReservations)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
            }
            
            openReservations.Clear();

            productionLines.Clear();
        }

        public bool CanBeDiscovered(IActor owner)
        {
            return owner == building.GetOwner();
        }

        /// <summary>
        /// Update calls this after CanStartProducing passes, then ticks the returned delegate each
        /// frame until it reports complete.
        /// </summary>
        protected virtual ProductionUpdateDelegate StartProducing()
        {
            return null;
        }

        /// <summary>
        /// At most one line starts per frame, but several can run at once because the check repeats
        /// every frame.
        /// </summary>
        private void Update()
        {
            productionFrames += productionFactor;

            if (CanStartProducing())
            {
                productionLines.Add(StartProducing());
            }
            
            var workDone = 0f;

            for (var i = 0; i < productionLines.Count; i++)
            {
                var status = productionLines[i].Invoke(Time.deltaTime);
                workDone += status.workAmount;
                framesSpentProducing += status.workAmount;

                if (status.complete)
                {
                    // The decrement keeps the index on the element that shifted into the removed
                    // slot.
                    productionLines.RemoveAt(i--);
                    if (!status.ignoreProduction)
                    {
                        FinishProduction();
                    }
                }
            }
            // Counts as stalled when this frame's total work is below productionFactor, e.g.
            // factor 1 with no line doing work.
            UpdateProductIcon(GetProgress(), workDone < productionFactor, building.IsStateFlagSet(BuildingStateFlags.CanWork));
        }

        protected virtual float GetProgress()
        {
            return 0f;
        }

        /// <summary>
        /// Refreshes at most once per interval, and subtracting keeps the overshoot: with interval
        /// 1 and 1.3 s accumulated, 0.3 s carries over. Progress freezes while stalled, and the
        /// stalled flag shows only while the building can work.
        /// </summary>
        private void UpdateProductIcon(float currentProgress, bool productionStalled, bool working)
        {
            if (!productIcon)
                return;
            _productIconUpdateTime += Time.deltaTime;
            if (_productIconUpdateTime < productIconUpdaterInterval)
                return;

            _productIconUpdateTime -= productIconUpdaterInterval;
            if (!productionStalled)
                productIcon.Progress = currentProgress;
            productIcon.IsWorking = working;
            productIcon.ProductionStalled = working && productionStalled; 
        }

        /// <summary>
        /// Removes the TimeManager subscriptions and returns reservations, skipping managers that
        /// are null.
        /// </summary>
        public virtual void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
                ManagerBehaviour<TimeManager>.instance.onYearEnd -= OnYearEnd;
            }

            foreach (var reservation in openReservations)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance?.ReturnEntity(reservation);
            }
        }
        
        /// <summary>
        /// Takes initialRecipe, else availableRecipes[0], which throws on an empty array. If that
        /// choice is locked, the first unlocked recipe replaces it; if none is unlocked, the choice
        /// stays. Each assignment goes through the setter.
        /// </summary>
        public Recipe SetInitialRecipe()
        {
            currentRecipe = initialRecipe;

            if (!currentRecipe)
            {
                currentRecipe = availableRecipes[0];
            }

            // No tech tree, just return current recipe...
            var techTree = building.buildingOwner.Get<ITechTreeAgent>();
            if (techTree == null || techTree.IsRecipeUnlocked(currentRecipe))
            {
                return currentRecipe;
            }
            
            // Let's try to find a recipe that has been unlocked! Any should be better than the initial recipe.
            foreach (var recipe in availableRecipes)
            {
                if (techTree.IsRecipeUnlocked(recipe))
                {
                    currentRecipe = recipe;
                    break;
                }
            }

            return currentRecipe;
        }

        /// <summary>
        /// The figure from result.Count() feeds totals, the monthly counter and analysis. The event
        /// and producedGoods get each entry's own amount. The stat is set only for local-player
        /// buildings.
        /// </summary>
        protected virtual void FinishProduction()
        {
            var amount = currentRecipe.result.Count();
            totalProduced += amount;
            producedThisMonth += amount;
            foreach(var product in currentRecipe.result)
            {
                onProductProduced?.Invoke(building, product.definition, product.amount);
            }
            
            if(analysis != null)
                analysis.LogAnalysisData(productionAnalysisItemDef, amount);

            foreach (var product in currentRecipe.result)
            {
                producedGoods.Add(product.definition, product.amount, ManagerBehaviour<TimeManager>.instance.today);
                if (producedGoodsStat != null && building.GetOwner() == Player.localPlayer)
                {
                    producedGoodsStat.SetValue(product.amount);
                }
            }

            isProducing = false;
        }
        
        /// <summary>
        /// Checks a window from one GamePeriod.year ago up to today, which is the span OnYearEnd
        /// keeps.
        /// </summary>
        public bool HasProducedProduct(ProductDefinition product)
        {
            var now = ManagerBehaviour<TimeManager>.instance.today;
            var yearAgo = now - GamePeriod.year;
            return GetProducedInRange(product, yearAgo, now) > 0;
        }

        public bool HasConsumedProduct(ProductDefinition product)
        {
            var now = ManagerBehaviour<TimeManager>.instance.today;
            var yearAgo = now - GamePeriod.year;
            return GetConsumedInRange(product, yearAgo, now) > 0;
        }

        public int GetConsumedInRange(ProductDefinition product, GameDate fromDate, GameDate toDate)
        {
            return consumedGoods.GetProductInfo(product, fromDate, toDate);
        }

        public List<ProductInfoCollection.SaleInfo> GetConsumedRanged(ProductDefinition product,
            GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
        {
            return consumedGoods.GetInRange(product, fromDate, toDate, preAlloc);
        }
        
        public int GetProducedInRange(ProductDefinition product, GameDate fromDate, GameDate toDate)
        {
            return producedGoods.GetProductInfo(product, fromDate, toDate);
        }

        public List<ProductInfoCollection.SaleInfo> GetProducedRanged(ProductDefinition product,
            GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
        {
            return producedGoods.GetInRange(product, fromDate, toDate, preAlloc);
        }

        /// <summary>
        /// Needs a recipe, the CanWork flag, every ingredient in storage, and room to reserve every
        /// result as PUT. Nothing is reserved here.
        /// </summary>
        protected virtual bool CanStartProducing()
        {
            if (currentRecipe == null)
                return false;

            if (!building.IsStateFlagSet(BuildingStateFlags.CanWork))
            {
                return false;
            }

            if (!productStorage.ContainsAll(currentRecipe.ingredients))
            {
                return false;
            }

            if (!productStorage.CanReserveAll(currentRecipe.result, StorageReservationType.PUT))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Pulls the ingredients, then records each one as consumed today.
        /// </summary>
        protected void ConsumeIngredients(ProductList products)
        {
            productStorage.Pull(products);
            foreach (var product in products)
            {
                consumedGoods.Add(product.definition, product.amount, ManagerBehaviour<TimeManager>.instance.today);
            }
        }

        protected void ReserveProductionResultSlots(ProductList products)
        {
            foreach (var result in products)
            {
                ReserveProductResultSlot(result);
            }
        }

        /// <summary>
        /// On failure, only an error is logged, and DeliverProductionResults later falls back to an
        /// unreserved put.
        /// </summary>
        protected void ReserveProductResultSlot(Product product)
        {
            if (productStorage.Reserve(product.definition, product.amount, StorageReservationType.PUT, building.GetOwner(),
                out var reservation))
            {
                openReservations.Add(reservation);
            }
            else
            {
                Debug.LogError("Product storage reservation failed even tho production start was validated on recipe user!");
            }
        }

        /// <summary>
        /// Uses the first reservation matching both definition and amount, removes it and compares
        /// the delivered amount. If there is no match, the whole products list is put directly with
        /// the third argument true.
        /// </summary>
        protected void DeliverProductionResults(ProductList products)
        {
            foreach (var product in products)
            {
                StorageReservationHandle reservation = StorageReservationHandle.EMPTY;
                
                // Find matching reservation
                for (var i = 0; i < openReservations.Count; i++)
                {
                    // Match both definition and amount
                    if (openReservations[i].definition == product.definition)
                        if (openReservations[i].amount == product.amount)
                        {
                            reservation = openReservations[i];
                            break;
                        }
                    
                    if (openReservations[i].storage != productStorage)
                    {
                        Debug.LogError($"Reservation {openReservations[i]} doesn't belong in {building.buildingName}!?!");
                    }
                }
                
                if (!reservation.isValidHandle)
                {
                    Debug.LogError("Production result delivery without reservation!?");
                    if (!productStorage.Put(products, building.GetOwner(), true))
                    {
                        Debug.LogError("Production result could not be put in storage!");
                    }
                }
                else
                {
                    openReservations.Remove(reservation);
                    if (productStorage.Put(reservation) != product.amount)
                    {
                        Debug.LogError("Production result delivery result didnt match result entry!?");
                    }
                }
            }
        }
        
        /// <summary>
        /// Keeps only stock that is an ingredient or result of the new recipe and clears the rest.
        /// Reservations and lines are dropped, the kept stock is put back, and logistics gets the
        /// new inputs and outputs through pooled lists. Listeners are notified last.
        /// </summary>
        protected virtual void NewRecipeWasSelected(Recipe oldRecipe)
        {
            var previouslyStored = new List<Product>();
            foreach (var product in productStorage)
            {
                if (currentRecipe.ingredients.Count(product.definition) > 0 ||
                    currentRecipe.result.Count(product.definition) > 0)
                {
                    previouslyStored.Add(Product.Create(product.definition, product.amount));
                }
            }
            
            productStorage.Clear();
            
            foreach (var reservation in openReservations)
            {
                ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(reservation);
            }
            
            openReservations.Clear();
            productionLines.Clear();

            foreach (var product in previouslyStored)
            {
                productStorage.Put(product.definition, product.amount);
            }

            if (logistics != null)
            {
                var products = ListPool<ProductDefinition>.Get();
                var results = ListPool<ProductDefinition>.Get();
                
                currentRecipe.ingredients.WriteAvailableProducts(products);
                currentRecipe.result.WriteAvailableProducts(results);
                
                logistics.UpdateLogistics(products, results);

                ListPool<ProductDefinition>.Return(products);
                ListPool<ProductDefinition>.Return(results);
            }

            SendMessage("OnRecipeUserChangedRecipe", SendMessageOptions.DontRequireReceiver);
            
            onRecipeChanged?.Invoke(this, oldRecipe, currentRecipe);
        }

        /// <summary>
        /// For example, speed 2 with an actor modifier of 1.5 and efficiency 0.5 gives 2 × 0.75 =
        /// 1.5.
        /// </summary>
        public float GetFinalProductionSpeed(ProductionSpeedModifierType modifierType = ALL)
        {
            return productionSpeed * GetProductionSpeedModifier(modifierType);
        }

        /// <summary>
        /// Each flag in modifierType enables one factor. A missing efficiency component counts as
        /// 1, and negative efficiency is clamped to 0.
        /// </summary>
        public float GetProductionSpeedModifier(ProductionSpeedModifierType modifierType = ALL)
        {
            float workSpeedModifier = 1;
            
            if ((modifierType & ACTOR_MODIFIERS) != 0)
                workSpeedModifier *= building.buildingOwner.modifiers.GetRecipeTimeModifier(building.region ,currentRecipe);

            if ((modifierType & BUILDING_EFFICIENCY) != 0)
                workSpeedModifier *= Mathf.Max(efficiency?.efficiency ?? 1, 0);

            return workSpeedModifier;
        }

        /// <summary>
        /// For example, 3 game days at speed 1.5 take 2; with no recipe the time is infinite.
        /// </summary>
        public float GetFinalProductionTime(ProductionSpeedModifierType modifierType = ALL)
        {
            if (!currentRecipe)
            {
                return Mathf.Infinity;
            }

            return currentRecipe.gameDays / GetFinalProductionSpeed(modifierType);
        }

        /// <summary>
        /// The counters are logged and reset only when frames were counted and gd.CountDays()
        /// exceeds 1; otherwise they carry into the next month. Monthly output always rolls over.
        /// </summary>
        private void OnMonthEnd(GameDate gd)
        {
            if (analysis && productionFrames > 0 && gd.CountDays() > 1)
            {
                analysis.LogAnalysisData(efficiencyAnalysisItemDef, 100 * (framesSpentProducing / productionFrames));
                framesSpentProducing = productionFrames = 0;
            }

            currentProducedAverage.Add(producedThisMonth);
            producedLastMonth = producedThisMonth;
            producedThisMonth = 0;
        }

        /// <summary>
        /// Deletes entries dated between two years and one year before today, so about the last
        /// year remains.
        /// </summary>
        private void OnYearEnd(GameDate gd)
        {
            var today = ManagerBehaviour<TimeManager>.instance.today;
            var yearAgo = today - GamePeriod.year;
            var twoYearsAgo = yearAgo - GamePeriod.year;
            producedGoods.Remove(twoYearsAgo, yearAgo);
            consumedGoods.Remove(twoYearsAgo, yearAgo);
            if (analysis)
            {
                analysis.Remove(twoYearsAgo, yearAgo);
            } 
        }

        /// <summary>
        /// Goes through the setter, so the target resets its own storage and logistics; targets
        /// that are not RecipeUsers are ignored.
        /// </summary>
        public virtual void WriteMySettingsTo(object other)
        {
            var rec = other as RecipeUser;
            if (!rec)
            {
                return;
            }

            rec.currentRecipe = currentRecipe;
        }
        
        /// <summary>
        /// Keeps an existing recipe, such as a loaded or copied one.
        /// </summary>
        public void OnBuilt(Building building)
        {
            if (!currentRecipe)
            {
                SetInitialRecipe();
            }
        }

        public class RecipeEvent : UnityEvent<RecipeUser, Recipe, Recipe>
        { }
        public RecipeEvent onRecipeChanged = new RecipeEvent();

        public void RegisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
        {
        }

        public void UnregisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
        {
        }

        public delegate void ProductionCompleteDelegate(Building building, ProductDefinition product, int amount);

        /// <summary>
        /// Each running line gets one call per frame with Time.deltaTime.
        /// </summary>
        public delegate ProductionStatus ProductionUpdateDelegate(float timeDelta);

        public virtual void AfterSavegameLoad()
        {
            producedGoods.AfterSavegameLoad();
            consumedGoods.AfterSavegameLoad();
        }
    }
}
