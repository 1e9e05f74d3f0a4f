/*
 * Works like the radius cleaner, but it affects only the node's own tile and goes through the
 * manager's single-tile calls. With preloaded set, OnLateWorldBecameReady does not register; it
 * only marks the cleaner as registered when the node can be harvested, so a later DisableCleaner
 * still removes the amount.
 */
using UnityEngine;

using Terrain = ProjectAutomata.PollutionManager.Terrain;
namespace ProjectAutomata
{
    public class ResourcePollutionCleanerSingleTile : MonoBehaviour, ILateWorldReadyListener
    {
        public float cleanAmount;
        public bool preloaded;

        private ResourceNode _node;
        private bool _registered;

        #region Properties
        public ResourceNode resourceNode => _node;

        #endregion
        #region Operations
        void Awake()
        {
            _node = GetComponent<ResourceNode>();

            if (!_node)
            {
                Debug.LogError("Could not find resource node. Destroying script");
                Destroy(this);
            }

            _node.OnRemoved += NodeRemoved;
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (!preloaded)
            {
                EnableCleaner();
            }
            else
            {
                // Only the flag is set, so removing the node later still subtracts the amount.
                _registered = ShouldClean(_node);
            }
        }

        public void EnableCleaner()
        {
            if (ShouldClean(_node))
            {
                _registered = true;
                // The tile index is worked out from the transform at both registration and
                // removal.
                PollutionManager.instance.RegisterCleanerSingleTile(Tile.GetIndex(transform.position), cleanAmount);
            }
        }

        public void DisableCleaner()
        {
            if (_registered)
            {
                _registered = false;
                PollutionManager.instance.RemoveCleanerSingleTile(Tile.GetIndex(transform.position), cleanAmount);
            }
        }

        void NodeRemoved(ResourceNode node)
        {
            DisableCleaner();
        }


        public static bool ShouldClean(ResourceNode node)
        {
            // The null-conditional gives null for a null node, and == true turns that into false.
            return node?.canBeHarvested == true;
        }
        #endregion
    }

}
