/*
 * Builds the visual extras kept on a building's placement preview. ConnectionVisualizer copies the
 * meshes of each fleet's vehicle prefab into the preview, one copy per distinct network, posed at
 * the building's connection point for that network. ModulePossibleTilesHighlight, once flagged as
 * a preview, gathers at Start every tile covered by some valid placement of the current prefab
 * within the hub's module radius, turns them into one mesh, and draws that mesh each frame. Both
 * override removeOnPreview to return false.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class ConnectionVisualizer : BuildingBehaviour
    {
        public override bool removeOnPreview
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the fleets and connection manager from the prefab, not from this object, and logs
        /// an error and adds nothing when either is missing.
        /// </summary>
        public override void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
        {
            var vehicleFleets = prefab.GetComponents<JITVehicleFleet>();
            var connectionManager = prefab.GetComponent<BuildingConnectionManager>();

            if (connectionManager == null || vehicleFleets == null || vehicleFleets.Length == 0)
            {
                Debug.LogError("Connection visualizer script on building without connection manager or fleets " + gameObject.name + ", prefab: " + prefab);
                return;
            }

            // Pooled set of networks already visualized, so two fleets on the same network produce
            // one copy, built from the first fleet's vehicle.
            var networkManagers = HashSetPool<NetworkManager>.Get();

            for (int i = 0; i < vehicleFleets.Length; i++)
            {
                var fleet = vehicleFleets[i];
                var prefabVehicle = fleet.vehiclePrefab;
                // Assume one connection per building and fleet
                var connection = connectionManager.FindConnectionsForNetwork(prefabVehicle.networkName).FirstOrDefault();
                // Fleets with no connection on their network, or whose connection has no network
                // manager, are skipped silently.
                var network = connection != null ? connection.networkManager : null;
                if (connection == null || network == null)
                    continue;

                if (!networkManagers.Contains(network))
                {
                    var previewParent = new GameObject($"{network.networkName} visualization");
                    // The parent takes the vehicle's own scale, so the child copies, which reuse
                    // the vehicle children's local transforms, keep the vehicle's proportions.
                    previewParent.transform.localScale = prefabVehicle.transform.localScale;
                    var childMeshRenderers = ListPool<MeshRenderer>.Get();
                    // Fills the pooled list with the MeshRenderers on the vehicle prefab and all
                    // its descendants; each one gets a bare copy holding only its mesh and one
                    // material.
                    prefabVehicle.GetComponentsInChildren(childMeshRenderers);

                    for (int childMeshId = 0; childMeshId < childMeshRenderers.Count; childMeshId++)
                    {
                        var srcMeshRenderer = childMeshRenderers[childMeshId];
                        var previewMeshObject = new GameObject(srcMeshRenderer.name);
                        var srcMeshFilter = srcMeshRenderer.GetComponent<MeshFilter>();
                        var targetFilter = previewMeshObject.AddComponent<MeshFilter>();
                        var srcMeshRendered = srcMeshRenderer.GetComponent<MeshRenderer>();
                        var targetMeshRenderer = previewMeshObject.AddComponent<MeshRenderer>();
                        targetFilter.sharedMesh = srcMeshFilter.sharedMesh;
                        // replaceMaterial, when given, replaces every copy's material; otherwise
                        // the source's shared material is assigned as is.
                        targetMeshRenderer.sharedMaterial = replaceMaterial ?? srcMeshRendered.sharedMaterial;

                        previewMeshObject.transform.parent = previewParent.transform;
                        // The local pose is relative to the source's own parent, so deeper nesting
                        // is flattened into direct children of previewParent.
                        previewMeshObject.transform.localPosition = srcMeshRenderer.transform.localPosition;
                        previewMeshObject.transform.localRotation = srcMeshRenderer.transform.localRotation;
                        previewMeshObject.transform.localScale = srcMeshRenderer.transform.localScale;
                    }

                    ListPool<MeshRenderer>.Return(childMeshRenderers);
                    // Parented first so that the local offset below is in the building's space,
                    // with connection x and y on the X and Z axes: a connection at (2, -1) sits at
                    // (2, 0, -1).
                    previewParent.transform.parent = transform;
                    previewParent.transform.localPosition = new Vector3(connection.x, 0, connection.y);
                    // Rotation is set in world space, facing the inverted connection direction.
                    previewParent.transform.rotation = Tile.GetRotation(Tile.InvertDirection(connection.direction));

                    networkManagers.Add(network);
                }
            }

            HashSetPool<NetworkManager>.Return(networkManagers);
        }
    }




    public class ModulePossibleTilesHighlight : BuildingBehaviour
    {
        /// <summary>
        /// Height above the terrain of the generated tile faces, passed to GenerateTileFaces.
        /// </summary>
        public float verticalOffset = 0.02f;

        /// <summary>
        /// Set only by InitializeAsPreview; an instance never initialized as a preview disables
        /// itself in Start and draws nothing.
        /// </summary>
        private bool _preview = false;
        private Mesh _mesh;
        /// <summary>
        /// Static, so all instances share it; each Awake loads it again from Resources.
        /// </summary>
        private static Material _material;

        const string MATERIAL_PATH = "Materials/possibletile_highlight";

        public override bool removeOnPreview
        {
            get
            {
                return false;
            }
        }   
        
        public override void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
        {
            _preview = true;
        }

        /// <summary>
        /// A missing hub or a hub without ModuleOwner disables the component, so Update does not
        /// run without a mesh.
        /// </summary>
        private void Start()
        {
            if (!_preview) {
                enabled = false;
                return;
            }

            PlacementContext context = BuildBuildingMode.instance.context;

            Building hub = ((Building)context.hub);
            if (!hub) { enabled = false; return; }

            ModuleOwner ownerModule = hub.GetComponent<ModuleOwner>();
            if (!ownerModule) { enabled = false; return; }

            HashSet<int> allowedTiles = HashSetPool<int>.Get();
            Building currentPrefab = BuildBuildingMode.instance.currentPrefab;
            BuildingPlacementValidator validator = currentPrefab.validator;
            BuildingTopology topology = currentPrefab.topology;

            // The hub's world position is turned into tile coordinates, which centre the radius
            // query.
            Tile.GetCoordinates(Tile.GetIndex(hub.transform.position), out var basex, out var basey);
            int[] tileQuery = TerrainHelper.GetTilesInRadius(basex, basey, ownerModule.radius);

            List<int> tileBuffer = ListPool<int>.Get();
            foreach (int tileIndex in tileQuery)
            {
                // Each candidate tile is tried in all four directions; a tile counts as allowed
                // when any validated placement covers it, so the set holds covered tiles, not only
                // anchor tiles.
                for (int i = 0; i < 4; i++)
                {
                    Direction direction = Tile.directions[i];

                    // The buffer is shared by every query, so it is cleared before each topology
                    // call.
                    tileBuffer.Clear();
                    topology.GetAffectedTiles(tileIndex, direction, tileBuffer);
                        
                    if (!validator.ValidatePlacement(currentPrefab, Player.localPlayer, context, tileIndex, direction, tileBuffer))
                        continue;

                    foreach (int pairTile in tileBuffer)
                        allowedTiles.Add(pairTile);
                }
            }
            ListPool<int>.Return(tileBuffer);

            ProceduralMeshGenerator tilesMesh = new ProceduralMeshGenerator(MeshTopology.Triangles);
            
            foreach (int tileIndex in allowedTiles) {
                Tile.GetCoordinates(tileIndex, out int tilex, out int tiley);
                // Invalid coordinates are dropped before face generation.
                if (!Tile.IsValid(tilex, tiley)) continue;

                TerrainHelper.GenerateTileFaces(tilex, tiley, verticalOffset, tilesMesh);
            }

            HashSetPool<int>.Return(allowedTiles);
            // Built once in Start and not rebuilt afterwards by this component.
            _mesh = tilesMesh.CreateMesh();
        }

        private void Awake()
        {
            _material = Resources.Load<Material>(MATERIAL_PATH);
        }

        private void Update()
        {
            // Issued every frame because Graphics.DrawMesh draws only for the current frame; drawn
            // in world space with a small fixed lift on layer 8.
            Graphics.DrawMesh(_mesh, new Vector3(0f, 0.01f, 0f), Quaternion.identity, _material, 8);
        }
    }
}
