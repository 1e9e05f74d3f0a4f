/*
 * A town actor. Initialize validates and stores its name, type, population, region and config, and
 * Awake caches its child components. Loan terms come from formulas in the config, evaluated
 * against the population. The initial build runs child participants in priority order. The
 * settlement itself takes part at very high priority by placing its town center, laying road
 * around it and marking those tiles as important so they cannot be demolished. Each day start can
 * consume shop stock, try to grow and refresh demand, then lets the needs fulfiller act; day end
 * does nothing. On load, the important tiles are rebuilt from the buildings if the saved set is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class Settlement : SettlementBase, IInitialBuildParticipant
    {
        /// <summary>
        /// Tells DailyTick which of the two daily callbacks invoked it.
        /// </summary>
        enum TimeOfDay
        {
            BEGINNING,
            END
        }
        
        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public List<DataCategory> importantCategories;

        /// <summary>
        /// A saved set of tile indices that CanDemolishNetwork refuses to let any actor demolish.
        /// </summary>
        [SavegameSerialized] private ImportantTiles _importantTiles = new ImportantTiles();
        [SavegameSpecialSerialized]
        public class ImportantTiles : SavegameHashSet<int>
        {
            /// <summary>
            /// Each tile is written as a 32-bit int and read back the same way, and reading always
            /// reports success.
            /// </summary>
            public override void SerializeElement(System.IO.BinaryWriter writer, int element)
            {
                writer.Write(element);
            }

            public override bool DeserializeElement(System.IO.BinaryReader reader, out int tile)
            {
                tile = reader.ReadInt32();
                return true;
            }
        }

        public override void Initialize(string settlementName, SettlementType type, int population, Region region, SettlementConfig config)
        {
            if (string.IsNullOrEmpty(settlementName))
                throw new ArgumentNullException(nameof(settlementName));

            // type and region are checked with Unity's object truthiness, so a destroyed object
            // counts as missing; population must be positive.
            if (!type)
                throw new ArgumentNullException(nameof(type));

            if (population <= 0)
                throw new ArgumentOutOfRangeException(nameof(population));

            if (!region)
                throw new ArgumentNullException(nameof(region));

            _settlementName = settlementName;
            actorName = _settlementName;
            _type = type;
            _population = population;
            _region = region;

            this._config = config;

            // This runs after _population is assigned and uses growth, which Awake caches, so
            // Awake must have run first.
            this._tier = growth.GetTierForCurrentPopulation();
        }

        protected override PlacementContext CreatePlacementContext()
        {
            // Buildings are placed within the settlement's region, and the region center is given
            // as the connections target.
            var placementContext = new PlacementContext
            {
                owner = this,
                placementArea = new RegionPlacementArea(this._region, -1),
                connectionsTarget = this._region.center
            };

            return placementContext;
        }

        public override float GetLoanAmount(IActor actor)
        {
            // The loan amount depends only on population.
            var args =  new SettlementLoanFormulaArguments {population = this.population};

            return (float) this.config.loans.amount.Evaluate(args);
        }

        public override float GetLoanApr(IActor actor, int duration)
        {
            var args = new SettlementLoanFormulaArguments(duration, this.population);
            float interestModifier = actor.modifiers.GetLoanInterestModifier(this);

            // Example: a formula value of 0.08 with an interest modifier of 1.25 gives 0.1; a
            // negative product is floored to 0.
            return Mathf.Max((float)this.config.loans.apr.Evaluate(args) * interestModifier, 0);
        }

        public override int GetLoanDuration(IActor actor)
        {
            var args = new SettlementLoanFormulaArguments {population = this.population};
            // The cast truncates toward zero, so a formula value of 11.9 becomes 11.
            return (int) this.config.loans.duration.Evaluate(args);
        }

        public override void PerformInitialBuild()
        {
            var participants = new List<IInitialBuildParticipant>();
            // Unity's GetComponentsInChildren includes this object, so the settlement itself is
            // one of the participants.
            GetComponentsInChildren(participants);

            //Order participants
            participants.Sort((x, y) => x.priority - y.priority);

            foreach (var participant in participants)
            {
                participant.PerformInitialBuild(this.buildingQueue);
            }

            // Called once, after every participant has queued its requests.
            this.buildingQueue.ForceRequests();
        }

        public override void PerformPostInitialBuild()
        {
            // Post-build hooks run in component order, without sorting.
            var participants = GetComponentsInChildren<IPostInitialBuildParticipant>();

            foreach (var participant in participants)
            {
                participant.OnInitialBuildCompleted();
            }
        }

        public void MakeTileImportant(int tile)
        {
            this._importantTiles.Add(tile);
        }

        public void MakeTilesImportant(List<int> tiles)
        {
            foreach (var tile in tiles)
            {
                MakeTileImportant(tile);
            }
        }

        public bool IsImportantTile(int tile)
        {
            return this._importantTiles.Contains(tile);
        }

        public override bool CanDemolishNetwork(IActor actor, ConnectivityNetwork network, int tile)
        {
            // An actor may demolish a network tile only if it owns the tile on that network's
            // layer and the tile is not important.
            return !this.IsImportantTile(tile) && network.realityLayer.GetOwner(tile) == actor;
        }

        void DailyTick(TimeOfDay timeOfDay)
        {
            // During a tutorial DailyTick does nothing, and END ticks return right after this
            // check.
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
                return;

            if (timeOfDay == TimeOfDay.END)
                return;

            // Without the catch, an exception would escape into the TimeManager's event invocation
            // and the remaining subscribers to that event would not run.
            try
            {
                if (this.config.growth.ShouldConsumeProducts(ManagerBehaviour<TimeManager>.instance.today))
                {
                    // The consumed totals come from the dictionary pool and are returned once
                    // growth has used them. Needs are tried on every non-tutorial day start,
                    // whether or not it is a consumption day.
                    var totalConsumed = this.ConsumeProducts();
                    if (growth.TryGrow(totalConsumed))
                    {
                        UpdateDemand();
                    }

                    DictionaryPool<ProductDefinition, int>.Return(totalConsumed);
                }

                needsFulfiller.TryFulfillNeeds();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        Dictionary<ProductDefinition, int> ConsumeProducts(Dictionary<ProductDefinition, int> preAlloc = null)
        {
            // A pooled dictionary is taken only when none is passed in. Every shop writes into
            // that same dictionary.
            DictionaryPool<ProductDefinition, int>.GetIfNull(ref preAlloc);

            foreach (var shop in this.buildings.shops)
            {
                shop.ConsumeStoredProducts(preAlloc);
            }
            return preAlloc;
        }

        void UpdateDemand()
        {
            foreach (var building in this.buildings.shops)
            {
                building.UpdateDemand();
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // These references are cached here, so Initialize, loans, growth and the day ticks all
            // rely on Awake having run.
            this.buildingQueue = this.Get<ActorBuildingQueue>();
            this.urbanPlanner = GetComponentInChildren<SettlementUrbanPlanner>();
            this.growth = GetComponentInChildren<SettlementGrowth>();
            this.productStatistics = GetComponentInChildren<SettlementProductStatistics>();
            this.needsFulfiller = GetComponentInChildren<SettlementNeedsFulfiller>();
            this.contracts = GetComponentInChildren<SettlementContractManager>();
            this.advancement = GetComponentInChildren<SettlementAdvancement>();
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);

            ManagerBehaviour<TimeManager>.instance.onDayStart += OnDayStart;
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;

            if (isLoadedFromSavegame)
            {
                // Only loaded games rebuild the set; new games fill it when the town center is
                // built.
                RebuildImportantTilesIfNeeded();
            }
        }

        void OnDayStart(GameDate gameDate)
        {
            this.DailyTick(TimeOfDay.BEGINNING);
        }

        void OnDayEnd(GameDate gameDate)
        {
            this.DailyTick(TimeOfDay.END);
        }

        void RebuildImportantTilesIfNeeded()
        {
            // A non-empty saved set is kept as is; a rebuild happens only when the set is empty.
            if (this._importantTiles.Count > 0)
                return;

            var tiles = ListPool<int>.Get();
            
            foreach (var building in buildings)
            {
                if (!IsImportantBuilding(building))
                    continue;

                var topology = building.GetComponent<BuildingTopology>();
                tiles.Clear();
                topology.GetAffectedTiles(tiles);

                int minX = int.MaxValue, maxX = int.MinValue;
                int minY = int.MaxValue, maxY = int.MinValue;
                foreach (var tile in tiles)
                {
                    int tileX, tileY;
                    Tile.GetCoordinates(tile, out tileX, out tileY);
                    // The bounding box is grown by one tile: a footprint of x 5..7 and y 3..4
                    // gives the rectangle 4..8 by 2..5.
                    minX = Mathf.Min(tileX - 1, minX);
                    maxX = Mathf.Max(tileX + 1, maxX);

                    minY = Mathf.Min(tileY - 1, minY);
                    maxY = Mathf.Max(tileY + 1, maxY);
                }

                // Clamping keeps the rectangle inside the world, so at a map edge the ring lies on
                // the edge tiles.
                minX = Mathf.Clamp(minX, 0, World.Size - 1);
                maxX = Mathf.Clamp(maxX, 0, World.Size - 1);
                minY = Mathf.Clamp(minY, 0, World.Size - 1);
                maxY = Mathf.Clamp(maxY, 0, World.Size - 1);

                tiles.Clear();
                // The tiles come from the path MakePath builds for that rectangle, corners
                // included.
                PathHelper.MakePath(minX, minY, maxX, maxY, tiles, PathHelper.MakePathOptions.INCLUDE_CORNERS);

                var roadLayer = ConnectivityNetworks.Road.realityLayer;
                foreach (var tile in tiles)
                {
                    // Only tiles that currently hold road become important.
                    if (roadLayer.At(tile))
                    {
                        this._importantTiles.Add(tile);
                    }
                }
            }
            
            ListPool<int>.Return(tiles);
        }

        bool IsImportantBuilding(Building building)
        {
            foreach (var category in this.importantCategories)
            {
                // A match with any one important category is enough.
                if (building.category.IsInCategory(category))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 50 is the smallest predefined priority, so the settlement sorts ahead of participants
        /// with larger values.
        /// </summary>
        public int priority { get; } = InitialBuildPriority.VERY_HIGH_PRIORITY;

        public void PerformInitialBuild(ActorBuildingQueue buildingQueue)
        {
            // The request is handled later, and its result arrives in OnTownCenterBuilt.
            buildingQueue.RequestBuilding(this.type.townCenterPrefab, this.placementContext, OnTownCenterBuilt);
        }

        void OnTownCenterBuilt(BuildingQueueRequestHandledDelegateArgs args)
        {
            // A failure is only logged: no road, no important tiles and no regional building are
            // set.
            if (args.state == BuildingQueueRequestState.FAILED)
            {
                Debug.LogError($"Could not build town center for '{settlementName}'!");
                return;
            }

            var borderTiles = new List<int>();
            // The path around the placed building, at its tile and rotation, is laid as road owned
            // by this settlement and then marked important.
            args.building.topology.GetPathAroundBuilding(args.tile, args.rotation, borderTiles);

            ConnectivityUtils.PlacePathAndValidate(ConnectivityNetworks.Road.realityLayer, borderTiles, this);

            MakeTilesImportant(borderTiles);

            // SettlementContractManager later uses this building as the contract icon's context
            // building.
            this.region.regionalBuilding = args.building;
        }
    }
}
