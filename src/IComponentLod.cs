using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for mesh-based rendering components.
    /// </summary>
    public interface IComponentLod
    {
        /// <summary>
        /// The minimum zoom level needed for the component to display.
        /// </summary>
        float minZoom { get; }

        /// <summary>
        /// Specifies whether the component should use different zoom conditions to display rather than the default.
        /// </summary>
        bool customZoom { get; }

        /// <summary>
        /// Get or set the "visible" flag.
        /// </summary>
        bool visible { get; set; }
    }
}
