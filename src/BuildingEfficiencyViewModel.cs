/*
 * Builds one row view model per efficiency level of a building's BuildingEfficiency component and
 * keeps the rows in step with it. Setting building rebuilds the rows. A row's Select raises its
 * selected event, which the parent routes to SetEfficiencyIndex, and only a change the component
 * accepts moves the selected mark. Update runs each frame and pulls unlock state, percentages and
 * any index change made elsewhere back into the rows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingEfficiencyViewModel : MonoBehaviour
    {
        /// <summary>
        /// Row data for one efficiency level; index is the level that the upkeep, production time
        /// and pollution figures are read for.
        /// </summary>
        public class BuildingEfficiencyValueViewModel
        {
            private Building _building = null;

            private BuildingEfficiency _efficiency = null;
            private LazyComponentRef<PolluterBuilding> _polluter;
            private PolluterBuilding polluter => _polluter.Get(_building);

            public Building building
            {
                get => _building;
                set
                {
                    if (_building != value)
                    {
                        _building = value;
                        _efficiency = _building.GetComponent<BuildingEfficiency>();
                    }
                }
            }

            public int index { get; set; }

            public bool isFirst { get; set; }
            public bool isLast { get; set; }
            public bool isMiddle => !isFirst && !isLast;
            public int value { get; set; }
            public bool isSelected { get; set; }
            public bool unlocked { get; set; }
            public string upkeepCost => Currency.ToString(_efficiency.GetUpkeepForIndex(index));
            public float upkeepModifier { get; set; }
            /// <summary>
            /// The format gives an explicit sign and at most one decimal: a modifier of 0.25
            /// becomes "+25", -0.125 becomes "-12.5", and 0 becomes "+0".
            /// </summary>
            public string formattedUpkeepModifier => string.Format("{0:+0.#;-0.#}", 100f * upkeepModifier);

            public float productionTimeValue => _efficiency.GetProductionTimeFor(index);
            /// <summary>
            /// Without a polluter the argument is null, and string.Format renders null as an empty
            /// string.
            /// </summary>
            public string pollutionValue => string.Format("{0:0.#}", polluter?.GetPollutionForEfficiency(efficiencyValue) * 100f);
            public string pollutionModifier => string.Format("{0:0.#}", polluter?.GetPollutionModifierForEfficiency(efficiencyValue) * 100f);
            public string productionTime => string.Format("{0:0.#}", productionTimeValue);
            public float productionTimeModifier { get; set; }
            public string formattedProductionTimeModifier => string.Format("{0:+0.#;-0.#}", 100f * productionTimeModifier);
            public bool infiniteProductionTime => float.IsInfinity(productionTimeValue);

            public event System.Action<int> selected;

            /// <summary>
            /// Falls back to 0 when there is no efficiency component; this value is passed to the
            /// polluter.
            /// </summary>
            private float efficiencyValue => _efficiency?.GetBasicEfficiencyAtIndex(index) ?? 0f;

            public void Select()
            {
                if (selected == null)
                {
                    return;
                }

                selected.Invoke(index);
            }
        }

        private Building _building = null;

        [GameDataObjectProperty(typeof(HelpInfo))]
        public HelpInfo help;
        private BuildingEfficiency _efficiency = null;
        /// <summary>
        /// Level last applied through SetEfficiencyIndex. Update compares it with the component's
        /// index to catch changes made elsewhere.
        /// </summary>
        private int _selectedButtonIndex = 0;

        private List<BuildingEfficiencyValueViewModel> _values = new List<BuildingEfficiencyValueViewModel>();

        public Building building
        {
            get => _building;
            set
            {
                if (_building != value)
                {
                    _building = value;
                    UpdateValues();
                }
            }
        }

        public List<BuildingEfficiencyValueViewModel> values => _values;

        /// <summary>
        /// Forwards to the component. Only on success does it move isSelected to the matching row
        /// and record the index; a rejected change leaves the rows as they were. With no efficiency
        /// component it does nothing.
        /// </summary>
        public void SetEfficiencyIndex(int efficiencyIndex)
        {
            if (!_efficiency)
            {
                return;
            }

            if (_efficiency.SetEfficiencyIndex(efficiencyIndex))
            {
                foreach (BuildingEfficiencyValueViewModel v in values)
                {
                    v.isSelected = (v.index == efficiencyIndex);
                }

                _selectedButtonIndex = efficiencyIndex;
            }
        }

        private void UpdateValues()
        {
            // Handlers are detached from the old rows before clearing, so discarded rows no longer
            // call back into this object.
            foreach (BuildingEfficiencyValueViewModel vm in _values)
            {
                vm.selected -= OnValueSelected;
            }
            _values.Clear();

            _efficiency = building != null ? building.GetComponent<BuildingEfficiency>() : null;
            if (!_efficiency)
            {
                return;
            }

            // One row per entry in basicEfficiencyModifierValues; upkeepModifierValues is read
            // with the same index.
            int numLevels = _efficiency.basicEfficiencyModifierValues.Length;
            for (int i = 0; i < numLevels; i++)
            {
                int efficiencyPercentage = EfficiencyPercentageAtIndex(i);
                float productionTimeModifierPercentage = ProductionTimeModifierPercentageAtIndex(i);
                // Upkeep multipliers are stored as factors, so 1.25 becomes +0.25 and 0.8 becomes
                // -0.2.
                float upkeepModifierPercentage = _efficiency.upkeepModifierValues[i] - 1.0f;
                var vm = new BuildingEfficiencyValueViewModel
                {
                    building = building,
                    index = i,
                    isFirst = numLevels > 2 && i == 0,
                    isLast = numLevels > 2 && i == (numLevels - 1),
                    value = efficiencyPercentage,
                    productionTimeModifier = productionTimeModifierPercentage,
                    upkeepModifier = upkeepModifierPercentage,
                    isSelected = _efficiency.efficiencyIndex == i
                };
                vm.selected += OnValueSelected;
                _values.Add(vm);
            }
        }

        /// <summary>
        /// Efficiency factor as a rounded whole percent, e.g. 0.75 gives 75.
        /// </summary>
        private int EfficiencyPercentageAtIndex(int efficiencyIndex)
        {
            return Mathf.RoundToInt(100f * _efficiency.GetBasicEfficiencyAtIndex(efficiencyIndex));
        }

        /// <summary>
        /// Extra production time relative to full efficiency: 0.8 gives (1 - 0.8) / 0.8 = 0.25,
        /// shown as +25. An efficiency of 1 gives 0, values above 1 give negative results, and 0
        /// gives positive infinity.
        /// </summary>
        private float ProductionTimeModifierPercentageAtIndex(int efficiencyIndex)
        {
            float value = _efficiency.GetBasicEfficiencyAtIndex(efficiencyIndex);
            value = (1f-value) / value;
            return value;
        }

        private void OnValueSelected(int efficiencyIndex)
        {
            SetEfficiencyIndex(efficiencyIndex);
        }

        private void Update()
        {
            if (!_efficiency)
            {
                return;
            }

            // Resynchronises the selection when the component's index was changed by something
            // other than this view.
            if (_selectedButtonIndex != _efficiency.efficiencyIndex)
            {
                SetEfficiencyIndex(_efficiency.efficiencyIndex);
            }

            for (int v = 0; v < values.Count; ++v)
            {
                BuildingEfficiencyValueViewModel vm = values[v];
                // Unlock state, percentage and production time modifier are refreshed every frame.
                // The upkeep modifier is set only when the rows are built.
                vm.unlocked = _efficiency.CanSetEfficiencyModifier(v);
                vm.value = EfficiencyPercentageAtIndex(v);
                vm.productionTimeModifier = ProductionTimeModifierPercentageAtIndex(v);
            }
        }

        public void ShowHelp()
        {
            if(help)
            {
                HelpManager.instance.Show(help);
            }
        }
    }
}
