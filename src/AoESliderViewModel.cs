/*
 * Turns a building's area-of-effect radius into label and tooltip text for an unlockable modifier
 * slider. Assigning building caches its BuildingDiscoverer and BuildingAoEModifier. Each text
 * request formats the discoverer's radius for the given index into a designer-set format string.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    public class AoESliderViewModel : MonoBehaviour, IUnlockableModifierValueLabelProvider, IUnlockableModifierValueTooltipProvider
    {
        private Building _building = null;

        private BuildingDiscoverer _discoverer = null;

        [TextArea]
        [Tooltip("Format Parameters:\n" +
            "{0} - AoE Radius")]
        public string labelFormat = "{0}";

        [TextArea]
        [Tooltip("Format Parameters:\n" +
            "{0} - AoE Radius")]
        public string tooltipFormat = "{0}";

        public Building building
        {
            get => _building;
            // Components are looked up only when the building actually changes. Assigning null
            // clears both cached references through the null-conditional calls.
            set
            {
                if (_building != value)
                {
                    _building = value;
                    _discoverer = _building?.GetComponent<BuildingDiscoverer>();
                    modifier = _building?.GetComponent<BuildingAoEModifier>();
                }
            }
        }

        public BuildingAoEModifier modifier { get; private set; } = null;

        public string GetLabel(int index)
        {
            try
            {
                // A format that refers to any index other than {0}, such as {1}, throws
                // FormatException, and the unformatted string is shown instead.
                return string.Format(labelFormat, _discoverer.GetAoERadius(index));
            }
            catch (System.FormatException)
            {
                return labelFormat;
            }
        }

        public string GetTooltip(int index)
        {
            try
            {
                return string.Format(tooltipFormat, _discoverer.GetAoERadius(index));
            }
            catch (System.FormatException)
            {
                return tooltipFormat;
            }
        }
    }
}
