/*
 * Registers a building's footprint tiles as a polluter with the pollution manager while the
 * combined state-flag check passes and the amount is positive. It removes them when that stops,
 * when efficiency or owner changes, or on demolition. A timer of _updateRate seconds in the custom
 * update loop drives the checks. The amount is pollutionRate times the efficiency formula result,
 * an owner factor (1 for the local player, aiPollutionFactor otherwise) and the difficulty's
 * pollution intensity, which is capped at 1 for other owners.
 */
using UnityEngine;
using Array = System.Array;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class PolluterBuilding : BuildingBehaviour, IBuildingCreatedCallbackReceiver, IFormulaArgumentsProvider, ICustomUpdateble
    {
        private LazyComponentRef<IBuildingEfficiency> _efficiency;
        public float pollutionRate;
        public float aiPollutionFactor;
        public float _updateRate;
        [GameDataObjectProperty(typeof(Formula), null)]
        public Formula efficiencyFormula;
        float _currentEfficiency = 1f;
        float _pollutionFactor = 1f;
        /// <summary>
        /// Tracks whether the tiles are registered now, so UpdateRegistration calls the manager
        /// only when the state changes.
        /// </summary>
        bool _registered = false;
        float _updateTimer;
        System.Collections.Generic.List<int> _affectedTiles = new System.Collections.Generic.List<int>();

        /// <summary>
        /// Example: an AI owner with rate 10, formula result 0.8, factor 0.5 and intensity 1.5
        /// (capped to 1) gives 10 × 0.8 × 0.5 × 1 = 4.
        /// </summary>
        public float pollutionAmount => pollutionRate * (float)efficiencyFormula.Evaluate(this) * _pollutionFactor * GetPollutionDifficultyIntensity();

        private IBuildingEfficiency buildingEfficiency => _efficiency.Get(this);

        void Start()
        {
            _updateTimer = _updateRate;
        }
        public void OnCreated(Building building)
        {
            _currentEfficiency = buildingEfficiency?.efficiency ?? 1f;
            this.building.topology.GetAffectedTiles(_affectedTiles);
            this.building.onDemolish += OnDemolished;
            _pollutionFactor = this.building.buildingOwner == Player.localPlayer ? 1f : aiPollutionFactor;
            this.building.onOwnerChanged += OwnerChanged;
        }

        void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
        }

        public void CustomUpdate()
        {
            _updateTimer -= Time.deltaTime;
            if (_updateTimer < 0)
            {
                if (buildingEfficiency != null && !Mathf.Approximately(_currentEfficiency, buildingEfficiency.efficiency))
                {
                    // A changed efficiency first removes the registration. _currentEfficiency is
                    // updated before the next call, so the re-registration uses the amount for the
                    // new efficiency.
                    UpdateRegistration(false);
                    _currentEfficiency = buildingEfficiency.efficiency;
                }

                // Registers only when the state-flag check passes and the current amount is
                // positive; otherwise any existing registration is removed.
                UpdateRegistration(building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking) && pollutionAmount > 0);

                _updateTimer = _updateRate;
            }
        }

        void OwnerChanged(IActorOwned building, IActor oldOwner, IActor newOwner)
        {
            _pollutionFactor = newOwner == Player.localPlayer ? 1f : aiPollutionFactor;
            // Dropping the registration lets the next timed check register again using the new
            // owner's factor.
            UpdateRegistration(false);
        }

        private void OnDemolished(Building building, IActor demolisher, IActor owner)
        {
            if (_registered)
            {
                UpdateRegistration(false);
            }
        }

        void UpdateRegistration(bool register)
        {
            // Calls made before the pollution manager is initialized are ignored and leave
            // _registered unchanged, so the next timed check tries again.
            if (register == _registered || !ManagerBehaviour<PollutionManager>.instance.isInitialized)
            {
                return;
            }

            if (register)
            {
                // The amount is passed once, when the tiles are registered, so a new amount
                // reaches the manager only after a removal and a fresh registration.
                ManagerBehaviour<PollutionManager>.instance.RegisterPolluter(_affectedTiles, pollutionAmount);
            }
            else
            {
                ManagerBehaviour<PollutionManager>.instance.RemovePolluter(_affectedTiles);
            }

            _registered = register;
        }

        public void GetFormulaArguments(System.Collections.Generic.IDictionary<string, double> arguments)
        {
            arguments["efficiency"] = _currentEfficiency;
        }

        /// <summary>
        /// Evaluates the efficiency formula with a given efficiency instead of the building's
        /// current one.
        /// </summary>
        public float GetPollutionModifierForEfficiency(float efficiency)
        {
            var args = DictionaryPool<string, double>.Get();
            args["efficiency"] = efficiency;
            float pollutionFactor = (float)efficiencyFormula.EvaluateWithArguments(args);
            DictionaryPool<string, double>.Return(args);

            return pollutionFactor;
        }

        public float GetPollutionForEfficiency(float efficiency)
        {
            float pollutionFactor = GetPollutionModifierForEfficiency(efficiency);
            float amount = pollutionRate * _pollutionFactor * pollutionFactor * GetPollutionDifficultyIntensity();

            return amount;
        }

        private float GetPollutionDifficultyIntensity()
        {
            float pollutionIntensity = ManagerBehaviour<GameParametersManager>.instance.difficulty.pollutionIntensity;
            // Example: an intensity of 2 stays 2 for the local player and becomes 1 for any other
            // owner.
            if(building.buildingOwner != Player.localPlayer)
            {
                pollutionIntensity = Mathf.Min(pollutionIntensity, 1);
            }

            return pollutionIntensity;
        }

        void OnDestroy()
        {
            if (building != null)
            {
                building.onOwnerChanged -= OwnerChanged;
            }
        }
    }
}
