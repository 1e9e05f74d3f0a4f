/*
 * Holds the world-generation and session settings that GameParametersManager stores in the
 * savegame. composition, tutorial and tutorialEnabled carry both [NonSerialized] and [JsonIgnore],
 * while settlementNames carries only [NonSerialized].
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public class WorldParameters
    {
        public int aiCount;
        
        [NonSerialized]
        [JsonIgnore]
        public GameObject composition;
        public bool enableAchievements;
        public bool enableStaticBatching;
        public bool endGame;
        public DriveLaneSide lane;
        public float regionSize;
        public bool regions;
        [Obsolete("River count is now based on map size in world composition")]
        public int riverCount;
        public int seed;
        [NonSerialized] [GameDataObjectProperty(typeof(SettlementNameList))]
        public SettlementNameList settlementNames;
        public int size;
        public bool techTree;
        [NonSerialized]
        [JsonIgnore]
        public Tutorial tutorial;
        [NonSerialized]
        [JsonIgnore]
        public bool tutorialEnabled;
    }
}
