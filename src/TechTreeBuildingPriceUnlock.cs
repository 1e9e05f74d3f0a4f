/*
 * Tech tree unlock that, when applied, lowers the price of each listed building by a fraction of
 * its base cost through the agent's price override.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Building Price Unlock", menuName = "Rise of Industry/Tech Tree/Unlocks/Building Price Unlock")]
    public class TechTreeBuildingPriceUnlock : TechTreeUnlock
    {
        [Header("Unlock")]
        [GameDataObjectProperty(typeof(Building))]
        public Building[] buildings;
        public float percentage;

        public override void Unlock(TechTreeAgent unlocker)
        {
            Building[] array = buildings;
            foreach (Building building in array)
            {
                // percentage acts as a fraction: baseCost 1000 with 0.2 gives 1000 - 200 = 800.
                unlocker.SetBuildingPriceOverride(building, building.baseCost - building.baseCost * percentage);
            }
        }
    }
}
