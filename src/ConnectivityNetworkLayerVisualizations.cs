/*
 * Builds, pools and recolours the per-tile GameObjects that draw a connectivity network layer.
 * Awake allocates the prefab dictionaries and one slot per world tile, and prefabs are then
 * registered by state key. InitVisualizations replaces each registered prefab with a hidden
 * instance whose materials are tinted copies, and it fills the special height plane table. To draw
 * a tile, GetVisualizationState merges connectivity from the concat layers and passes it through
 * the modules. DrawVisualization then reuses a pooled object for that state or builds one from the
 * main and additional prefabs. CleanVisualization returns the object to the pool under the state
 * recorded when it was drawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    public class ConnectivityNetworkLayerVisualizations : MonoBehaviour {
        public StandardShaderUtils.BlendMode visualizationBlendMode;
        /// <summary>
        /// For each tile, these layers' connectivity bits are ORed into this layer's, and any of
        /// them can switch drawMain on.
        /// </summary>
        public ConnectivityNetworkLayer[] visualizationConnectivityConcatLayers;
        [FormerlySerializedAs("visualizationSupressors")]
        public ConnectivityNetworkLayer[] visualizationSuppressors;
        protected GameObject[] visualizations;
        protected List<Material> visualizationMaterials;
        protected List<ConnectivityNetworkLayerModule> modules;
        /// <summary>
        /// Maps each original shared material to its tinted copy. The copies are owned here and
        /// destroyed in OnDestroy.
        /// </summary>
        protected Dictionary<Material, Material> _materialMap;
        /// <summary>
        /// Keyed by main state. Before InitVisualizations the values are the registered prefabs;
        /// afterwards they are inactive instances under the Prefabs folder.
        /// </summary>
        protected Dictionary<ulong, GameObject> visualizationPrefabs;
        protected Dictionary<ulong, GameObject> additionalVisualizationPrefabs;
        protected Dictionary<ConnectivityVisualizationState, ConnectivityVisualizationSpecialHeightPlane> visualizationPrefabSpecialHeightPlanes;
        ConnectivityNetworkLayer layer;
        /// <summary>
        /// Holds deactivated tile objects keyed by the full state (main, additional, drawMain), so
        /// a reused object already has the right child pieces.
        /// </summary>
        private Dictionary<ConnectivityVisualizationState, Stack<GameObject>> _visPool = new Dictionary<ConnectivityVisualizationState, Stack<GameObject>>();
        /// <summary>
        /// Records the state each tile was last drawn with, so CleanVisualization can push its
        /// object into the matching pool.
        /// </summary>
        private Dictionary<int, ConnectivityVisualizationState> _visStateMapping =
            new Dictionary<int, ConnectivityVisualizationState>();
        public Color visualizationColor = Color.white;

        [FormerlySerializedAs("supressVisualizationErrors")]
        [Header("Debug configuration")]
        public bool suppressVisualizationErrors = false;

        public void OnDestroy () {
            foreach (GameObject o in visualizations) Destroy(o);
            foreach (KeyValuePair<Material, Material> pair in _materialMap) Destroy(pair.Value);
        }

        /// <summary>
        /// The prefab copies share these material copies, so this recolours every drawn tile at
        /// once.
        /// </summary>
        public void SetColorOverride (Color color) {
            for (int i = 0; i < visualizationMaterials.Count; i++) visualizationMaterials[i].color = color;
        }

        public void ResetColorOverride () {
            SetColorOverride(visualizationColor);
        }

        /// <summary>
        /// The first loop ORs the concat layers into connectivity and drawMain; for example, tile
        /// bits 0b0001 plus a concat layer's 0b0100 give 0b0101. The modules then run in list
        /// order, each receiving the previous module's state and possibly setting additional by
        /// reference.
        /// </summary>
        public ulong GetVisualizationState (int tile, byte connectivity, ref ulong additional, ref bool drawMain) {
            int i;
            for (i = 0; i < visualizationConnectivityConcatLayers.Length; i++) {
                drawMain |= visualizationConnectivityConcatLayers[i].At(tile, true);
                connectivity |= visualizationConnectivityConcatLayers[i].GetConnectivity(tile);
            }
            ulong state = connectivity;
            for (i = 0; i < visualizationConnectivityConcatLayers.Length; i++) {
                state = visualizationConnectivityConcatLayers[i].viz.GetLayerVisualizationState(tile, connectivity, ref additional);
            }
            for (i = 0; i < modules.Count; i++) state = modules[i].ApplyVisualizationState(state, tile, ref additional);
            return state;
        }

        /// <summary>
        /// Each module's result is ORed in, so a module can only add bits. For example, state 0x05
        /// with a module returning 0x100 becomes 0x105.
        /// </summary>
        public ulong GetLayerVisualizationState (int tile, byte connectivity, ref ulong additional) {
            ulong state = connectivity;
            for (int i = 0; i < modules.Count; i++) state |= modules[i].ApplyVisualizationState(state, tile, ref additional);
            return state;
        }

        public GameObject GetVisualization (int tileIndex) {
            return visualizations[tileIndex];
        }

        public bool HasVisualization (ulong state) {
            return visualizationPrefabs.ContainsKey(state);
        }

        public bool HasAdditionalVisualization (ulong state) {
            return additionalVisualizationPrefabs.ContainsKey(state);
        }

        public IEnumerable<ulong> GetMainVisualizationStates () {
            return visualizationPrefabs.Keys;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate state. The additional version
        /// below ignores duplicates and keeps the first prefab.
        /// </summary>
        public void RegisterVisualizationPrefab (ulong state, GameObject prefab) {
            visualizationPrefabs.Add(state, prefab);
        }

        public void RegisterAdditionalVisualizationPrefab (ulong state, GameObject prefab) {
            if (!additionalVisualizationPrefabs.ContainsKey(state)) additionalVisualizationPrefabs.Add(state, prefab);
        }

        public GameObject GetVisualizationPrefab (ulong state) {
            GameObject go = null;
            visualizationPrefabs.TryGetValue(state, out go);
            return go;
        }

        public GameObject GetAdditionalVisualizationPrefab (ulong state) {
            GameObject go = null;
            additionalVisualizationPrefabs.TryGetValue(state, out go);
            return go;
        }

        /// <summary>
        /// This is a linear search by reference. After InitVisualizations the values are instances,
        /// so passing an original prefab asset finds nothing and throws KeyNotFoundException.
        /// </summary>
        public ulong GetVisualizationStateFromPrefab (GameObject prefab) {
            foreach (KeyValuePair<ulong, GameObject> pair in visualizationPrefabs) {
                if (pair.Value == prefab) return pair.Key;
            }
            throw new KeyNotFoundException();
        }

        /// <summary>
        /// Instantiates each prefab under the inactive folder and collects every shared material
        /// into materials. It returns a new dictionary with the same keys and leaves the registered
        /// prefabs untouched.
        /// </summary>
        private Dictionary<ulong, GameObject> ProcessPrefabs (Dictionary<ulong, GameObject> prefabs, Transform folder, HashSet<Material> materials) {
            Dictionary<ulong, GameObject> newDict = new Dictionary<ulong, GameObject>();
            foreach (KeyValuePair<ulong, GameObject> pair in prefabs) {
                ulong state = pair.Key;
                GameObject prefab = pair.Value;
                GameObject instance = Instantiate(prefab, folder);
                Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in renderers) materials.UnionWith(renderer.sharedMaterials);
                newDict.Add(state, instance);
            }
            return newDict;
        }

        /// <summary>
        /// Replaces every renderer's shared materials with their mapped copies. Each material was
        /// collected by ProcessPrefabs, so each one has an entry in the map.
        /// </summary>
        private void ApplyNewMaterials (Dictionary<ulong, GameObject> prefabs, Dictionary<Material, Material> materialMap) {
            foreach (KeyValuePair<ulong, GameObject> pair in prefabs) {
                Renderer[] renderers = pair.Value.GetComponentsInChildren<Renderer>();
                foreach (Renderer renderer in renderers) {
                    Material[] mats = new Material[renderer.sharedMaterials.Length];
                    for (int i = 0; i < renderer.sharedMaterials.Length; i++) mats[i] = materialMap[renderer.sharedMaterials[i]];
                    renderer.sharedMaterials = mats;
                }
            }
        }

        /// <summary>
        /// Must run after prefab registration, because it replaces both dictionaries with instanced
        /// copies. The module list is copied, so later changes to the caller's list do not affect
        /// this class.
        /// </summary>
        public void InitVisualizations (List<ConnectivityNetworkLayerModule> modules) {
            this.modules = new List<ConnectivityNetworkLayerModule>(modules);
            _materialMap = new Dictionary<Material, Material>();
            HashSet<Material> usedMaterials = new HashSet<Material>();
            visualizationPrefabSpecialHeightPlanes = new Dictionary<ConnectivityVisualizationState, ConnectivityVisualizationSpecialHeightPlane>();
            visualizationMaterials = new List<Material>();
            GameObject go = new GameObject("Prefabs");
            Transform folder = go.transform;
            folder.transform.parent = transform;
            // The inactive folder keeps the template instances hidden. SpawnVisualization
            // activates each clone it makes from them.
            folder.gameObject.SetActive(false);
            visualizationPrefabs = ProcessPrefabs(visualizationPrefabs, folder, usedMaterials);
            additionalVisualizationPrefabs = ProcessPrefabs(additionalVisualizationPrefabs, folder, usedMaterials);

            foreach (Material mat in usedMaterials) {
                Material newMat = new Material(mat);
                // The material colour is multiplied component-wise; for example, a white material
                // with visualizationColor (1, 0, 0, 0.5) becomes (1, 0, 0, 0.5).
                newMat.color *= this.visualizationColor;
                StandardShaderUtils.ChangeRenderMode(newMat, visualizationBlendMode);
                visualizationMaterials.Add(newMat);

                // Workaround to ensure that custom shaders work correctly
                if (!newMat.shader.name.Contains("Standard")) newMat.renderQueue = mat.renderQueue;
                if (!_materialMap.ContainsKey(mat)) _materialMap.Add(mat, newMat);
            }

            ApplyNewMaterials(visualizationPrefabs, _materialMap);
            ApplyNewMaterials(additionalVisualizationPrefabs, _materialMap);

            // Create a special height plane for every possible combination of visualization states.
            foreach (KeyValuePair<ulong, GameObject> mainStatePair in visualizationPrefabs) {
                foreach (KeyValuePair<ulong, GameObject> additionalStatePair in additionalVisualizationPrefabs) {
                    // The main prefab's plane is preferred; the additional prefab's plane is used
                    // only when the main one has none. These keys all have drawMain true.
                    var plane = mainStatePair.Value.GetComponent<ConnectivityVisualizationSpecialHeightPlane>();
                    if (!plane) plane = additionalStatePair.Value.GetComponent<ConnectivityVisualizationSpecialHeightPlane>();
                    visualizationPrefabSpecialHeightPlanes.Add(
                        new ConnectivityVisualizationState(mainStatePair.Key, additionalStatePair.Key, true),
                        plane
                    );
                }
            }

            // Create a special height plane for just the additional states
            foreach (KeyValuePair<ulong, GameObject> additionalStatePair in additionalVisualizationPrefabs) {
                var plane = additionalStatePair.Value.GetComponent<ConnectivityVisualizationSpecialHeightPlane>();
                // Additional-only keys use main 0 with drawMain false. The indexer overwrites any
                // existing entry instead of throwing.
                var state = new ConnectivityVisualizationState(0, additionalStatePair.Key, false);
                visualizationPrefabSpecialHeightPlanes[state] = plane;
            }

            // Create a special height plane for just the main states.
            foreach (KeyValuePair<ulong, GameObject> mainStatePair in visualizationPrefabs) {
                var plane = mainStatePair.Value.GetComponent<ConnectivityVisualizationSpecialHeightPlane>();
                var state = new ConnectivityVisualizationState(mainStatePair.Key, 0, true);
                visualizationPrefabSpecialHeightPlanes[state] = plane;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a material that no registered prefab used when
        /// InitVisualizations ran.
        /// </summary>
        public Material GetProcessedMaterial (Material original) {
            return _materialMap[original];
        }

        /// <summary>
        /// Returns true at the first suppressor that occupies the tile (At with false) and could
        /// draw there. That check uses the suppressor's own connectivity and its At(tile, true)
        /// result as drawMain.
        /// </summary>
        public bool IsTileVisualizationSuppressed (int tile) {
            if (visualizationSuppressors == null || visualizationSuppressors.Length == 0) return false;
            for (int i = 0; i < visualizationSuppressors.Length; i++) {
                ConnectivityNetworkLayer visSup = visualizationSuppressors[i];
                byte conn = visSup.GetConnectivity(tile);
                bool drawMain = visSup.At(tile, true);
                if (visSup.At(tile, false) && visSup.viz.CanDrawVisualization(tile, conn, drawMain))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing for a tile with no object. Otherwise it deactivates the object, pools it
        /// under the state recorded by DrawVisualization and empties the slot.
        /// </summary>
        public void CleanVisualization (int tile) {
            GameObject go = visualizations[tile];
            if (go != null) {
                go.SetActive(false);
                Utils.GetSafe(_visPool, _visStateMapping[tile], null).Push(go);
                visualizations[tile] = null;
            }
        }

        /// <summary>
        /// Returns null when no prefab matches the state. The clone is placed at the parent's
        /// origin with identity rotation and keeps the prefab's local scale.
        /// </summary>
        private GameObject SpawnVisualization (ulong state, Dictionary<ulong, GameObject> prefabs, bool ignorePool, Transform parent) {
            GameObject visPart = null;
            GameObject prefab = null;
            if (prefabs.TryGetValue(state, out prefab)) {
                visPart = Instantiate(prefab);
                visPart.transform.SetParent(parent, true);
                visPart.transform.localPosition = Vector3.zero;
                visPart.transform.localRotation = Quaternion.identity;
                visPart.transform.localScale = prefab.transform.localScale;

                visPart.SetActive(true);
            }
            return visPart;
        }

        /// <summary>
        /// Computes the same state as DrawVisualization without spawning anything. A main prefab is
        /// required only when drawMain ends up true, and an additional state of 0 needs no prefab;
        /// for example, drawMain false with additional 0 returns true.
        /// </summary>
        public bool CanDrawVisualization (int tile, byte connectivity, bool drawMain) {
            ConnectivityVisualizationState visState = new ConnectivityVisualizationState(0, 0, drawMain);
            visState.mainState = GetVisualizationState(tile, connectivity, ref visState.additionalState, ref visState.drawMain);

            bool hasMain = !visState.drawMain || visualizationPrefabs.ContainsKey(visState.mainState);
            bool hasAdditional = visState.additionalState == 0 || additionalVisualizationPrefabs.ContainsKey(visState.additionalState);
            return hasMain && hasAdditional;
        }

        /// <summary>
        /// Records the tile's state before building, so the mapping exists for CleanVisualization
        /// even if building then throws.
        /// </summary>
        public ConnectivityVisualizationState DrawVisualization (int tile, byte connectivity, bool drawMain) {
            ConnectivityVisualizationState visState = new ConnectivityVisualizationState(0, 0, drawMain);
            visState.mainState = GetVisualizationState(tile, connectivity, ref visState.additionalState, ref visState.drawMain);
            Utils.SetSafe(_visStateMapping, tile, visState);

            GameObject go = null;
            try {
                Stack<GameObject> pool = Utils.GetSafe(_visPool, visState, null);
                // Try to get one from the pool.
                if (pool.Count > 0) {
                    go = pool.Pop();
                    go.SetActive(true);
                    // Else create new.
                } else {
                    // The new root's main and additional children come from the prefab instances
                    // made in InitVisualizations.
                    go = new GameObject(tile.ToString());
                    go.transform.rotation = Quaternion.identity;

                    //Spawn main visualization if specified.
                    if (visState.drawMain) SpawnVisualization(visState.mainState, visualizationPrefabs, false, go.transform);

                    // Spawn additional visualization if needed.
                    if (visState.additionalState != 0) {
                        SpawnVisualization(visState.additionalState, additionalVisualizationPrefabs, false, go.transform);
                    }
                }
                // Renamed on every draw, because a pooled object still carries the name of the
                // tile it last served.
                go.name = tile.ToString();
                go.transform.parent = transform;
                // Moves the root to the tile's world position from World.Pos.
                go.transform.position = World.Pos(tile);
                // Make each network object aware of its layer, e.g. so a road can find all road modules
                int childCount = go.transform.childCount;
                // Children are reset to the parent's origin; they keep the prefab scale that
                // SpawnVisualization copied.
                for (int i = 0; i < childCount; i++) {
                    Transform t = go.transform.GetChild(i);
                    t.localPosition = Vector3.zero;
                    t.localRotation = Quaternion.identity;
                    t.SendMessage("OnNetworkVisualizationInit", layer, SendMessageOptions.DontRequireReceiver);
                }
            } catch (System.Exception e) {
                if (!suppressVisualizationErrors) {
                    Debug.LogError($"Error creating tile visualization for tile {tile} - Visualization state: {visState}");
                    Debug.LogException(e);
                }
            }
            // An object already in this slot is not pooled here; only CleanVisualization returns
            // it to the pool.
            visualizations[tile] = go;
            return visState;
        }

        /// <summary>
        /// Logs an error and returns null when the state has no entry.
        /// </summary>
        public ConnectivityVisualizationSpecialHeightPlane GetSpecialHeightPlane (ConnectivityVisualizationState state) {
            ConnectivityVisualizationSpecialHeightPlane plane = null;
            if (!visualizationPrefabSpecialHeightPlanes.TryGetValue(state, out plane))
                Debug.LogError("No visualization prefab special height plane found for state " + state);
            return plane;
        }

        /// <summary>
        /// Creates empty dictionaries so that prefabs can be registered before InitVisualizations;
        /// the array has one slot per world tile index.
        /// </summary>
        public void Awake () {
            visualizationPrefabs = new Dictionary<ulong, GameObject>();
            additionalVisualizationPrefabs = new Dictionary<ulong, GameObject>();
            visualizations = new GameObject[World.SizeIndex];
            layer = GetComponent<ConnectivityNetworkLayer>();
        }
    }
}
