/*
 * Tech tree unlock that, when applied, asks the given agent to unlock its one building; the agent
 * decides the effect, and the fully unlocked agent ignores it.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Building Unlock", menuName = "Rise of Industry/Tech Tree/Unlocks/Building Unlock")]
    public class TechTreeBuildingUnlock : TechTreeUnlock
    {
        [Header("Unlock")]
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        public override void Unlock(TechTreeAgent unlocker)
        {
            unlocker.UnlockBuilding(building);
        }
    }
}
