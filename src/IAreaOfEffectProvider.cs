using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for area-of-effect providers.
    /// </summary>
    public interface IAreaOfEffectProvider
    {
        /// <summary>
        /// The calculation priority for the provider.
        /// </summary>
        /// <remarks>
        /// The area effect is calculated for increasing priority numbers.
        /// </remarks>
        int aoePriority { get; }

        /// <summary>
        /// The radius the effect of this provider has.
        /// </summary>
        /// <remarks>
        /// Given in tiles points.
        /// </remarks>
        float aoeRadius { get; }

        /// <summary>
        /// Whether this effect is currently enabled or not.
        /// </summary>
        bool isEnabled { get; }
    }
}
