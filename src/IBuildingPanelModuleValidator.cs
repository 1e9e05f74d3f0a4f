using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for Buildings panels' module validator.
    /// </summary>
    public interface IBuildingPanelModuleValidator
    {
        /// <summary>
        /// Tests whether this object is a validator for the given module.
        /// </summary>
        /// <param name="module">the module to test</param>
        /// <returns>True if this is validator for the given module.</returns>
        bool IsValidatorForModule(BuildingPanelModule module);

        /// <summary>
        /// Tests whether the given module is valid.
        /// </summary>
        /// <param name="module">the module to test</param>
        /// <returns>True if the module is valid.</returns>
        bool ValidateModule(BuildingPanelModule module);
    }
}
