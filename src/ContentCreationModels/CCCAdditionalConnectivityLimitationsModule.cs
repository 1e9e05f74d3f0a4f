/*
 * Copies three connectivity flags from content data onto an AdditionalConnectivityLimitations
 * component. Each flag starts true, so a limitation stays on unless the data sets it false.
 */
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(AdditionalConnectivityLimitations))]
    public class CCCAdditionalConnectivityLimitationsModule : ContentCreationComponentModel<AdditionalConnectivityLimitations>
    {
        public bool preventNetworkPerpendicularToSlope = true;

        public bool preventDiagonalOnSlopes = true;

        public bool preventDiagonalCrossNoTiles = true;

        /// <summary>
        /// Copies the three flags straight across with no checks or conversion.
        /// </summary>
        protected override void _LoadData(AdditionalConnectivityLimitations component)
        {
            component.preventDiagonalCrossNoTiles = preventDiagonalCrossNoTiles;
            component.preventDiagonalOnSlopes = preventDiagonalOnSlopes;
            component.preventNetworkPerpendicularToSlope = preventNetworkPerpendicularToSlope;
        }
    }
}
