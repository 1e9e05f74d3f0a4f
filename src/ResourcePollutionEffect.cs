/*
 * At the end of each game day, checks whether pollution on the resource node's tile is above
 * pollutionThreshold. If so, it schedules a respawn for a respawnable node or removes a node that
 * can't respawn. Start caches the tile and subscribes, and OnDestroy unsubscribes.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ResourcePollutionEffect : MonoBehaviour
    {
        #region Variables Declaration

        [Range(0, 1)]
        public float pollutionThreshold;
        public int daysToRespawn;
        public RangedInt respawnDistance;

        private int tileIndex;

        private ResourceNode _node;

        #endregion

        #region Operations

        void Start()
        {
            _node = GetComponent<ResourceNode>();
            if (_node == null)
            {
                Debug.LogError(string.Format("{0} without resource, destroying", nameof(ResourcePollutionEffect)));
                Destroy(this);
                return;
            }
            // Cached once; the tile is not recomputed if the node later moves.
            tileIndex = Tile.GetIndex(_node.transform.position);

            TimeManager.instance.onDayEnd += ApplyPollutionEffect;
        }


        void ApplyPollutionEffect(GameDate gd)
        {

            // Strictly greater, so pollution equal to the threshold leaves the node alone; before
            // the manager is initialized, the read is 0.
            if (PollutionManager.instance.GetPollution(tileIndex) > pollutionThreshold)
            {       
                if (_node.generation.respawnable) // handle replenishable resources
                {
                    ResourceRespawnManager.instance.ScheduleRespawn(_node, daysToRespawn, respawnDistance);
                }
                else
                {
                    ResourceNode.Remove(_node); // destroys the node
                }
            }
        }

        void OnDestroy()
        {
            // TimeManager may already be gone during teardown, in which case the unsubscription is
            // skipped.
            if (TimeManager.instance)
            {
                TimeManager.instance.onDayEnd -= ApplyPollutionEffect;
            }
        }
        #endregion
    }
}
