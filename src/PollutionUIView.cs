/*
 * Turns a pollution-cleaning building's module data into display values for a building panel.
 * These include its resource, the terrain it cleans, range, cleanup timing, a banded cleaning
 * level and an efficiency readout. Each property reads moduleTarget or building when it is
 * accessed, so values follow the building live. With no target, most properties fall back to empty
 * strings, zero, the ground icon or the normal color.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BehaviorDesigner.Runtime;
using UnityEngine.Events;
using TMPro;
using SVGImporter;
using System.Linq.Expressions;
using System.Linq;

namespace ProjectAutomata
{
	[LocalizedType]
    public class PollutionUIView : BuildingPanelModuleViewModel<PollutionManagementBuilding>
    {
        public GeneralLocalizations generalLocalizations;
        public SVGAsset groundTargetIcon;
        public SVGAsset waterTargetIcon;
        
        [Header("Cleaning levels text")]
        public string cleaningLevelNone;
        public string cleaningLevelLow;
        public string cleaningLevelMedium;
        public string cleaningLevelHigh;
        public string cleaningLevelVeryHigh;

        /// <summary>
        /// Only the first entry of the module's product list is used; the icon, the usage and the
        /// stored count all refer to that one product.
        /// </summary>
        public SVGAsset resourceIcon => moduleTarget?.products.entries[0].definition.svgIcon;
        public int resourceUsage => moduleTarget?.products.entries[0].amount ?? default;
        public int resourceAmount => building?.storage.Count(moduleTarget.products.entries[0].definition) ?? default;

        /// <summary>
        /// The water icon is chosen only for WATER; GROUND, ALL and a missing target all get the
        /// ground icon.
        /// </summary>
        public SVGAsset cleanTypeIcon => moduleTarget?.terrain == PollutionManager.Terrain.WATER ? waterTargetIcon : groundTargetIcon;
        public string cleanTypeName
        {
            get
            {
                // With no target the label is empty; a terrain value other than ALL, GROUND or
                // WATER falls through to a fixed, non-localized label.
                if(!moduleTarget)
                {
                    return string.Empty;
                }
                else if(moduleTarget.terrain == PollutionManager.Terrain.ALL)
                {
                    return generalLocalizations.terrain.all;
                }
                else if(moduleTarget.terrain == PollutionManager.Terrain.GROUND)
                {
                    return generalLocalizations.terrain.ground;
                }
                else if(moduleTarget.terrain == PollutionManager.Terrain.WATER)
                {
                    return generalLocalizations.terrain.water;
                }
                else
                {
                    return "None";
                }
            }
        }
        public int daysToCleanup => moduleTarget?.daysToCleanup ?? default;
        /// <summary>
        /// Spreads the total clean amount evenly over the cleanup days as a two-decimal percentage:
        /// a total of 0.3 over 10 days gives 0.03, shown as 3.00 percent in the current culture's
        /// format.
        /// </summary>
        public string cleanAmount => !moduleTarget ? string.Empty : (moduleTarget.GetCleanAmount() / moduleTarget.daysToCleanup).ToString("P2");
        public int range => moduleTarget?.radius ?? default;
        public float cleanProgress => moduleTarget?.cleanProgress ?? default;
        /// <summary>
        /// Rounds the product up, so a partial day counts as a whole one: 0.35 × 10 = 3.5 gives 4,
        /// while 0.3 × 10 gives exactly 3.
        /// </summary>
        public int cleanDaysRemaining => !moduleTarget ? default : Mathf.CeilToInt(moduleTarget.cleanProgress * moduleTarget.daysToCleanup);
        public string cleaningGeneratedLevel
        {
            get
            {
                var total = 0f;
                if(moduleTarget)
                {
                    total = moduleTarget.GetCleanAmount();
                }

                // Bands are strict and checked from the top down: 0.3 gives the high label,
                // exactly 0.5 also gives high rather than very high, and zero or a negative total
                // gives the none label.
                if(total > 0.5f)
                {
                    return cleaningLevelVeryHigh;
                }
                else if(total > 0.25f)
                {
                    return cleaningLevelHigh;
                }
                else if(total > 0.15f)
                {
                    return cleaningLevelMedium;
                }
                else if(total > 0f)
                {
                    return cleaningLevelLow;
                }
                else
                {
                    return cleaningLevelNone;
                }
            }
        }

        private readonly Color _efficiencyNormalColor
            = new Color(200F / 255F, 124F / 255F, 13F / 255F);
        private readonly Color _efficiencyNegativeColor
            = new Color(0.8014706F, 0.04714533F, 0.04714533F);
        private readonly Color _efficiencyPositiveColor
            = new Color(38F / 255F, 191F / 255F, 73F / 255F);
        
        private LazyComponentRef<BuildingEfficiency> _efficiency;
        public string efficiencyPercentage
        {
            get
            {            
                if(building)
                {
                    // Floors rather than rounds: an efficiency of 0.876 shows as 87%.
                    return Mathf.FloorToInt(_efficiency.Get(building).efficiency * 100f)
                                .ToString() + "%";
                }

                return "0%";
            }
        }

        public Color efficiencyTextColor
        {
            get
            {
                if(!building)
                {
                    return _efficiencyNormalColor;
                }

                // The color follows efficiencyMultiplier, while the percentage text uses
                // efficiency, so the two readouts come from different fields; exactly 1 keeps the
                // normal color.
                var c = _efficiency.Get(building).efficiencyMultiplier;

                if(c > 1f)
                {
                    return _efficiencyPositiveColor;
                }
                else if(c < 1f)
                {
                    return _efficiencyNegativeColor;
                }
                else
                {
                    return _efficiencyNormalColor;
                }
            }
        }
    }
}
