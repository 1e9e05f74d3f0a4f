/*
 * Holds two per-tile traffic stores for a network layer. The first is a heat map that vehicles
 * raise to maximum and that cools by a fixed amount each physics step. The second is a set of
 * exclusive tile locks, each tied to one Vehicle and a direction. Heat lives in three structures
 * kept in step: heatmap values, heatedTiles bits and the heatmapTiles list that FixedUpdate walks.
 * Locks live in gridLocks, with gridLockTiles kept for iteration. Saves write locks by vehicle
 * GUID, and AfterSavegameLoad turns them back into locks after Deserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Owner of a tile lock: ownership is compared by reference on vehicle, and other agents
    /// compare their forward against direction.
    /// </summary>
    public struct TrafficTileLocker
    {
        public Vehicle vehicle;
        public Vector3 direction;
        public TrafficTileLocker(Vehicle vehicle, Vector3 direction)
        {
            this.vehicle = vehicle;
            this.direction = direction;
        }
    }
    public class TrafficLayerModule : ConnectivityNetworkLayerModule
    {
        [Header("Config")]
        [Tooltip("Heat cooling in units/s (max value of unity is 255, min is 0)")]
        public ushort cooling = 21845;


        private static bool[] isIntersectionLookup;

        /// <summary>
        /// Precomputes a result for every possible connectivity byte, so IsIntersection is one
        /// array read. Any junction state other than corner, dead end, straight or no connection
        /// counts as an intersection.
        /// </summary>
        static TrafficLayerModule()
        {
            isIntersectionLookup = new bool[256];
            for (int i = 0; i < isIntersectionLookup.Length; i++)
            {
                JunctionState state = ConnectivityUtils.GetJunctionState((byte) i);
                isIntersectionLookup [i] = state != JunctionState.CORNER && 
                                           state != JunctionState.DEAD_END && 
                                           state != JunctionState.STRAIGHT &&
                                           state != JunctionState.NO_CONNECTION;
            }
        }
        /// <summary>
        /// Which tiles are heated and need cooldown. Other are ignored during update.
        /// </summary>
        private List<int> heatmapTiles = new List<int>();
        /// <summary>
        /// How much a tile is heated, 0 - fully un-heated, ushort.MaxValue - fully heated.
        /// </summary>
        private ushort[] heatmap;
        
        /// <summary>
        /// Which tiles contains locks, so locked intersections can be checked up in all where only needed. 
        /// </summary>
        private Dictionary<int, TrafficTileLocker> gridLocks = new Dictionary<int, TrafficTileLocker>();
        /// <summary>
        /// Holds the same tiles as gridLocks' keys, as a list for FixedUpdate's pruning pass. After
        /// Deserialize it also holds tiles whose lock has not yet been resolved.
        /// </summary>
        private List<int> gridLockTiles = new List<int>();

        /// <summary>
        /// An bit array, so one can instantly check if tile is heated, and not check through the list.
        /// </summary>
        private BitArray heatedTiles;

        /// <summary>
        /// A lock read from a savegame, kept until its vehicle GUID is resolved to a Vehicle.
        /// </summary>
        private struct SavegameTrafficLock
        {
            public Guid vehicleGuid;
            public Vector3 dir;
        }

        #region Debug

        [Header("Debug")]
        [SerializeField]
        private bool heatmapDebugDraw = false;

        [SerializeField]
        private Material debugMaterial;

        /// <summary>
        /// Two triangles forming a unit square around a tile center, drawn for each debug quad.
        /// </summary>
        private static Vector3[] offsets = new Vector3[]
        {
            new Vector3(-0.5f, 0, -0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f),
            new Vector3(0.5f, 0, 0.5f),
            new Vector3(0.5f, 0, -0.5f), new Vector3(-0.5f, 0, -0.5f)
        };

        #endregion
        /// <summary>
        /// Heat is set straight to the maximum rather than added, so several calls in one step have
        /// the effect of one.
        /// </summary>
        public void HeatUp(int tile)
        {
            //if tile is not heated, enlist it among heated tiles, 
            if(IsFrozen(tile))
            {
                heatmapTiles.Add(tile);
                heatedTiles.Set(tile, true);
            }
            // otherwise, set maximum heat for it.
            heatmap[tile] = ushort.MaxValue;
        }

        /// <summary>
        /// Returns a value from 0 to 1, so a stored 32767 reads about 0.5. A tile whose bit is
        /// cleared reads 0, whatever value cooling left in heatmap.
        /// </summary>
        public float GetHeat(int tile)
        {
            if (heatedTiles.Get(tile))
                return heatmap[tile] / (float) ushort.MaxValue;
            return 0f;
        }

        public bool IsFrozen(int tile)
        {
            return !heatedTiles.Get(tile);
        }


        /// <summary>
        /// Debug view drawn with GL: green quads on locked tiles, and red quads whose brightness is
        /// the tile's heat. Each quad sits at the tile's max height times levelHeight, plus a small
        /// offset.
        /// </summary>
        public void OnRenderObject()
        {
            if (!heatmapDebugDraw)
                return;
            foreach (KeyValuePair<int, TrafficTileLocker> kv in gridLocks)
            {
                debugMaterial.color = new Color(0, 1, 0, 1);
                debugMaterial.SetPass(0);
                float height = World.Height.GetMaxHeight(kv.Key) * World.Height.levelHeight;

                Vector3 position = Tile.GetPositionTileCenter(kv.Key);
                // Lock quads sit 0.01 above heat quads, so a locked and heated tile does not have
                // both quads on one plane.
                position.y = height + 0.31f;
                GL.Begin(GL.TRIANGLES);
                for (int i = 0; i < offsets.Length; i++)
                {
                    GL.Vertex(position + offsets[i]);
                }

                GL.End();
            }

            foreach (int i in heatmapTiles)
            {
                debugMaterial.color = new Color(GetHeat(i), 0, 0, 1);
                debugMaterial.SetPass(0);
                float height = World.Height.GetMaxHeight(i) * World.Height.levelHeight;

                Vector3 position = Tile.GetPositionTileCenter(i);
                position.y = height + 0.3f;
                GL.Begin(GL.TRIANGLES);
                for (int j = 0; j < offsets.Length; j++)
                {
                    GL.Vertex(position + offsets[j]);
                }

                GL.End();
            }
        }


        public void FixedUpdate()
        {
            // The ceiling keeps the reduction above zero for small steps. Cooling 21845 with a
            // 0.02 s step gives ceil(436.9) = 437 per step, so full heat lasts about 150 steps.
            int heatReduction = Mathf.CeilToInt(cooling * Time.fixedDeltaTime);
            //remove already frozen tiles from heatmap array
            List<int> toRemove = ListPool<int>.Get();
            for (int i = 0; i < heatmapTiles.Count; i++)
            {
                int tile = heatmapTiles[i];
                // Computed as an int, so a reduction larger than the remaining heat reaches zero
                // or below instead of wrapping around as a ushort.
                int temperature = heatmap[tile];
                temperature -= heatReduction;
                if (temperature <= 0)
                    toRemove.Add(tile);
                else
                    heatmap[tile] = (ushort)temperature;
            }

            // Removal waits for this loop so heatmapTiles is not changed while it is indexed; the
            // old heatmap value stays, and GetHeat ignores it.
            for (int i = 0; i < toRemove.Count; i++)
            {
                int index = toRemove[i];
                heatedTiles.Set(index, false);
                heatmapTiles.Remove(index);
            }
            toRemove.Clear();
            for (int i = 0; i < gridLockTiles.Count; i++)
            {
                int tile = gridLockTiles[i];
                TrafficTileLocker locker;
                if (!gridLocks.TryGetValue(tile, out locker))
                {
                    // A tile listed without a gridLocks entry, such as a saved lock whose vehicle
                    // could not be resolved, is dropped; i-- keeps the loop on the entry that
                    // moved into this slot.
                    gridLockTiles.RemoveAt(i--);
                    continue;
                }

                // A lock whose vehicle was destroyed is logged here and then released.
                if (locker.vehicle == null)
                {
                    // The Unity object comparison makes a destroyed Vehicle equal null here.
                    Debug.LogError("Traffic deadlock detected! Trying to resolve the issue...");
                    toRemove.Add(tile);
                }
            }

            for (int i = 0; i < toRemove.Count; i++)
            {
                var locked = toRemove[i];
                gridLocks.Remove(locked);
                gridLockTiles.Remove(locked);
            }

            ListPool<int>.Return(toRemove);
        }

        public bool TryGetLocker(int tile, out TrafficTileLocker locker)
        {
            return gridLocks.TryGetValue(tile, out locker);
        }

        public TrafficTileLocker GetLocker(int tile)
        {
            // The dictionary indexer throws KeyNotFoundException for an unlocked tile;
            // TryGetLocker does not.
            return gridLocks[tile];
        }

        public bool IsTileLocked(int tile)
        {
            return gridLocks.ContainsKey(tile);
        }

        public bool IsIntersection(int tile)
        {
            // Looks up the layer's current connectivity byte in the precomputed table.
            return isIntersectionLookup[layer.GetConnectivity(tile)];
        }

        /// <summary>
        /// A free tile is locked for locker and the method returns true. On a locked tile nothing
        /// changes, and it returns true only if the same Vehicle instance holds it, so locking
        /// one's own tile again keeps the old direction.
        /// </summary>
        public bool TryLockTile(int tile, TrafficTileLocker locker)
        {
            if (gridLocks.TryGetValue(tile, out var hasLocker))
                return object.ReferenceEquals(hasLocker.vehicle, locker.vehicle);
            gridLockTiles.Add(tile);
            gridLocks.Add(tile, locker);
            return true;
        }

        /// <summary>
        /// Removes the lock whoever holds it; on a free tile it does nothing.
        /// </summary>
        public void Unlock(int tile)
        {
            if (IsTileLocked(tile))
            {
                gridLocks.Remove(tile);
                gridLockTiles.Remove(tile);
            }
        }

        /// <summary>
        /// Layout: the heat count and lock count come first. Then each heated tile writes an int
        /// index and a ushort heat, and each lock writes an int tile, 16 GUID bytes and three
        /// direction floats. Deserialize reads these in exactly this order.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(heatmapTiles.Count);
            writer.Write(gridLocks.Count);
            foreach (var ind in heatmapTiles)
            {
                writer.Write(ind);
                writer.Write(heatmap[ind]);
            }

            foreach (var kv in gridLocks)
            {
                writer.Write(kv.Key);
                writer.Write(GuidMapper.instance.GetGUIDForObject(kv.Value.vehicle).ToByteArray());
                writer.Write(kv.Value.direction.x);
                writer.Write(kv.Value.direction.y);
                writer.Write(kv.Value.direction.z);
            }
        }

        private Dictionary<int, SavegameTrafficLock> gridLockGuidMap = null;

        /// <summary>
        /// Restores heat directly but only stages locks. gridLocks stays empty until
        /// AfterSavegameLoad maps each GUID to a Vehicle, so until then every tile reports
        /// unlocked.
        /// </summary>
        public override void Deserialize(BinaryReader reader)
        {
            var heatmapmTilesCount = reader.ReadInt32();
            var locksCount = reader.ReadInt32();
            gridLocks.Clear();
            gridLockTiles.Clear();
            heatmapTiles.Clear();
            heatedTiles.SetAll(false);
            gridLockGuidMap = new Dictionary<int, SavegameTrafficLock>();
            for (int i = 0; i < heatmapmTilesCount; i++)
            {
                int index = reader.ReadInt32();
                ushort temperature = reader.ReadUInt16();
                heatmap[index] = temperature;
                heatedTiles.Set(index, true);
                heatmapTiles.Add(index);
                
            }
            for (int i = 0; i < locksCount; i++)
            {
                int index = reader.ReadInt32();
                // Guid(byte[]) takes exactly 16 bytes, the length ToByteArray writes in Serialize.
                Guid guid = new Guid(reader.ReadBytes(16));
                float x = reader.ReadSingle();
                float y = reader.ReadSingle();
                float z = reader.ReadSingle();
                // Dictionary.Add throws if the same tile appears twice in the save.
                gridLockGuidMap.Add(index, new SavegameTrafficLock(){dir = new Vector3(x, y, z), vehicleGuid = guid});
                gridLockTiles.Add(index);
            }
        }

        /// <summary>
        /// A lock whose vehicle GUID resolves is restored. One that does not is logged and left
        /// only in gridLockTiles, where FixedUpdate later drops it; the staging map is discarded
        /// afterwards.
        /// </summary>
        public override void AfterSavegameLoad()
        {
            foreach (var kv in gridLockGuidMap)
            {
                if (GuidMapper.instance.TryGetObjectByGUID(kv.Value.vehicleGuid, out Vehicle vehicle))
                    gridLocks.Add(kv.Key, new TrafficTileLocker(vehicle, kv.Value.dir));
                else
                    Debug.LogError("Could not resolve vehicle for guid " + kv.Value);
            }

            gridLockGuidMap = null;
        }

        public override void Awake()
        {
            base.Awake();
            // Both are sized to World.SizeIndex, one entry per tile index, so a tile index
            // addresses them directly.
            heatedTiles = new BitArray(World.SizeIndex);
            heatmap = new ushort[World.SizeIndex];
        }

        public override void Initialize(bool isLoadedFromSavegame)
        {
            //nothing here
        }
    }
}
