/*
 * Turns a building's recipe-producing component, upkeep, pollution, efficiency and module data
 * into display values for a building panel module, plus one action that starts building a module.
 * Each property resolves its component again through a lazily cached reference on the current
 * building, so the values follow whichever building the panel shows. Most properties fall back to
 * a neutral value (0, an empty string or null) when there is no building or no component.
 * AddModule starts module placement and then hides the panel window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class RecipeUserUIView : BuildingPanelModuleViewModel
    {
        private LazyComponentRef<RecipeUser> _recipeUser;
        /// <summary>
        /// Returns null when no building is shown; the production and output properties below go
        /// through this and inherit that fallback.
        /// </summary>
        public RecipeUser recipeUser => building == null ? null : _recipeUser.Get(building);
        public int lastMonthProduction => recipeUser == null ? 0 : recipeUser.producedLastMonth;
        public int lifetimeProduction => recipeUser == null ? 0 : recipeUser.totalProduced;
        /// <summary>
        /// Null when there is no recipe user; otherwise the running average is shown with up to two
        /// decimals, e.g. 3.456 becomes "3.46".
        /// </summary>
        public string averageProduction => recipeUser?.currentProducedAverage.currentAverage.ToString("0.##");

        private LazyComponentRef<Upkeep> _upkeep;
        private LazyComponentRef<PolluterBuilding> _polluter;
        private LazyComponentRef<BuildingEfficiency> _efficiency;

        /// <summary>
        /// The amount is scaled by 100 and given one optional decimal, e.g. 0.1234 becomes "12.3".
        /// It is "0" when there is no building or the combined UserEnabled, RequirementsMet and
        /// IsWorking flag check fails.
        /// </summary>
        public string pollutionGenerated => building != null && building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking) ? 
            String.Format("{0:0.#}", (_polluter.Get(building)?.pollutionAmount ?? 0f) * 100f) : 0.ToString();

        public string upkeep
        {
            get
            {
                // Yields an empty string rather than a formatted zero when the building or its
                // Upkeep component is missing.
                Upkeep upkeep = building == null ? null : _upkeep.Get(building);
                return upkeep == null ? string.Empty : Currency.ToString(upkeep.totalActiveMonthlyUpkeep,
                    CurrencyFormat.AUTO);
            }
        }

        public Product currentOutput => recipeUser?.currentOutput;
        public ProductDefinition currentOutputDefinition => currentOutput?.definition;
        public List<Product> currentOutputs => recipeUser?.currentRecipe?.result.entries;
        /// <summary>
        /// Reads currentOutput.definition, and is 0 when there is no recipe user or no current
        /// output.
        /// </summary>
        public int productsInStorage => recipeUser == null || currentOutput == null ? 0 : recipeUser.productStorage.Count(currentOutput.definition);

        /// <summary>
        /// Falls back to positive infinity when there is no recipe user, which makes
        /// infiniteProductionTime true.
        /// </summary>
        private float productionTime => recipeUser?.GetFinalProductionTime(ProductionSpeedModifierType.ALL) ?? Single.PositiveInfinity;

        public string formattedProductionTime => productionTime.ToString("0.##");
        public bool infiniteProductionTime => Single.IsInfinity(productionTime);

        public SVGImporter.SVGAsset recipeIcon => currentOutput?.definition.svgIcon;

        public ModuleOwner moduleOwner => building?.moduleOwner;
        public int moduleCount => moduleOwner == null ? 0 : moduleOwner.moduleCount;
        public int maxModuleCount => moduleOwner == null ? 0 : moduleOwner.maxModuleCount;
        public string moduleCost => moduleOwner == null ? string.Empty : Currency.ToString(moduleOwner.modulePrefab.baseCost,
            CurrencyFormat.AUTO);
        /// <summary>
        /// Needs all four conditions: a panel, a building the player owns, a module owner, and that
        /// owner allowing more modules.
        /// </summary>
        public bool canAddModule => buildingPanel != null && buildingPanel.buildingOwnedByPlayer && moduleOwner != null && moduleOwner.canBuildModules;

        /// <summary>
        /// The three text colors that efficiencyTextColor picks from, depending on the efficiency
        /// multiplier.
        /// </summary>
        private readonly Color _efficiencyNormalColor = new Color(0.78431374f, 0.4862745f, 0.050980393f);
        private readonly Color _efficiencyNegativeColor = new Color(0.8014706f, 0.047145325f, 0.047145325f);
        private readonly Color _efficiencyPositiveColor = new Color(0.14901961f, 0.7490196f, 0.28627452f);

        /// <summary>
        /// Uses Unity's object-to-bool conversion, so it is true only for a live building that has
        /// a BuildingEfficiency component.
        /// </summary>
        public bool hasEfficiencySlider => building && _efficiency.Get(building);
        /// <summary>
        /// Floors the percentage, e.g. an efficiency of 0.876 shows as "87%".
        /// </summary>
        public string efficiencyPercentage => building ? Mathf.FloorToInt(_efficiency.Get(building).efficiency * 100) + "%" : "0%";
        public Color efficiencyTextColor
        {
            get
            {
                if (building == null)
                    return _efficiencyNormalColor;

                // A multiplier above 1 (e.g. 1.2) gives the positive color, below 1 the negative
                // color, and exactly 1 the normal color.
                if (_efficiency.Get(building).efficiencyMultiplier > 1.0)
                {
                    return _efficiencyPositiveColor;
                }
                else if (_efficiency.Get(building).efficiencyMultiplier < 1.0)
                {
                    return _efficiencyNegativeColor;
                }
                else
                {
                    return _efficiencyNormalColor;
                }
            }
        }
        
        public void AddModule()
        {
            // Starts placing a module first, then hides the window until build mode ends; both
            // steps are skipped quietly when their target is null.
            moduleOwner?.StartBuildNode();
            buildingPanel?.window?.HideTillBuildModeDisabled();
        }
    }
}
