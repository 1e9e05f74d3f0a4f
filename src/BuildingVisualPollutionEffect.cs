/*
 * Shows a building's pollution visuals through the configured modifier while its IKillable reports
 * it dead, and removes them when it is no longer dead. The check runs from the custom update loop
 * after a random delay drawn from _checkInterval, in unscaled time. After a savegame load, it also
 * runs once when the pollution manager signals it is initialized. hasVisualPollution makes Apply
 * and Reset run only on a change of state.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingVisualPollutionEffect : BuildingBehaviour, ICustomUpdateble, IBuildingCreatedCallbackReceiver, IWorldReadyListener
    {
        IKillable _killable;
        [GameDataObjectProperty(typeof(BuildingPollutionVisualModifier), null)]
        public BuildingPollutionVisualModifier visualModifier;

        bool hasVisualPollution = false;
        float _checkTimer;
        public RangedFloat _checkInterval = new RangedFloat(2, 4);
        private void UpdatePollutionEffect()
        {
            var isDead = _killable.isDead;
            if (isDead && !hasVisualPollution) 
            {
                visualModifier.Apply(building);
                hasVisualPollution = true;
            }
            else if (!isDead && hasVisualPollution)
            {
                visualModifier.Reset(building);
                hasVisualPollution = false;
            }
        }

        public void OnCreated(Building building)
        {
            // Updates are registered only when both a killable and a modifier exist, because
            // UpdatePollutionEffect uses both without null checks.
            _killable = GetComponent<IKillable>();
            if (_killable != null && visualModifier != null)
            {
                ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
            }

            // A random first delay spreads the checks of different buildings over time instead of
            // running them all on the same frame.
            _checkTimer = _checkInterval.RandomInRange();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if(isLoadedFromSavegame)
            {
                ManagerBehaviour<PollutionManager>.instance.initialized += OnPollutionInitialized;
            }
        }

        void OnPollutionInitialized()
        {
            ManagerBehaviour<PollutionManager>.instance.initialized -= OnPollutionInitialized;
            if (_killable != null && visualModifier != null)
            {
                UpdatePollutionEffect();
            }
        }

        public void CustomUpdate()
        {
            _checkTimer -= Time.unscaledDeltaTime;
            if (_checkTimer < 0f)
            {
                UpdatePollutionEffect();
                _checkTimer = _checkInterval.RandomInRange();
            }
        }
    }
}
