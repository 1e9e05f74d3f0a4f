/*
 * Derives display names for a GameObject, returning an empty string when the object is null or
 * destroyed.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public static class LogisticsHelper
    {
        public static string GetEntityName(GameObject gameObject)
        {
            if (!gameObject)
            {
                return string.Empty;
            }

            // Preference order: an ILogisticsUser's entityName, then the Building's buildingName,
            // then the GameObject's own name.
            var logistcsUser = gameObject.GetComponent<ILogisticsUser>();
            if(logistcsUser != null)
            {
                return logistcsUser.entityName;
            }

            var building = gameObject.GetComponent<Building>();
            if (building)
            {
                return building.buildingName;
            }

            return gameObject.name;
        }

        public static string GetCityName(GameObject gameObject)
        {
            if (!gameObject)
            {
                return string.Empty;
            }

            var building = gameObject.GetComponent<Building>();
            // Objects without a Building, or whose Building has no settlement, yield an empty
            // string.
            if (!building || !building.settlement)
            {
                return string.Empty;
            }

            return building.settlement.settlementName;
        }
    }
}
