/*
 * Asset holding localized strings for house query parameters and for the dead, working and
 * not-on-map states.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Localization/Properties/Query Localizations")]
    public class QueryLocalizations : ScriptableObject
    {
        public string houseTierParameter;
        public string houseDeadParameter;
        public string houseCapacity;
        public string dead;
        public string working;
        public string notOnMap;
    }
}
