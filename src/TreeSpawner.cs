/*
 * Grows a new resource node near this object at a fixed interval of days. Start arms a day counter
 * and subscribes to the time manager's day-end event. Each day end counts the counter down, and
 * when it reaches zero a random qualifying tile within the radius is chosen and the node is
 * created there. Emptiness is checked while candidates are collected and again just before
 * creating.
 */
using UnityEngine;
using System.Collections.Generic;
namespace ProjectAutomata
{
    /// <summary>
    /// Create a new tree after some days
    /// </summary>
    public class TreeSpawner : MonoBehaviour {
        [GameDataObjectProperty(typeof(ResourceNode))]
        public ResourceNode node;

        public int radius;
        public int spawnInterval;
        /// <summary>
        /// Days left until the next spawn. With spawnInterval 3 it goes 3, 2, 1, 0 and spawns on
        /// the third day end. A spawnInterval of zero or less spawns on every day end.
        /// </summary>
        int spawnCounter;
        List<int> _emptyTiles = new List<int>();
        int center = -1;
        void Start()
        {
            spawnCounter = spawnInterval;
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }
        void OnDayEnd(GameDate gd)
        {
            if (--spawnCounter <= 0)
            {
                SpawnNode(node, GetEmptyTile());
                spawnCounter = spawnInterval;
            }
        }
        int GetEmptyTile()
        {
            center = Tile.GetIndex(transform.position);
            var centerCoords = Tile.GetCoordinatesVector(center);
            float radiusSq = radius * radius;
            _emptyTiles.Clear();
            // Offsets run from -radius up to radius - 1. With radius 2 that is -2..1 on each axis,
            // and a tile is kept only if its squared distance from the center is strictly below 4.
            for (int i = -radius; i < radius; i++)
            {
                for  (int j = -radius; j < radius; j++)
                {
                    var tile = Tile.GetIndex(centerCoords.x + i, centerCoords.y + j);
                    if (Tile.DistanceSq(tile, center) < radiusSq && TileIsEmpty(tile))
                    {
                        _emptyTiles.Add(tile);
                    }
                }
            }
            return Utils.RandomItem(_emptyTiles, true);
        }
        void SpawnNode(ResourceNode node, int tile)
        {
            // The tile can be taken between being picked and being used, so emptiness is checked
            // again and the spawn is skipped with an error log instead.
            if (!TileIsEmpty(tile))
            {
                Debug.LogError(string.Format("Trying to spawn a new tree at a non-empty tile {0}", tile));
                return;
            }
            ResourceNode.Create(node, tile);
        }
        /// <summary>
        /// A tile counts as empty when it is not blocked for network building and holds no resource
        /// node.
        /// </summary>
        bool TileIsEmpty(int tile)
        {
            return ! World.instance.block.IsBlocked(tile, BlockReason.CantBuildNetwork) && World.instance.resourceNodes.resourceNodes[tile] == null;
        }
        void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
            if (ManagerBehaviour<EventDispatcher>.instance)
            {
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<TileUpdateEvent>(this);
            }
        }
    }
}
