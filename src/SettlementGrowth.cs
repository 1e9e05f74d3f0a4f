/*
 * Drives population change. TryGrow sums the products consumed in a period and may start tier
 * advancement when the population is at the tier limit and the region's permit has an owner. It
 * then raises the desired population once per product. The real population moves to the desired
 * value, capped by the capacity of live houses, and is checked again each time the building queue
 * finishes a house. Tier thresholds are rolled once from each tier's range, stored by tier id and
 * serialized, so they stay fixed after a load. populationLimit is the next tier's threshold, so
 * the population is capped until the settlement advances.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class SettlementGrowth : SettlementBehaviour, ISettlementGrowth
    {
        /// <summary>
        /// Target population; the real population moves toward it as house capacity allows.
        /// </summary>
        [SavegameSerialized]
        int _desiredPopulation;

        /// <summary>
        /// Total units consumed in the last TryGrow call; IsGrowing and IsProspering compare this
        /// total with the config thresholds.
        /// </summary>
        [SavegameSerialized]
        int _consumedProducts;

        /// <summary>
        /// Maps a tier id to its rolled population threshold. InitializeTierThresholds fills it
        /// when it is empty.
        /// </summary>
        [SavegameSerialized]
        Dictionary<int, int> _tierToPopulationLimit; 

        public int populationLimit
        {
            get
            {
                // If we got no next tier, our population limit is irrelevant:
                return ( settlement.tier.nextTier ? GetTierThreshold( settlement.tier.nextTier ) : settlement.population );
            }
        }

        public bool populationLimitReached
        {
            get
            {
                return settlement.population >= populationLimit;
            }
        }

        public SettlementTier GetTierForCurrentPopulation()
        {
            InitializeTierThresholds();

            SettlementTier tierThatMatchesPopulation = null;
            // Moves up through the sorted tiers while the population meets the next tier's
            // threshold. For example, with tiers A, B and C, where B has a threshold of 1000 and C
            // one of 5000, a population of 3000 passes A (3000 >= 1000) and stops at B (3000 <
            // 5000).
            foreach ( var tier in SettlementTier.sortedTiers )
            {
                tierThatMatchesPopulation = tier;

                if ( tier.nextTier && settlement.population >= GetTierThreshold(tier.nextTier))
                    continue;

                break;
            }

            // Null only when no tier was iterated.
            if ( !tierThatMatchesPopulation )
            {
                Debug.LogError( string.Format( "Could not find tier for settlement {0} with population {1}!", settlement.settlementName, settlement.population ) );
            }

            return tierThatMatchesPopulation;
        }

        public int GetTierThreshold( SettlementTier tier )
        {
            int threshold;
            if ( _tierToPopulationLimit.TryGetValue( tier.tierId, out threshold ) )
            {
                return threshold;
            }
            // A tier missing from the map gets int.MaxValue, so it can never be reached.
            return int.MaxValue;
        }

        public bool TryGrow( Dictionary< ProductDefinition, int > consumedProducts )
        {
            // The sum is reset on every call, so it reflects only this batch of consumed products.
            _consumedProducts = 0;

            foreach ( var p in consumedProducts )
            {
                _consumedProducts += p.Value;
            }

            // Advancement starts only when growth is blocked, the population is at the tier limit,
            // advancement is possible and the region's permit has an owner; that owner is passed
            // to StartAdvancement.
            if ( !CanGrow( _consumedProducts ) &&
                  populationLimitReached &&
                  settlement.advancement.canAdvance &&
                  PermitManager.instance.IsPermitTaken( settlement.region, null ) )
            {
                settlement.advancement.StartAdvancement( PermitManager.instance.GetPermitOwner( settlement.region, null ) );
            }


            // Growth is still attempted for each product even after advancement starts;
            // GrowPopulation clamps to the limit, and the method returns true in every case.
            foreach ( var p in consumedProducts )
            {
                GrowPopulation( p.Value, p.Key );
            }
            
            return true;
        }

        public bool CanGrow( int consumedProductCount )
        {
            return      !settlement.isDead &&
                        settlement.advancement.canGrow &&
                        consumedProductCount >= config.growth.growthThreshold &&
                        !populationLimitReached;
        }
        
        public bool IsGrowing()
        {
            return _consumedProducts >= config.growth.growthThreshold;
        }

        public bool IsProspering()
        {
            return _consumedProducts >= config.growth.prosperityThreshold;
        }

        public bool IsWaitingForSponsor()
        {
            // The same condition as the advancement check in TryGrow, except that the region's
            // permit has no owner yet.
            return      populationLimitReached &&
                        settlement.advancement.canAdvance &&
                        !PermitManager.instance.IsPermitTaken( settlement.region, null );
        }

        public int GetNeededResidentialBuildings()
        {
            var averageCapacity = settlement.type.GetAverageHouseCapacity( settlement.tier );
            var deltaPopulation = _desiredPopulation - GetPopulationCapacity();

            // For example, a desired population of 1200, a capacity of 1000 and an average house
            // capacity of 150 give 200 / 150 = 1.33, rounded up to 2 houses. A negative gap clamps
            // to 0.
            var needed = Mathf.CeilToInt( deltaPopulation / (float)averageCapacity );
            return Mathf.Max(needed, 0);
        }

        int GetPopulationCapacity()
        {
            int totalCapacity = 0;
            // Dead houses add nothing, and the total is capped at populationLimit.
            foreach ( var b in settlement.buildings.houses )
            {
                if ( b.isDead )
                    continue;

                totalCapacity += b.capacity;
            }

            // Clamping to capacity limit
            return Mathf.Clamp( totalCapacity, 0, populationLimit );
        }

        void GrowPopulation( int consumedProduct, ProductDefinition productDefinition )
        {
            // A new roll happens only once the real population has caught up with the previous
            // target.
            if ( _desiredPopulation > settlement.population )
                return; // There's still desired growth?

            var minGrowth = config.growth.minGrowthPerConsumedProduct;
            var maxGrowth = config.growth.maxGrowthPerConsumedProduct;
            int growthPerProduct = World.instance.deterministicRandom.Next( minGrowth, maxGrowth + 1 ); // Max inclusive

            // Additional factoring for categories
            growthPerProduct = Mathf.RoundToInt( growthPerProduct * productDefinition.productCategory.growthMultiplier );

            // Each product counts up to maxProductsAffectingGrowth units. For example, a roll of 3
            // with a multiplier of 2 gives 6 per unit; 40 units capped at 25 give 150, so a
            // population of 1000 targets 1150, clamped to the limit.
            var growth = growthPerProduct * Mathf.Min( consumedProduct, config.growth.maxProductsAffectingGrowth );
            _desiredPopulation = Mathf.Clamp( settlement.population + growth, 0, populationLimit );

            UpdatePopulation();
        }

        public void ChangePopulation( int amount )
        {
            // The real and desired populations both shift by the same amount, each clamped to the
            // range 0 to populationLimit, so the gap between them stays the same unless a clamp is
            // hit.
            settlement.population = Mathf.Clamp(settlement.population + amount, 0, populationLimit);

            // If we've grown above our desired population, just adjust it accordingly.
            _desiredPopulation = Mathf.Clamp(_desiredPopulation + amount, 0, populationLimit);
        }

        void UpdatePopulation()
        {
            if ( settlement.population >= _desiredPopulation )
                return;

            // The target is the desired population capped by house capacity. For example, a
            // desired 1150 with a capacity of 1100 sets the population to 1100.
            var target = Mathf.Clamp( _desiredPopulation, 0, GetPopulationCapacity() );
            if ( settlement.population != target )
            {
                settlement.population = target;
            }
        }

        void OnBuilt( BuildingQueueRequestHandledDelegateArgs args )
        {
            // Ignores failed requests and buildings with no house. ReferenceEquals tests for a
            // true null reference and bypasses Unity's overloaded null check.
            if ( args.state == BuildingQueueRequestState.FAILED ||
                 object.ReferenceEquals( args.building.house, null ) )
                return;

            UpdatePopulation();
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);

            settlement.buildingQueue.requestHandled += OnBuilt;

            if ( isLoadedFromSavegame )
            {
                InitializeTierThresholds();
                // On load, the saved thresholds are kept because the map is not empty. The
                // population is clamped to the limit, and the serialized desired population is
                // overwritten with it.
                settlement.population = Mathf.Clamp( settlement.population, 0, populationLimit );
                _desiredPopulation = settlement.population;
            }
            else
            {
                InitializeTierThresholds();
            }
        }

        void InitializeTierThresholds()
        {
            // Returns early once the map has entries, so values that were loaded or already rolled
            // are never rolled again.
            if ( _tierToPopulationLimit != null && _tierToPopulationLimit.Count > 0 )
                return;

            _tierToPopulationLimit = new Dictionary< int, int >();
            var tiers = GameData.instance.GetAssetsRO( typeof(SettlementTier) );
            foreach ( SettlementTier t in tiers )
            {
                // Each tier's threshold is drawn once from its range, so the limits can differ
                // between games.
                _tierToPopulationLimit[ t.tierId ] = t.threshold.RandomInRange();
            }
        }

        [ContextMenu( "Grow By 100k People") ]
        void ForceGrowth()
        {
            // The added amount is clamped to the limit, so this raises the desired population only
            // as far as the current tier allows.
            _desiredPopulation += 100000;
            // We'll reach our desired population at the next update <3
            _desiredPopulation = Mathf.Clamp( _desiredPopulation, 0, populationLimit );
        }
    }
}
