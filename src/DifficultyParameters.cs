/*
 * Holds per-game difficulty settings as plain serializable fields that GameParametersManager
 * stores in the savegame; demand defaults to 1 and easyChains to false.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public class DifficultyParameters
    {
        public float balance;
        public float dispatch;
        public float eventChanceModifier;
        public int eventDifficulty;
        public bool grantAllPermits;
        public bool infiniteMoney;
        public bool infiniteResources;
        public float loan;
        public float pollutionFalloff;
        public float pollutionIntensity;
        public float prices;
        public int resourceDifficultyIndex;
        public float scoreModifier;
        public bool showHelpButtons;
        public bool spawnHelp;
        public bool terraforming;
        public bool traffic;
        public float upkeep;
        public float demand = 1f;
        public bool easyChains = false;

        public DifficultyParameters Copy()
        {
            // Every field is a value type, so this shallow copy is fully independent: changing the
            // clone's upkeep leaves the source untouched.
            var clone = (DifficultyParameters)this.MemberwiseClone();

            return clone;
        }
    }
}
