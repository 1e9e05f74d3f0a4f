/*
 * Collects recipe-using buildings reported by a BuildingDiscoverer and sorts them into sources and
 * targets. On a timer it moves each distributed product from the sources into this building's own
 * storage, and from there hands it out to the targets. Each target gets only what its current
 * recipe still lacks. Targets are served in a rotating order that carries on from cycle to cycle.
 * The building's storage acts as the buffer between the pull step and the push step. Units handed
 * out are summed and written to the analysis system at each day end.
 */
namespace ProjectAutomata
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    [SavegameEntityComponent]
    public class ProductDistributor : BuildingBehaviour, IBuildingCreatedCallbackReceiver
    {
        [GameDataObjectProperty(typeof(ProductDefinition))]
        public List<ProductDefinition> distributedProducts;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public List<DataCategory> sourceCategories;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public List<DataCategory> targetCategories;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition distributionAnalysisItemDef;

        /// <summary>
        /// Measured in game days; ShouldDistribute multiplies it by the TimeManager's seconds per
        /// day, so 1.0 gives one cycle per in-game day.
        /// </summary>
        public float updateIntervalInDays = 1.0f;
        /// <summary>
        /// Upper bound on what AcquireProduct pulls from a single source in one cycle; this
        /// building's free space can lower it further.
        /// </summary>
        public int maxAcquiredProduct = 99;

        /// <summary>
        /// Filled and emptied only by the discoverer callbacks; a building that qualifies as a
        /// source is never also added to the targets.
        /// </summary>
        private readonly List<RecipeUser> _sources = new();
        private readonly List<RecipeUser> _targets = new();

        private BuildingDiscoverer discoverer => _discoverer.Get(this);
        private TransportPriorityResolver priority => _priority.Get(this);

        public int sourceCount => _sources.Count;

        public int targetCount => _targets.Count;

        /// <summary>
        /// Real seconds accumulated toward the next cycle, advanced by Time.deltaTime in
        /// ShouldDistribute.
        /// </summary>
        private float _timeSinceLastDistribution;
        /// <summary>
        /// Units pushed to targets since the last day end; UpdateAnalysis logs it and then resets
        /// it.
        /// </summary>
        private int _distributed;

        [SavegameSerialized]
        private int _lastTargetIndex = -1;

        private LazyComponentRef<BuildingDiscoverer> _discoverer;
        private LazyComponentRef<TransportPriorityResolver> _priority;

        /// <summary>
        /// Appends the current sources to the given list, or to a pooled list when none is passed.
        /// The list is not cleared first, and nothing here returns a pooled list.
        /// </summary>
        public List<RecipeUser> GetSourcesWithinRange(List<RecipeUser> preAlloc = null)
        {
            ListPool<RecipeUser>.GetIfNull(ref preAlloc);

            foreach (var source in _sources)
            {
                preAlloc.Add(source);
            }

            return preAlloc;
        }

        public List<RecipeUser> GetTargetsWithinRange(List<RecipeUser> preAlloc = null)
        {
            ListPool<RecipeUser>.GetIfNull(ref preAlloc);

            foreach (var target in _targets)
            {
                preAlloc.Add(target);
            }

            return preAlloc;
        }

        /// <summary>
        /// A building without an IWarehouseClient counts as allowed; one that has it must set
        /// canUseProductDistributor. An empty sourceCategories list accepts every category.
        /// </summary>
        public bool IsValidSource(Building source)
        {
            return InAnySourceCategory(source) && (source.GetComponent<IWarehouseClient>()?.canUseProductDistributor ?? true);
        }

        public bool IsValidTarget(Building target)
        {
            return InAnyTargetCategory(target);
        }

        /// <summary>
        /// True while the target's recipe demand, scaled by its module count, exceeds what it
        /// already stores.
        /// </summary>
        public bool NeedsToDistribute(ProductDefinition product, RecipeUser target)
        {
            return CountNeeded(product, target) > 0;
        }

        private void OnDiscoverableRegistered(BuildingDiscoverer sender, IDiscoverable discoverable)
        {
            // Non-RecipeUser discoverables are ignored. The source test is checked first, so a
            // building matching both sets becomes a source only.
            var recipeUser = discoverable as RecipeUser;
            if (!recipeUser) return;

            if (IsValidSource(recipeUser.building))
                _sources.Add(recipeUser);
            else if (IsValidTarget(recipeUser.building))
                _targets.Add(recipeUser);
        }

        private void OnDiscoverableUnregistered(BuildingDiscoverer sender, IDiscoverable discoverable)
        {
            var recipeUser = discoverable as RecipeUser;
            if (!recipeUser) return;

            // Classification is recomputed with the same source-first rules to decide which list
            // to remove from.
            if (IsValidSource(recipeUser.building))
                _sources.Remove(recipeUser);
            else if (IsValidTarget(recipeUser.building))
                _targets.Remove(recipeUser);
        }

        /// <summary>
        /// An empty category list matches any building.
        /// </summary>
        private bool InAnySourceCategory(Building building) =>
            sourceCategories.Count == 0 || building.category.IsInAnyCategory(sourceCategories);

        private bool InAnyTargetCategory(Building building) =>
            targetCategories.Count == 0 || building.category.IsInAnyCategory(targetCategories);

        private void UpdateAnalysis(GameDate gd)
        {
            analysis.LogAnalysisData(distributionAnalysisItemDef, _distributed);
            _distributed = 0;
        }

        private void Update()
        {
            // Nothing runs until a full interval has passed; after that, each product is first
            // pulled in and then pushed out in the same cycle.
            if (!ShouldDistribute()) return;

            foreach (var product in distributedProducts)
            {
                AcquireProduct(product);

                // Acquisition still happens while transport is blocked; only the push to targets
                // is skipped.
                if (priority.IsTransportBlocked(product, TransportPriorityResolver.TransportType.AUTO)) continue;

                DistributeProduct(product);
            }
        }

        private bool ShouldDistribute()
        {
            // Example: 1.0 days at 60 seconds per day gives a 60 second interval.
            var intervalInSeconds = updateIntervalInDays * ManagerBehaviour<TimeManager>.instance.secondsPerDay;
            _timeSinceLastDistribution += Time.deltaTime;

            if (_timeSinceLastDistribution > intervalInSeconds)
            {
                // Subtracting instead of resetting keeps the overshoot, so 61.5 accumulated
                // seconds leave 1.5 toward the next cycle. At most one cycle runs per frame.
                _timeSinceLastDistribution -= intervalInSeconds;
                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool AllManualProvidersSatisfied(ProductDefinition product, List<IManualProductProvider> manualProviders)
        {
            foreach (var item in manualProviders)
            {
                // Any one unsatisfied provider blocks pulling from that source.
                if (!item.AllConsumersSatisfied(product)) return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AcquireProduct(ProductDefinition product)
        {
            // Must check for each manual provider will take connections
            var manualProviders = ListPool<IManualProductProvider>.Get();
            // Sources without the AUTO_WH logistics flag are pulled from only when every
            // IManualProductProvider on them reports all consumers satisfied for this product.
            foreach (var source in _sources)
            {
                // Free space is re-read per source because earlier pulls in this loop used it up;
                // once it hits zero the remaining sources are skipped.
                var freeSpace = storage.FreeSpace(product);

                if (freeSpace == 0) break;

                if ((source.logistics.options & LogisticsUserOptions.AUTO_WH) == 0)
                {
                    manualProviders.Clear();
                    source.GetComponents(manualProviders);

                    if (!AllManualProvidersSatisfied(product, manualProviders)) continue;
                }

                var sourceCount = source.storage.Count(product);

                if (sourceCount > 0)
                {
                    // Example: a source holding 150 with a cap of 99 and 40 free here pulls 40.
                    // The amount actually pulled is what gets put.
                    var toPull = Mathf.Min(sourceCount, maxAcquiredProduct);
                    toPull = Mathf.Min(toPull, freeSpace);
                    storage.Put(product, source.storage.Pull(product, toPull));
                }
            }
            // The pooled provider list is handed back once every source has been checked.
            ListPool<IManualProductProvider>.Return(manualProviders);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DistributeProduct(ProductDefinition product)
        {
            var availableProduct = storage.Count(product);
            // Rotation starts just after the last served target. With 3 targets and a last index
            // of 1, the visit order is 2, 0, 1. With no targets the loop does not run.
            var startIndex = _lastTargetIndex;

            for (var steps = 0; steps < _targets.Count; ++steps)
            {
                // Stops as soon as the buffered stock is used up.
                if (availableProduct == 0) return;

                var index = (startIndex + 1 + steps) % _targets.Count;
                var target = _targets[index];
                var needed = CountNeeded(product, target);

                if (needed <= 0) continue;

                var toPush = Mathf.Min(needed, availableProduct);
                // Also limited by the target's own free space, so a full target is skipped even
                // when its recipe still needs more.
                toPush = Mathf.Min(toPush, target.storage.FreeSpace(product));

                if (toPush <= 0) continue;

                target.storage.Put(product, storage.Pull(product, toPush));
                availableProduct -= toPush;
                _distributed += toPush;
                // Records the last target served, so the next cycle starts with the one after it.
                _lastTargetIndex = index;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int CountNeeded(ProductDefinition product, RecipeUser target)
        {
            // A target with no current recipe needs nothing.
            if (!target.currentRecipe) return 0;

            var needed = target.currentRecipe.ingredients.Count(product);

            var targetModuleOwner = target.building.moduleOwner;
            // Example: a recipe needing 2 units on a building with 3 modules needs 6. If 4 are
            // stored, the result is 2.
            if (targetModuleOwner)
                needed *= targetModuleOwner.moduleCount;

            // Can go negative when the target holds more than its recipe needs; callers treat any
            // value at or below zero as no need.
            needed -= target.storage.Count(product);
            return needed;
        }

        public void OnCreated(Building building)
        {
            // Passes the distributed products as both arguments of the logistics update.
            logistics.UpdateLogistics(distributedProducts, distributedProducts);
        }

        private void Awake()
        {
            // Analysis tracking is set up only when an analysis item is assigned.
            if (distributionAnalysisItemDef)
                analysis.InitializeAnalysisItemDefUsage(distributionAnalysisItemDef);

            // From here on, source and target lists change only through these callbacks.
            discoverer.discoverableRegistered += OnDiscoverableRegistered;
            discoverer.discoverableUnregistered += OnDiscoverableUnregistered;

            ManagerBehaviour<TimeManager>.instance.onDayEnd += UpdateAnalysis;
        }

        private void OnDestroy()
        {
            // These Unity null checks cover the time manager or discoverer being destroyed before
            // this component during teardown.
            if (ManagerBehaviour<TimeManager>.instance)
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= UpdateAnalysis;

            if (discoverer)
            {
                discoverer.discoverableUnregistered -= OnDiscoverableUnregistered;
                discoverer.discoverableRegistered -= OnDiscoverableRegistered;
            }
        }
    }
}
