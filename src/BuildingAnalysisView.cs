/*
 * Wraps one building for display in the analysis screen. The constructor caches the building's
 * analysis and efficiency components and turns each basic efficiency modifier into a percent
 * label. Update pulls last-month and last-year figures from the analysis component and stores them
 * as rounded integers and currency strings. Sorting in the owning collection reads these figures
 * and writes index back. ToggleBuilding flips the building's user-enabled flag.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingAnalysisView
    {
        private string[] _efficiencyValues;
        private AnalysisItems analysisItems;
        private BuildingAnalysis analysis;
        public BuildingAnalysisView(Building building, AnalysisItems analysisItems)
        {
            this.building = building;
            this.analysisItems = analysisItems;

            analysis = building.GetComponent<BuildingAnalysis>();

            efficiency = this.building.GetComponent<BuildingEfficiency>();
            if (efficiency)
            {
                // One label per basic modifier, built with a floor: 0.755 becomes 75 and then
                // "75%". Buildings without a BuildingEfficiency component get no labels at this
                // point.
                _efficiencyValues = new string[efficiency.basicEfficiencyModifierValues.Length];
                for (int i = 0; i < efficiency.basicEfficiencyModifierValues.Length; i++)
                {
                    _efficiencyValues[i] = (Mathf.FloorToInt(efficiency.GetBasicEfficiencyAtIndex(i) * 100)).ToString() + "%";
                }
            }
        }
        public DataCategory buildingCategory => building.category;
        public int lastYearEfficiency { get; private set; }
        public int lastMonthEfficiency { get; private set; }
        public int lastMonthExpenses { get; private set; }
        public int lastYearExpenses { get; private set; }
        public string lastMonthExpensesString { get; private set; }
        public string lastYearExpensesString { get; private set; }

        public SVGImporter.SVGAsset icon => building.svgIcon;

        public string name => building.buildingName;

        public string categoryName => building.category.categoryName;

        public Building building { get; private set; }

        public BuildingEfficiency efficiency { get; private set; }

        /// <summary>
        /// Uses Unity's object truth test, so it is false when the component is missing or has been
        /// destroyed.
        /// </summary>
        public bool hasEfficiency => efficiency;

        public string[] efficiencyValues
        {
            get
            {
                // Reached when the building had no efficiency component; logs an error and caches
                // an array of six null strings, so later reads do not log again.
                if (_efficiencyValues == null)
                {
                    Debug.LogError("_efficiencyValues is null!");
                    _efficiencyValues = new string[6];
                }

                return _efficiencyValues;
            }
        }

        public int index { get; set; }

        /// <summary>
        /// Checks the building is still alive before it reads the flag, so it returns false for a
        /// destroyed building instead of failing.
        /// </summary>
        public bool buildingEnabled => building && building.IsStateFlagSet(BuildingStateFlags.UserEnabled);

        /// <summary>
        /// Efficiency values are rounded up and then capped at 100: 99.2 gives 100, and 100.4
        /// rounds up to 101 before the cap brings it back to 100.
        /// </summary>
        public void Update(GameDate today)
        {
            //Calculate efficiency
            lastMonthEfficiency = Mathf.Min(100, Mathf.CeilToInt(analysis.GetLastMonthValue(analysisItems.efficiency)));
            lastYearEfficiency = Mathf.Min(100, Mathf.CeilToInt(analysis.GetLastYearValue(analysisItems.efficiency)));

            //Calculate expenses
            lastMonthExpenses = Mathf.CeilToInt(analysis.GetLastMonthValue(analysisItems.upkeep));
            // Expenses are upkeep plus dispatch cost, each rounded up on its own: 10.2 and 3.1
            // give 11 + 4 = 15, not ceil(13.3) = 14.
            lastMonthExpenses += Mathf.CeilToInt(analysis.GetLastMonthValue(analysisItems.dispatchCost));

            lastYearExpenses = Mathf.CeilToInt(analysis.GetLastYearValue(analysisItems.upkeep));
            lastYearExpenses += Mathf.CeilToInt(analysis.GetLastYearValue(analysisItems.dispatchCost));

            lastMonthExpensesString = Currency.ToString(lastMonthExpenses, CurrencyFormat.AUTO);
            lastYearExpensesString = Currency.ToString(lastYearExpenses, CurrencyFormat.AUTO);
        }

        public void ToggleBuilding()
        {
            if (building != null)
            {
                bool newState = !building.IsStateFlagSet(BuildingStateFlags.UserEnabled);
                building.SetStateFlag(BuildingStateFlags.UserEnabled, newState);
            }
        }
    }
}
