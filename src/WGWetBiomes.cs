/*
 * Paints wetness-based biomes onto land tiles. DoGenerate first builds a ground-water map that
 * spreads outward from every water tile, falling off with distance. Then, for each BiomeSpecs
 * entry in turn, it grows random patches by flood fill until the spec's share of tiles is reached
 * or PANIC attempts run out. Whether a tile takes a biome depends on GetDesirability, which
 * compares the tile's ground water (raised by simplex noise) with the spec's wetness window. Later
 * specs can overwrite earlier ones, except where a tile already has the same biome.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class WGWetBiomes : WGBehaviour
    {
        [Serializable]
        public struct BiomeSpecs
        {
            [Range(0.0f, 1.0f)]
            public float frequency;
            [Range(0, 15)]
            public int minWetness;
            [Range(0, 15)]
            public int idealWetness;
            [Range(0, 15)]
            public int maxWetness;

            public int minTilesPerPatch;
            public int maxTilesPerPatch;

            public Biome biome;
        }

        [Header("Biomes")]
        public BiomeSpecs[] biomeSpecs = default;

        [Header("Groundwater Simplex")]
        public float groundwaterFrequency = 1.0f;
        public int groundwaterOctaves = 2;
        public float groundwaterLacunarity = 0.5f;
        public float groundwaterPersistence = 0.5f;

        private SimplexHeightMap simplex;
        /// <summary>
        /// A random offset added to each tile index before sampling, so the noise pattern changes
        /// with the deterministic seed.
        /// </summary>
        private int simplexOffset;

        private byte[] groundWaterLevel;

        [Header("Generation")]
        public int PANIC = 200;

        protected byte GetGroundWater(int tile)
        {
            // Example: with a stored base of 9 and noise of 0.7, the noise contribution is
            // FloorToInt(11.2) = 11, giving 11. A noise value of 1.0 would give 16, which is then
            // capped at 15.
            byte baseWaterLevel = GetBaseGroundWater(tile);
            // Account for the simplex value - only increase, and clamp within the 0-15 range.
            int simplexContribution = Mathf.FloorToInt(simplex.Get(tile + simplexOffset, groundwaterFrequency, groundwaterOctaves, groundwaterLacunarity, groundwaterPersistence) * 16.0f);
            return (byte)Mathf.Min(Mathf.Max(baseWaterLevel, simplexContribution), 15);
        }

        protected byte GetBaseGroundWater(int tile)
        {
            return groundWaterLevel[tile];
        }
        /// <summary>
        /// Stored values are capped at 16, while GetGroundWater caps what it returns at 15.
        /// </summary>
        protected void SetGroundWater(int tile, byte value)
        {
            if (value > 16)
            {
                value = 16;
            }
            groundWaterLevel[tile] = value;
        }
        /// <summary>
        /// Only raises the stored value, so where spreads from nearby water overlap, the highest
        /// value wins. Indices that are not valid tiles are ignored.
        /// </summary>
        private void IncreaseGroundWater(int tile, byte value)
        {
            if (!Tile.IsValid(tile))
            {
                return;
            }

            if (value > GetBaseGroundWater(tile))
            {
                SetGroundWater(tile, value);
            }
        }

        protected float GetDesirability(int tile, BiomeSpecs specs)
        {
            byte groundWater = GetGroundWater(tile);
            if (groundWater < specs.minWetness || groundWater > specs.maxWetness)
            {
                return 0.0f;
            }
            else if (groundWater < specs.idealWetness)
            {
                // Desirability falls off linearly from 1 at the ideal value. The +1 keeps it above
                // 0 at the window edges. Example: with min 4, ideal 8 and max 12, a value of 6 or
                // 10 gives 1 - 2/5 = 0.6, a value of 4 gives 0.2, and a value of 3 gives 0.
                return 1.0f - (float)(specs.idealWetness - groundWater) / (float)(specs.idealWetness - specs.minWetness + 1);
            }
            else
            {
                return 1.0f - (float)(groundWater - specs.idealWetness) / (float)(specs.maxWetness - specs.idealWetness + 1);
            }
        }

        protected bool CanPlaceBiome(int tile, BiomeSpecs specs)
        {
            // Water-blocked tiles and shore tiles never receive a wet biome.
            return !World.Block.IsBlocked(tile, BlockReason.Water) && World.Biomes.biomes[tile] != Biome.Shore;
        }

        public override void Initialize(World world)
        {
            base.Initialize(world);
            groundWaterLevel = new byte[World.SizeIndex];
            simplex = new SimplexHeightMap();
            simplexOffset = World.instance.deterministicRandom.Next(1 << 21);
        }

        /// <summary>
        /// Sets the water tile to 13, then spreads falling values up to 8 steps out, from 12 at
        /// step 1 to 5 at step 8. Directions whose neighbour is itself water are skipped.
        /// </summary>
        private void SetGroundWaterAround(int center)
        {
            int distance = 8;
            int initialValue = 13;
            bool[] bordersWater = new bool[4];
            for(int i = 0; i < 4; i++)
            {
                int t = Tile.dir4[i] + center;
                if(Tile.IsValid(t))
                {
                    bordersWater[i] = World.Water.IsWater(Tile.dir4[i] + center);
                }
            }

            SetGroundWater(center, (byte)initialValue);

            for (int i = 0; i < 4; i++)
            {
                if (bordersWater[i])
                {
                    continue;
                }

                int currentTile = center;

                // When the previous direction in Tile.dir4 borders water, only a straight line of
                // tiles in direction i is raised.
                if (bordersWater[(i + 3) % 4])
                {
                    for (int j = 1; j <= distance; j++)
                    {
                        currentTile += Tile.dir4[i];
                        IncreaseGroundWater(currentTile, (byte)(initialValue - j));
                    }
                }
                else
                {
                    // Otherwise, for each step j, the walk starts j tiles out along direction i.
                    // It raises j+1 tiles along the next direction in Tile.dir4, then j tiles
                    // along the one after that, all with the same value.
                    for (int j = 1; j <= distance; j++)
                    {
                        int perpendicular = Tile.dir4[(i + 1) % 4];
                        byte fillValue = (byte)(initialValue - j);
                        currentTile = center + Tile.dir4[i] * j;

                        for (int k = 0; k <= j; k++)
                        {
                            currentTile += perpendicular;
                            IncreaseGroundWater(currentTile, fillValue);
                        }

                        perpendicular = Tile.dir4[(i + 2) % 4];

                        for (int k = 0; k < j; k++)
                        {
                            currentTile += perpendicular;
                            IncreaseGroundWater(currentTile, fillValue);
                        }
                    }
                }
            }
        }

        protected override WGResult DoGenerate()
        {
            // Ground water is seeded from every water tile before any biome is placed, because
            // GetDesirability reads it.
            for (int i = 0; i < World.SizeIndex; i++)
            {
                if (World.Water.IsWater(i))
                {
                    SetGroundWaterAround(i);
                }
            }

            foreach (BiomeSpecs specs in biomeSpecs)
            {
                System.Random rand = World.instance.deterministicRandom;
                // Example: 65536 tiles at a frequency of 0.05 give a target of 3276 tiles for this
                // spec.
                int target = Mathf.FloorToInt(World.SizeIndex * specs.frequency);
                int placed = 0;
                int panic = 0;

                while (placed < target)
                {
                    if ((panic++) > PANIC)
                    {
                        Debug.LogWarning("Panic!");
                        break;
                    }

                    int tile = rand.Next(World.SizeIndex);
                    if (GetDesirability(tile, specs) == 0)
                    {
                        continue; // Not suitable
                    }

                    int patchCounter = 0;

                    // Choose a random center and attempt to generate a patch around it.
                    var frontierList = new List<int>();
                    frontierList.Add(tile);
                    var visited = new HashSet<int>();

                    int tries = 0;
                    // A patch stops growing when the frontier is empty, maxTilesPerPatch tiles
                    // have been converted, or it has taken maxTilesPerPatch * 5 items from the
                    // frontier.
                    while (frontierList.Any() && patchCounter < specs.maxTilesPerPatch && tries++ < specs.maxTilesPerPatch * 5)
                    {
                        int t = Utils.RandomItemAndRemove(frontierList);

                        if (visited.Contains(t))
                        {
                            continue; // Already added or evaluated
                        }
                        visited.Add(t);

                        float desirability = GetDesirability(t, specs);
                        if (desirability == 0)
                        {
                            continue; // Not suitable
                        }

                        // Add a bit of randomness to the final result
                        if (patchCounter > specs.minTilesPerPatch && rand.NextDouble() > desirability)
                        {
                            continue;
                        }

                        // A tile that already has this biome is not counted, but its neighbours
                        // are still added, so growth passes through existing patches.
                        if (CanPlaceBiome(t, specs) && World.Biomes.biomes[t] != specs.biome)
                        {
                            World.Biomes.biomes[t] = specs.biome;
                            patchCounter++;
                        }

                        // Add neighbours to the frontier
                        foreach (int n in Tile.GetAdjacent(t))
                        {
                            frontierList.Add(n);
                        }
                    }
                    // Only newly converted tiles count toward the target.
                    placed += patchCounter;
                }
            }

            return WGResult.Success();
        }
    }
}
