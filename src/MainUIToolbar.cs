/*
 * Shows or hides each toolbar button every frame. The flags on its MainUIToolButton are checked
 * against scenario, tech tree, state and headquarters status.
 */
namespace ProjectAutomata {
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class MainUIToolbar : MonoBehaviour
    {
        public bool requestsButtonEnabled => GameOptions.logisticRequestsEnabled;

        List<MainUIToolButton> buttons;

        private void Awake()
        {
            // Inactive children are included; otherwise buttons hidden at startup could never be
            // shown again.
            buttons = GetComponentsInChildren<MainUIToolButton>(true).ToList();
        }

        private void Update()
        {
            foreach (var button in buttons)
                button.gameObject.SetActive(IsVisible(button));
        }

        private bool IsVisible(MainUIToolButton button)
        {
            // alwaysVisible overrides everything. Each other flag only adds a requirement, and
            // every remaining button also needs a headquarters and no scenario editing.
            if (button.alwaysVisible)
                return true;

            if (button.onlyForScenario && !ManagerBehaviour<ScenarioManager>.instance.hasScenario)
                return false;

            if (button.onlyWhenTechEnabled && !ManagerBehaviour<TechTreeManager>.instance.isEnabled)
                return false;
            
            if (button.onlyWithState && !State.instance.stateBuilding)
                return false;

            return !ManagerBehaviour<ScenarioManager>.instance.isEditing && Player.localPlayer.hq;
        }
    }
}
