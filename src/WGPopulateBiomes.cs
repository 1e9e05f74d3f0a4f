/*
 * Places resource nodes on tiles according to per-biome weights, with one random draw per tile.
 * Biomes without their own entry use a default item set, but only on a defaultChance fraction of
 * their tiles. A tile of a configured biome gets a resource when the draw falls below that biome's
 * total resource weight, and the resource is chosen by accumulating weights.
 */
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata {
    
    public class WGPopulateBiomes : WGBehaviour {

        [System.Serializable]
        public class BiomeItems {
            /// <summary>
            /// A value of -1 marks the sum as not yet computed; once read, the cached total ignores
            /// later changes to resources.
            /// </summary>
            protected float _rt = -1;
            public float totalResourceFrequency {
                get { 
                    if(_rt == -1) {
                        _rt = resources.Sum(r => r.chancePerTile);
                    }
                    return _rt;
                }
            }
            public Biome biome;
            public ResourceFrequency[] resources;
            public GOFrequency[] aesthetic;
        }

        [System.Serializable]
        public struct ResourceFrequency {
            [GameDataObjectProperty(typeof(ResourceNode))]
            public ResourceNode obj;
            [UnityEngine.Range(0.0f,1.0f)]
            public float chancePerTile;
        }

        [System.Serializable]
        public struct GOFrequency {
            public UnityEngine.GameObject obj;
            [UnityEngine.Range(0.0f,1.0f)]
            public float chancePerTile;
        }

        public WGPopulateBiomes.BiomeItems[] biomeItems;
        public WGPopulateBiomes.BiomeItems defaultBiomeItems;
        public float defaultChance = 0.2f;

        protected override WGResult DoGenerate() {
            var biomeLookup = new Dictionary<Biome, WGPopulateBiomes.BiomeItems>();
            foreach(var biomeItem in biomeItems) {
                // If two entries name the same biome, the later one replaces the earlier.
                biomeLookup[biomeItem.biome] = biomeItem;
            }
            foreach(Biome biome in System.Enum.GetValues(typeof(Biome))) {
                if(!biomeLookup.ContainsKey(biome)) {
                    // Biomes without an entry map to null so that the lookup below never misses a
                    // key.
                    biomeLookup[biome] = null;
                }
            }
            for(int tileIndex=0; tileIndex<World.SizeIndex; tileIndex++) {
                Biome biome = World.Biomes.biomes[tileIndex];
                WGPopulateBiomes.BiomeItems fromBiome = biomeLookup[World.Biomes.biomes[tileIndex]];
                double rdmNum = World.instance.deterministicRandom.NextDouble();
                if(fromBiome == null && rdmNum < defaultChance) {
                    // A new draw is scaled to the default set's total weight and reduced by each
                    // weight until it reaches zero. Example with weights 0.1 and 0.3: a draw of
                    // 0.25 becomes 0.15 and then -0.15, which selects the second resource.
                    rdmNum = World.instance.deterministicRandom.NextDouble() * defaultBiomeItems.totalResourceFrequency;
                    foreach(var freq in defaultBiomeItems.resources) {
                        rdmNum -= freq.chancePerTile;
                        if(UnityEngine.Mathf.Approximately((float)rdmNum,0) || rdmNum<0) {
                            ResourceNode.Create(freq.obj, tileIndex);
                            break;
                        }
                    }
                } else if(fromBiome != null) {
                    // Weights are added to the same draw until the sum exceeds the total. Example
                    // with weights 0.1 and 0.3 (total 0.4): a draw of 0.2 becomes 0.3 and then
                    // 0.6, which selects the second resource.
                    if(rdmNum < fromBiome.totalResourceFrequency) {
                        foreach(var freq in fromBiome.resources) {
                            rdmNum += freq.chancePerTile;
                            if(rdmNum > fromBiome.totalResourceFrequency) {
                                ResourceNode.Create(freq.obj,tileIndex);
                                break;
                            }
                        }
                    } else {
                        foreach(var freq in fromBiome.aesthetic) {
                            rdmNum += freq.chancePerTile;
                            if(rdmNum > 1) {
                                break;
                            }
                        }
                    }
                }
            }

            return WGResult.Success ();
        }

    }
}
