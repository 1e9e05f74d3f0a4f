/*
 * Holds the visibility flags that MainUIToolbar reads for each tool button; it has no behaviour of
 * its own.
 */
namespace ProjectAutomata {
    using UnityEngine;
    using UnityEngine.UI;

    public class MainUIToolButton : MonoBehaviour
    {
        public bool alwaysVisible;
        public bool onlyWhenTechEnabled;
        public bool onlyForScenario;
        public bool onlyWithState;
    }
}
