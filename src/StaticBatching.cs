/*
 * Divides the world into square 32-unit regions, each backed by a StaticBatchRegion component, and
 * sends each registered mesh to the region under its world position. Each visualization object's
 * meshes are read into MeshInfo data once and cached by GameObject. Update runs at most one
 * region's job at a time: it cleans that job up once complete, then starts the first region still
 * needing work. UpdateAllRegions instead drains every region on the spot. OnWorldPrepared must run
 * before register, update, delete or Update work, because it creates the regions array.
 */
using ProjectAutomata.Jobs;
using UnityEngine;
using Unity.Mathematics;

using System.Collections.Generic;
using static Unity.Mathematics.math;

namespace ProjectAutomata {
    public class StaticBatching : ManagerBehaviour<StaticBatching>, IWorldPreparedListener,IWorldReadyListener {
        private const int REGION_SIZE = 32;
        private StaticBatchRegion[] regions;
        private int regionsPerAxis;
        private bool worldIsReady;
        private StaticBatchRegion currentlyUpdated;

        private Dictionary<GameObject, List<VisualizationCache>> visCache = new Dictionary<GameObject, List<VisualizationCache>>();

        [ContextMenu("Trigger Full Rebuild")]
        private void FullRebuild() {
            foreach (var region in regions) {
                region.FullRebuild();
            }
        }

        public void OnWorldPrepared(bool isLoadedFromSavegame) {
            // For example, a World.Size of 100 gives ceil(3.125) = 4 regions per axis, 16 in
            // total.
            regionsPerAxis = Mathf.CeilToInt(World.Size / (float)REGION_SIZE);

            regions = new StaticBatchRegion[regionsPerAxis * regionsPerAxis];

            for (int x = 0; x < regionsPerAxis; x++) {
                for (int y = 0; y < regionsPerAxis; y++) {
                    // The index is row-major, with y taken from world z, matching the lookup in
                    // GetRegion.
                    var regionIndex = x + y * regionsPerAxis;

                    var region = gameObject.AddComponent<StaticBatchRegion>();
                    region.Init(this, x, y, REGION_SIZE, regionIndex);

                    regions[regionIndex] = region;
                }
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame) {
            worldIsReady = true;
        }

        StaticBatchRegion GetRegion(Vector3 worldspace) {
            // Out-of-range positions clamp to edge regions. With 4 regions per axis, x=-5 maps to
            // 0 and x=200 maps to 3.
            int x = Mathf.Clamp(Mathf.FloorToInt(worldspace.x / (float)REGION_SIZE), 0, regionsPerAxis - 1);
            int y = Mathf.Clamp(Mathf.FloorToInt(worldspace.z / (float)REGION_SIZE), 0, regionsPerAxis - 1);

            int index = x + y * regionsPerAxis;

            return regions[index];
        }

        public StaticBatchRegion GetRegion(int index) {
            return regions[index];
        }

        public List<VisualizationCache> GetVisualizationCache(GameObject visualization) {
            List<VisualizationCache> data = null;

            // The first request for a visualization copies its meshes into native arrays, and
            // every later call shares them. The MeshInfo data lives until OnDestroy disposes it.
            if (!visCache.TryGetValue(visualization, out data)) {
                data = ListPool<VisualizationCache>.Get();

                visCache.Add(visualization, data);

                // Each renderer's world position, rotation and lossy scale are captured as they
                // stand at cache time. Every MeshRenderer is expected to have a MeshFilter.
                foreach (var meshRenderer in visualization.GetComponentsInChildren<MeshRenderer>()) {
                    var meshFilter = meshRenderer.GetComponent<MeshFilter>();

                    data.Add(new VisualizationCache() {
                        material = meshRenderer.sharedMaterial,
                        meshInfo = new MeshInfo(meshFilter.sharedMesh),
                        pos = meshRenderer.transform.position,
                        rotation = meshRenderer.transform.rotation,
                        scale = meshRenderer.transform.lossyScale
                    });
                }
            }

            return data;
        }

        public void RegisterObject(GameObject owner, GameObject visualization, Matrix4x4 TRS) {
            var meshInfo = GetVisualizationCache(visualization);

            foreach (var data in meshInfo) {
                // The cached position is transformed by TRS, rotations are composed, and scales
                // are multiplied per axis. Each mesh picks its region from its own transformed
                // position, so one owner's meshes can land in several regions.
                var pos = TRS.MultiplyPoint3x4(data.pos);
                var instance = new MeshInstance() {
                    material = data.material,
                    meshInfo = data.meshInfo,
                    TRS = Matrix4x4.TRS(pos, TRS.rotation * data.rotation, Vector3.Scale(TRS.lossyScale, data.scale))
                };

                GetRegion(pos).Insert(owner, instance);
            }
        }

        /// <summary>
        /// Every region is asked to remove the owner, since its meshes may be spread across several
        /// regions.
        /// </summary>
        public void DeleteObject(GameObject owner) {
            foreach (var region in regions) {
                region.RemoveFromOwner(owner);
            }
        }

        public void UpdateObject(GameObject owner, GameObject visualization, Matrix4x4 TRS) {
            var meshInfo = GetVisualizationCache(visualization);

            foreach (var data in meshInfo) {
                var pos = TRS.MultiplyPoint3x4(data.pos);
                var instance = new MeshInstance() {
                    material = data.material,
                    meshInfo = data.meshInfo,
                    TRS = Matrix4x4.TRS(pos, TRS.rotation * data.rotation, Vector3.Scale(TRS.lossyScale, data.scale))
                };

                // Each instance goes only to the region that contains its newly transformed
                // position.
                GetRegion(pos).UpdateInstance(owner, instance);
            }
        }

        public void UpdateAllRegions() {
            foreach (var region in regions) {
                // Repeats start and forced finish on a region until it no longer reports pending
                // work, before moving on to the next region.
                while (region.NeedsUpdate) {
                    region.StartJob();
                    region.ForceFinishJob();
                }
            }
        }

        void Update() {
            if (!worldIsReady)
                return;

            // The running job is polled once per frame, and its cleanup happens only after it
            // reports complete.
            if (currentlyUpdated != null && currentlyUpdated.JobComplete) {
                currentlyUpdated.CleanUpJob();
                currentlyUpdated = null;
            }

            // The search restarts at index 0 each time, so earlier regions that keep needing
            // updates are served first.
            if (currentlyUpdated == null) {
                foreach (var region in regions) {
                    if (region.NeedsUpdate) {
                        currentlyUpdated = region;
                        currentlyUpdated.StartJob();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every region gets its late-frame step each frame.
        /// </summary>
        void LateUpdate() {
            foreach (var region in regions) {
                region.CustomLateUpdate();
            }
        }

        public override void OnDestroy() {
            base.OnDestroy();

            // Frees the native arrays of every cached MeshInfo.
            foreach (var data in visCache.Values) {
                foreach (var item in data) {
                    item.meshInfo.Dispose();
                }
            }
        }
    }
}
