/*
 * Groups localized interface, time, terrain and world-generation strings into one asset and
 * exposes the most recently enabled asset through a static property; each nested class is a
 * serializable group marked LocalizedType.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Localization/Properties/General Localizations")]
    public class GeneralLocalizations : ScriptableObject
    {
        public UI ui;
        public Time time;
        public Terrain terrain;
        public WorldGen worldGen;

        public static GeneralLocalizations instance { get; private set; }

        private void OnEnable()
        {
            // Whichever asset is enabled last becomes instance.
            instance = this;
        }

        private void OnDisable()
        {
            // Cleared only when this asset is still the registered one, so disabling an older
            // asset does not wipe a newer instance.
            if (instance == this)
            {
                instance = null;
            }
        }

        [System.Serializable]
        [LocalizedType]
        public class UI
        {
            public string enabled;
            public string disabled;
            public string warning;
            public string ok;
            public string cancel;
            public string reset;
            public string resetHelpTooltip;
            public string none;
            public string couldNotStartGame;
            /// <summary>
            /// A field with the same name also exists in WorldGen; the two are separate strings.
            /// </summary>
            public string invalidHeightmap;
            public string select;
        }

        [System.Serializable]
        [LocalizedType]
        public class Time
        {
            /// <summary>
            /// Singular and plural forms are kept as separate strings for each unit.
            /// </summary>
            public string year;
            public string years;

            public string day;
            public string days;

            public string month;
            public string months;
        }

        [System.Serializable]
        [LocalizedType]
        public class Terrain
        {
            public string ground;
            public string water;
            public string all;
        }

        [System.Serializable]
        [LocalizedType]
        public class WorldGen
        {
            public string worldGenFail;
            public string noRegionsFound;
            public string invalidHeightmap;
            public string notEnoughTiles;
            public string notEnoughFlatSpots;
            public string regionsTooClose;
        }
    }
}
