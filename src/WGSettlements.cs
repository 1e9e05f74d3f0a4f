/*
 * Chooses which regions get settlements, what type each one is, and its starting population.
 * DoGenerate shuffles the regions, works out how many settlements to make, and fills a queue of
 * populations sized from the generator config's ranges. Settlements are then placed in shuffled
 * region order. The optional ensure-all-types pass runs first, and each MakeSettlement call takes
 * one population from the queue. A last check logs an error for every settlement type that ended
 * up with no settlement. The queue is then emptied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class WGSettlements : WGBehaviour
    {
        [SerializeField] private SettlementGeneratorConfig _generatorConfig = default;
        [SerializeField] private bool ensureAllTypes = false;

        [WGBehaviourUserFloatPercentageField(0, 1,
            name = "Settlement Generation Frequency",
            presetName = "Settlement Generation Frequency",
            presets = new string[] { "Very Low", "Low", "Medium", "High", "Very High" },
            presetValues = new object[] { 0.2f, 0.4f, 0.6f, 0.8f, 1.0f },
            standardPresetValue = 4
        )]
        public float settlementGenerationFrequency = 1.0f;

        /// <summary>
        /// Holds at least settlementCount values once InitializePopulationQueue has run. It can
        /// hold more, because each range gets at least one entry. It is cleared at the end of
        /// DoGenerate, so unused values are not kept.
        /// </summary>
        private readonly Queue<int> _populationQueue = new Queue<int>();
        private List<SettlementConfig> _settlementConfigs = new List<SettlementConfig>();

        protected override WGResult DoGenerate()
        {
            _settlementConfigs = GameData.instance.GetAssets<SettlementConfig>();
            List<Region> regions = new List<Region>(RegionManager.instance.regions);
            Utils.Shuffle(regions);

            // Example: with 10 regions and a frequency of 0.6, CeilToInt(6.0) gives 6 settlements.
            // The next line keeps the result between 1 and the region count.
            int settlementCount = Mathf.CeilToInt(regions.Count * Mathf.Clamp01(settlementGenerationFrequency));
            settlementCount = Mathf.Clamp(settlementCount, 1, regions.Count);
            InitializePopulationQueue(settlementCount);

            if (ensureAllTypes)
            {
                int typeCount = GameData.instance.GetAssetsRO(typeof(SettlementType)).count;
                // One settlement per type is placed first, in the first shuffled region that type
                // accepts. The region is removed from the list so the general loop below cannot
                // overwrite it.
                if (settlementCount >= typeCount)
                {
                    foreach (SettlementType type in GameData.instance.GetAssetsRO(typeof(SettlementType)))
                    {
                        Region region = regions.Find(r => type.ValidateRegion(r));
                        if (region != null)
                        {
                            region.settlement = MakeSettlement(region, type);
                            regions.Remove(region);
                        }
                        else
                        {
                            Debug.LogErrorFormat("Could not find suitable region for settlement type {0}, skipping", type);
                        }
                    }
                }
                else
                {
                    Debug.LogError("Not enough regions for all settlement types!");
                }
            }

            foreach (Region region in regions)
            {
                // The count reported by SettlementManager includes settlements made by the
                // ensure-all-types pass, so the two passes together stop at settlementCount.
                if (SettlementManager.instance.settlementCount >= settlementCount)
                {
                    break;
                }
                region.settlement = MakeSettlement(region, GetSettlementType(region));
            }

            // This check only logs and does not change the result.
            foreach (SettlementType type in GameData.instance.GetAssetsRO(typeof(SettlementType)))
            {
                SettlementBase sd = SettlementManager.instance.settlements.Find(s => s.type == type);
                if (sd == null)
                {
                    Debug.LogError("Could not find settlement of type " + type + " seed " + World.seed);
                }
            }

            _populationQueue.Clear();

            return WGResult.Success();
        }

        private SettlementBase MakeSettlement(Region region, SettlementType settlementType)
        {
            string name = region.regionName;
            int population = _populationQueue.Dequeue();
            // The config is picked at random from those that report they can spawn this type.
            SettlementConfig conf = Utils.RandomItem(_settlementConfigs.FindAll(sc => sc.CanSpawnType(settlementType)));

            return SettlementManager.instance.CreateSettlement(name, settlementType, population, region, conf);
        }

        private SettlementType GetSettlementType(Region region)
        {
            var types = new List<SettlementType>(GameData.instance.GetAssets<SettlementType>());
            // Sorts by priority, highest first, so the highest-priority type whose ValidateRegion
            // accepts the region wins. If no type accepts it, the method throws ArgumentException.
            types.Sort((x, y) => y.priority - x.priority);

            foreach (SettlementType type in types)
            {
                if (type.ValidateRegion(region))
                {
                    return type;
                }
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Example: coverages of 2, 1 and 1 normalize to 0.5, 0.25 and 0.25. With 5 settlements,
        /// RoundToInt gives 2 (2.5 rounds to even), 1 and 1, so 4 values are queued. The loop at
        /// the end adds one more from the coverage-2 range.
        /// </summary>
        private void InitializePopulationQueue(int settlementCount)
        {
            // Throws when no generator config is assigned or it has no population ranges.
            if (!_generatorConfig || _generatorConfig.initialPopulation.Length == 0)
            {
                throw new InvalidOperationException();
            }

            // Normalize coverages
            IDictionary<SettlementPopulationRange, float> normalizedCoverage = new Dictionary<SettlementPopulationRange, float>();
            float totalCoverage = 0.0f;
            foreach (var range in _generatorConfig.initialPopulation)
            {
                totalCoverage += range.coverage;
            }
            foreach (var range in _generatorConfig.initialPopulation)
            {
                normalizedCoverage[range] = range.coverage / totalCoverage;
            }

            IDictionary<SettlementPopulationRange, int> coverages = new Dictionary<SettlementPopulationRange, int>();
            foreach (var range in _generatorConfig.initialPopulation)
            {
                float coverage = normalizedCoverage[range];
                int population = Mathf.RoundToInt(coverage * settlementCount);
                // The clamp gives every range at least one entry, even when its share rounds to
                // zero.
                coverages[range] = Mathf.Clamp(population, 1, settlementCount);
            }

            foreach (var kvp in coverages)
            {
                SettlementPopulationRange range = kvp.Key;
                int count = kvp.Value;
                for (int i = 0; i < count; i++)
                {
                    EnqueuePopulationValue(range);
                }
            }

            if (_populationQueue.Count < settlementCount)
            {
                var ranges = new List<SettlementPopulationRange>(_generatorConfig.initialPopulation);
                // Sorts by coverage, largest first. The difference is scaled by ushort.MaxValue
                // because the comparer must return an int. Differences smaller than 1/65535
                // truncate to 0 and count as equal.
                ranges.Sort((x, y) => (int)(ushort.MaxValue * (y.coverage - x.coverage)));
                var biggestRange = ranges[0];
                while (_populationQueue.Count < settlementCount)
                {
                    // enqueue more
                    EnqueuePopulationValue(biggestRange);
                }
            }
        }

        private void EnqueuePopulationValue(SettlementPopulationRange range)
        {
            // The upper bound is exclusive for Next, so the +1 makes maxPopulation a possible
            // result.
            int population = World.instance.deterministicRandom.Next(range.minPopulation, range.maxPopulation + 1);
            _populationQueue.Enqueue(population);
        }
    }
}
