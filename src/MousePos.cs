/*
 * Casts the pointer ray against the terrain collision layer and the water plane each frame, and
 * publishes the nearer hit as a static terrain position and tile coordinates for other code to
 * read. It also fills inspector debug fields: the UI objects under the pointer when raycast
 * debugging is on, and the hovered tile's biome, height, water flag and road and rail
 * connectivity. The component disables itself in Awake and runs only after the world reports that
 * it is ready.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class MousePos : MonoBehaviour, IWorldReadyListener
    {
        /// <summary>
        /// Holds the last world point that was hit; it keeps its previous value when the ray hits
        /// nothing.
        /// </summary>
        public static Vector3 terrainPos;

        public static int tileX;
        public static int tileY;
        /// <summary>
        /// Row-major index computed as tileX + tileY * World.Size; it is -1 when nothing is hit.
        /// </summary>
        public static int tileIndex;
        public GameObject raycastDebug;

        private Vector3 oldMousePos;
        private int mouseDownIndex;

        /// <summary>
        /// This layer name is converted to a mask in Awake.
        /// </summary>
        [SerializeField] private string _terrainCollisionMask = "WorldPerfect";
        private int _terrainCollisionMaskIndex;

        // UI RAYCASTER DEBUG START

        [Header("Debug")]
        public List<GameObject> unityEventSystemDebug = new List<GameObject>();

        public Int2 debugTilePos;
        public int debugTileIndex;
        public Biome debugBiome;
        public int debugHeight;

        public bool debugIsWater;

        public int debugRoadConnectivity;
        public int debugRailConnectivity;
        public bool debugRailAt;
        public JunctionState debugRailJunctionState;

        public float debugWorldHeightAbsolute;
        public float debugRaycastHitHeight;
        public float debugHitX;
        public float debugHitY;

        public bool raycastDebugEnabled;

        private void Awake()
        {
            // Static fields outlive the component, so they are reset here.
            tileIndex = tileY = tileX = 0;

            // Stops Update from running until OnWorldBecameReady, because Update reads World data.
            this.enabled = false;

            _terrainCollisionMaskIndex = LayerMask.GetMask(_terrainCollisionMask);
        }

        void Update()
        {
            if (this.raycastDebugEnabled)
            {
                List<RaycastResult> raycastResults = ListPool<RaycastResult>.Get();
                // The event system sorts the results, and the first one is kept as raycastDebug.
                EventSystem.current.RaycastAll(
                    new PointerEventData(EventSystem.current) { position = InputManager.pointerPosition }, 
                    raycastResults);

                this.raycastDebug = raycastResults.Count == 0 ? null : raycastResults[0].gameObject;

                this.unityEventSystemDebug.Clear();
                for (int i = 0; i < raycastResults.Count; i++)
                {
                    this.unityEventSystemDebug.Add(raycastResults[i].gameObject);
                }

                // The pooled list is returned only after its contents have been copied.
                ListPool<RaycastResult>.Return(raycastResults);
                // UI RAYCASTER DEBUG END
            }

            float newX = 0f;
            float newY = 0f;
            this.oldMousePos = InputManager.pointerPosition;
            Ray ray = Camera.main.ScreenPointToRay(InputManager.pointerPosition);

            // The terrain can be hit only through colliders on the configured layer.
            bool terrainHit = Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, _terrainCollisionMaskIndex);
            // The water plane gives a distance along the ray rather than a point.
            bool waterHit = World.Water.waterPlane.Raycast(ray, out float distanceToWaterPlane);

            Vector3 hitPoint = Vector3.zero;

            if (terrainHit)
            {
                if (waterHit)
                {
                    // the raycast has hit both the terrain AND the water.
                    // determine which entity is closer to the ray.

                    if (hit.distance > distanceToWaterPlane)
                    {
                        // Reached when the water is nearer; at equal distances the terrain point
                        // below is used.
                        hitPoint = ray.GetPoint(distanceToWaterPlane);
                    }
                    else
                    {
                        hitPoint = hit.point;
                    }
                }
                else
                {
                    // the raycast has hit ONLY the terrain (not the water).
                    hitPoint = hit.point;
                }
            }
            else if (waterHit)
            {
                // the raycast has hit ONLY the water (not the terrain).
                hitPoint = ray.GetPoint(distanceToWaterPlane);
            }
            else
            {
                // no hit at all.
                tileIndex = tileY = tileX = -1;
                // A miss leaves terrainPos unchanged and sets every tile value to -1.
                newX = newY = -1;
            }

            if (waterHit || terrainHit)
            {
                terrainPos = hitPoint;

                // Mathf.RoundToInt rounds halves to even: x 12.6 and z 4.4 give tile 13,4, and an
                // x of 2.5 gives 2.
                tileX = Mathf.RoundToInt(hitPoint.x);
                tileY = Mathf.RoundToInt(hitPoint.z);
                newX = hitPoint.x;
                newY = hitPoint.z;

                // tileIndex below is row-major: with a World.Size of 256, tile 13,4 gives 13 + 4 *
                // 256 = 1037.
                debugRaycastHitHeight = hitPoint.y;

                //set the tile vars accordingly
                tileIndex = tileX + tileY * World.Size;
                this.debugHitX = newX;
                this.debugHitY = newY;
            }

            // UPDATE MOUSEPOSUI DEBUG

            //position
            this.debugTilePos = new Int2(tileX, tileY);
            // The debug position fields update every frame, even on a miss.
            this.debugTileIndex = tileIndex;
            // The tile detail fields refresh only for a valid index; otherwise they keep the
            // values of the last valid tile.
            if (Tile.IsValid(tileIndex))
            {
                //biome
                this.debugBiome = World.Biomes.GetBiome(this.debugTileIndex);
                this.debugHeight = World.Height.GetHeightTile(this.debugTileIndex);
                this.debugIsWater = World.Water.IsWater(this.debugTileIndex);

                //connectivity
                this.debugRoadConnectivity = ConnectivityNetworks.Road.realityLayer.GetConnectivity(this.debugTileIndex);
                this.debugRailConnectivity = ConnectivityNetworks.Rail.realityLayer.GetConnectivity(this.debugTileIndex);
                this.debugRailAt = ConnectivityNetworks.Rail.At(this.debugTileIndex);

                // The junction state keeps its previous value when there is no rail on the tile.
                if (this.debugRailAt)
                {
                    // The connectivity value is narrowed to a byte for the junction lookup.
                    this.debugRailJunctionState = ConnectivityUtils.GetJunctionState((byte)this.debugRailConnectivity);
                }

                //elevation
                this.debugWorldHeightAbsolute = -1337f;
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Enables Update once the world data is ready, whether the world is new or loaded.
            this.enabled = true;
        }
    }
}
