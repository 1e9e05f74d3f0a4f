/*
 * Starts the shared building placement mode with the headquarters prefab and, once placement
 * completes, stores the new building as the local player's headquarters; menuEntryActive is true
 * while that mode is placing this prefab.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class HQConstructionBarUIViewModel : MonoBehaviour 
    {
        public bool menuEntryActive 
        {
            get 
            {
                return BuildBuildingMode.instance.enabled && BuildBuildingMode.instance.currentPrefab == _hqPrefab;
            }
        }

        public void StartBuildMode() 
        {
            BuildBuildingMode.instance.PrepareAndStart(_hqPrefab, null, OnHqBuilt);
        }

        private void OnHqBuilt(Building building)
        {
            Player.localPlayer.hq = building;
        }

        [SerializeField]
        [GameDataObjectProperty(typeof(Building))]
        private Building _hqPrefab;
    }
}
