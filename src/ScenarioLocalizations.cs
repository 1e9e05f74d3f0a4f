/*
 * Asset holding localized strings for the scenario panel's setting labels and for scenario
 * warnings. The strings are grouped into two serializable nested classes that, like the asset, are
 * marked LocalizedType.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    [CreateAssetMenu(menuName = "Rise of Industry/Localization/Properties/Scenario Localizations")]
    public class ScenarioLocalizations : ScriptableObject
    {
        public ScenarioPanelProperties scenarioPanel;
        public Warnings warnings;

        [System.Serializable]
        [LocalizedType]
        public class ScenarioPanelProperties
        {
            public string demolishing;
            public string bankruptcy;
            public string loans;
            public string seed;

            public string money;
            public string demand;
            public string prices;
            public string upkeep;
            public string terraforming;
        }

        [System.Serializable]
        [LocalizedType]
        public class Warnings
        {
            public string missingProduct;
        }
    }
}
