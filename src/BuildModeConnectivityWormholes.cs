/*
 * Lets the local player connect a network through a wormhole pair. Each frame, UpdateInput reads
 * the hovered tile and, if WormholeManager reports a wormhole of the configured type there, builds
 * a four-tile path: approach tile, entrance, exit, departure tile. The overridden BuildMode hooks
 * then validate and cost that path, draw it on the network's preview layer, and on Finish charge
 * the player, write it to the reality layer with tier and direction, and dispatch a game action
 * event. Prepare must run first, because it caches the network and the modules that validation and
 * costing use. Separately, Update draws a mesh over every nearby wormhole that could be validly
 * connected right now.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildModeConnectivityWormholes : BuildMode
    {
        [Header("Debug")]
        public int tier;

        [Header("Network")]
        public ConnectivityNetwork network;
        public WormholeType wormholeType;
        /// <summary>
        /// Chooses between MakePathOneWay and MakePathTwoWay when the path is placed, in both
        /// preview and reality.
        /// </summary>
        public bool oneWay;

        public Material highlightMaterial;
        public Mesh highlightMesh;
        
        public Color errorColor = Color.red;
        
        /// <summary>
        /// Filled by GetNetworkComponents during Prepare. The two tier modules may be absent and
        /// are null-checked before each use.
        /// </summary>
        private TierModule tierComponentReality;
        private TierModule tierComponentPreview;
        private TunnelBridgeModule tunnelBridgeReality;

        [Header("Highlight")]
        public int highlightRange = 40;
        
        /// <summary>
        /// The current four-tile candidate, rebuilt by UpdateInput every frame and left empty when
        /// the cursor is not on a matching wormhole.
        /// </summary>
        private List<int> path = new List<int>();
        /// <summary>
        /// Reused buffers for the highlight mesh, so rebuilding it does not allocate new lists each
        /// time.
        /// </summary>
        private List<Vector3> _highlightVertexData;
        private List<int> _highlightIndexData;
        private static BuildModeConnectivityWormholes _instance;
        
        /// <summary>
        /// Forces a highlight rebuild on the next frame; it is set on enable, after a build, and
        /// whenever the cursor tile changes.
        /// </summary>
        private bool _highlightDirty;
        /// <summary>
        /// Cursor tile coordinates from the last frame, compared in RenderTileHighlight to detect
        /// movement.
        /// </summary>
        private int _oldX, _oldY;

        /// <summary>
        /// Lazily finds the scene's single instance on first access and caches it.
        /// </summary>
        public static BuildModeConnectivityWormholes instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<BuildModeConnectivityWormholes>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns without changing any state if the network or either of its layers is missing.
        /// Otherwise it stops any active edit mode, stores the settings and caches the layer
        /// modules.
        /// </summary>
        public void Prepare(ConnectivityNetwork network, WormholeType type, int tier, bool oneWay)
        {
            if (!network || !network.previewLayer || !network.realityLayer)
            {
                return;
            }
            if (EditMode.IsAnyEditModeCurrentlyActive())
                EditMode.StopEditModes();
            this.network = network;
            this.wormholeType = type;
            this.tier = tier;
            this.oneWay = oneWay;
            GetNetworkComponents(out tierComponentReality, out tierComponentPreview, out tunnelBridgeReality);
        }
        
        public void PrepareAndStartMode(ConnectivityNetwork network, WormholeType type, int tier, bool oneWay)
        {
            Prepare(network, type, tier, oneWay);
            StartMode();
        }

        protected override void Awake()
        {
            base.Awake();
            // One quad per tile in the scan square needs 4 vertices and 6 indices; with range 40
            // that is 6561 tiles, 26244 vertices and 39366 indices, so the lists never need to
            // grow.
            int maxElements = (2 * highlightRange + 1) * (2 * highlightRange + 1);
            _highlightVertexData = new List<Vector3>(maxElements * 4);
            _highlightIndexData = new List<int>(maxElements * 6);
            highlightMesh = new Mesh();
            // Tells Unity the mesh will be rewritten often, since UpdateHighlight replaces its
            // contents whenever the cursor moves.
            highlightMesh.MarkDynamic();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            _highlightDirty = true;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            network.previewLayer.viz.ResetColorOverride();
            SimpleTooltip.CloseTooltip();
            // Removes the preview tiles so the preview path does not stay on screen after the mode
            // ends.
            ClearPreviews();
        }

        protected override string billDescription
        {
            get { return string.Format("Built {0} network tiles", network.networkName); }
        }

        protected override void UpdatePreview(bool valid)
        {
            // The error colour is shown when the path is invalid or a tutorial manager
            // forbids this path.
            if (valid && !(ManagerBehaviour<TutorialManager>.instance &&
                !ManagerBehaviour<TutorialManager>.instance.CanPlacePath(path)))
            {
                network.previewLayer.viz.ResetColorOverride();
            }
            else
            {
                network.previewLayer.viz.SetColorOverride(errorColor);
            }
            // The preview layer is wiped on every call, so a path from an earlier frame never
            // lingers; it is redrawn only when the current path is complete.
            ClearPreviews();
            if (path.Count == 4)
            {
                PlacePathAndSetTraversability(this.network.previewLayer);
                if (this.tierComponentPreview != null)
                    this.tierComponentPreview.SetTierPath(this.path, (byte) tier, Player.localPlayer);
            }
        }

        protected override bool Validate(out string str)
        {
            return ValidatePath(path, out str);
        }

        /// <summary>
        /// Checks run in order: a four-tile path, regional requirements, no neighbouring bridge or
        /// tunnel, then reality placement. The placement check is skipped when the entrance already
        /// has a crossing whose exit is this same exit. A wrong tile count fails with an empty
        /// message.
        /// </summary>
        private bool ValidatePath(List<int> path, out string err)
        {
            err = string.Empty;

            if (path.Count != 4)
                return false;

            if (!BuildModeConnectivityNetwork.instance.CheckConnectivityNetworkRegionalRequirements(this.network, path, out err))
                return false;

            int entrance = path[1];
            int exit = path[2];
            if (IsBlockedByOtherWormhole(entrance, exit))
                return false;

            if (!(tunnelBridgeReality.TryGetBridgeOrTunnelExit(entrance, out int exit_existing) && exit == exit_existing))
            {
                if (!this.network.realityLayer.ValidatePathPlacement(path, out err))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Message-free overload used by the highlight scan, which only needs a yes or no per tile.
        /// </summary>
        private bool ValidatePath(List<int> path)
        {
            return ValidatePath(path, out _);
        }

        /// <summary>
        /// Cost is the layer's path cost times the tier multiplier times the tech-tree wormhole
        /// multiplier. For example, a base of 100 with factors 1.5 and 0.8 gives 120. Any path that
        /// is not four tiles costs 0.
        /// </summary>
        protected override double GetBuildCost()
        {
            if (path == null || path.Count != 4)
                return 0;

            var cost = network.realityLayer.GetPathCost(path);
            if (tierComponentReality != null)
                cost *= tierComponentReality.GetCostMultiplier(tier) * Player.localPlayer.techTreeLogistics.GetWormholeCostMultiplier();
            return cost;
        }

        protected override void Finish()
        {
            // Pays from the player to the state, located at the last path tile; this reads
            // path[path.Count - 1], so it needs a non-empty path.
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(
                Player.localPlayer.Get<IMoneyAgent>(),
                State.instance.Get<IMoneyAgent>(),
                GetBuildCost(),
                ManagerBehaviour<MoneyManager>.instance.infrastructureConstructionCategory,
                World.Pos(path[path.Count - 1])
                );

            PlacePathAndSetTraversability(this.network.realityLayer);
            if (this.tierComponentReality != null)
                this.tierComponentReality.SetTierPath(this.path, (byte)tier, Player.localPlayer);
            if (ManagerBehaviour<AudioManager>.instance)
                ManagerBehaviour<AudioManager>.instance.PlayWormholeClip(wormholeType, network);
            GameActionPerformedEvent actionPerformedEvent = new GameActionPerformedEvent(new PathPlacedGameAction(path), Player.localPlayer);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent<GameActionPerformedEvent>(actionPerformedEvent);
            
            // The wormhole just built now holds network tiles, so the highlight is rebuilt to drop
            // it.
            _highlightDirty = true;
        }

        protected override void UpdateInput()
        {
            int buildTile = MousePos.tileIndex;
            // Clearing first means that when the cursor leaves a matching wormhole the path is
            // empty, so validation fails, cost is 0 and no game action is produced.
            path.Clear();
            int wormholeExit;
            if (IsSuitableLocationForWormhole(buildTile, out wormholeExit))
            {
                GetWormholePath(path, buildTile, wormholeExit);
            }
        }
        
        protected override object GetGameAction()
        {
            if (path == null || path.Count != 4)
                return null;
            return new PathPlacedGameAction(path);
        }

        private void GetNetworkComponents(out TierModule tierComponentReality, out TierModule tierComponentPreview, out TunnelBridgeModule tunnelBridgeReality)
        {
            tierComponentReality = this.network.realityLayer.GetComponent<TierModule>();
            tierComponentPreview = this.network.previewLayer.GetComponent<TierModule>();
            tunnelBridgeReality = this.network.realityLayer.GetComponent<TunnelBridgeModule>();
        }

        private void ClearPreviews()
        {
            if (!network || !network.previewLayer) return;
            network.previewLayer.RemoveAllTiles();
        }


        /// <summary>
        /// Takes the axis from entrance to exit and looks one step each way along it from both
        /// ends. These four tiles are the one just past each end and the one just inside it. The
        /// path is blocked if the tunnel/bridge module reports a crossing on any of them.
        /// </summary>
        private bool IsBlockedByOtherWormhole(int entrance, int exit)
        {
            var directionNonAdjacent1 = Tile.GetDirectionNonAdjacent(entrance, exit);
            var directionNonAdjacent2 = Tile.InvertDirection(directionNonAdjacent1);
            return tunnelBridgeReality.HasBridgeOrTunnel(Tile.Move(entrance, (int) directionNonAdjacent1))
                || tunnelBridgeReality.HasBridgeOrTunnel(Tile.Move(entrance, (int) directionNonAdjacent2))
                || tunnelBridgeReality.HasBridgeOrTunnel(Tile.Move(exit, (int) directionNonAdjacent1))
                || tunnelBridgeReality.HasBridgeOrTunnel(Tile.Move(exit, (int) directionNonAdjacent2));
        }

        /// <summary>
        /// True only when a WormholeManager exists and reports a wormhole of this mode's type at
        /// the tile; wormholeExit stays -1 when there is no manager.
        /// </summary>
        private bool IsSuitableLocationForWormhole(int tile, out int wormholeExit)
        {
            wormholeExit = -1;
            WormholeType wormholeType;
            if (WormholeManager.instance &&
                WormholeManager.instance.TryGetWormholeAtLocation(tile, out wormholeType, out wormholeExit) &&
                wormholeType == this.wormholeType)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends to the list without clearing it, so callers clear first. For example, if the
        /// exit lies east of the tile, the result is the tile's west neighbour, the tile, the exit,
        /// and the exit's east neighbour. Tile.dir8 entries are added to tile indices as offsets.
        /// </summary>
        private void GetWormholePath(List<int> path, int tile, int wormholeExit)
        {
            var dirEntrance = Tile.GetDirectionNonAdjacent(tile, wormholeExit);
            path.Add(tile + Tile.dir8[(int) Tile.InvertDirection(dirEntrance)]);
            path.Add(tile);
            path.Add(wormholeExit);
            path.Add(wormholeExit + Tile.dir8[(int) dirEntrance]);
        }

        public override void Update()
        {
            base.Update();
            RenderTileHighlight();
        }
        
        /// <summary>
        /// The mesh is rebuilt only when dirty, but drawn every frame on layer 8, because
        /// Graphics.DrawMesh draws for a single frame only.
        /// </summary>
        private void RenderTileHighlight()
        {
            int centerX = MousePos.tileX;
            int centerY = MousePos.tileY;

            if (centerX != _oldX || centerY != _oldY)
            {
                _oldX = centerX;
                _oldY = centerY;
                _highlightDirty = true;
            }

            if (_highlightDirty)
            {
                UpdateHighlight(centerX, centerY);
                _highlightDirty = false;
            }
            
            Graphics.DrawMesh(highlightMesh, Vector3.zero, Quaternion.identity, highlightMaterial, 8);
        }

        /// <summary>
        /// Scans the square around the cursor and adds one quad for each tile that has no preview
        /// or reality network tile, holds a matching wormhole, and yields a valid path. The local
        /// pooled list shadows the path field, so the scan never overwrites the player's current
        /// path.
        /// </summary>
        private void UpdateHighlight(int centerX, int centerY)
        {
            List<int> path = ListPool<int>.Get();
            _highlightVertexData.Clear();
            _highlightIndexData.Clear();

            Vector3 max = Vector3.zero;
            Vector3 min = Vector3.zero;
            for (int dy = -highlightRange; dy <= highlightRange; dy++)
            {
                for (int dx = -highlightRange; dx <= highlightRange; dx++)
                {
                    int x = centerX + dx;
                    int y = centerY + dy;
                    if (!Tile.IsValid(x, y)) continue;

                    int tile = Tile.GetIndex(x, y);

                    if (network.previewLayer.At(tile) || network.realityLayer.At(tile))
                        continue;

                    int wormholeExit;
                    if (!IsSuitableLocationForWormhole(tile, out wormholeExit))
                        continue;

                    path.Clear();
                    GetWormholePath(path, tile, wormholeExit);
                    if (!ValidatePath(path)) 
                        continue;

                    // Samples terrain height at the four corners, raised by 0.01 so the quad sits
                    // just above the ground.
                    float height1 = 0.01f + World.Height.GetHeightFloat(x, y);
                    float height2 = 0.01f + World.Height.GetHeightFloat(x, y + 1);
                    float height3 = 0.01f + World.Height.GetHeightFloat(x + 1, y + 1);
                    float height4 = 0.01f + World.Height.GetHeightFloat(x + 1, y);

                    float localMin = Mathf.Min(height1, height2, height3, height4);
                    float localMax = Mathf.Max(height1, height2, height3, height4);

                    // Ore wormholes get a flat quad at the highest corner height; the variable
                    // holds the maximum, not an average.
                    if (wormholeType == WormholeType.ORE)
                    {
                        float avgHeight = localMax;
                        height4 = avgHeight;
                        height3 = avgHeight;
                        height2 = avgHeight;
                        height1 = avgHeight;
                    }

                    int vertexIndexOffset = _highlightVertexData.Count;

                    // The quad spans half a tile either side of the tile coordinate.
                    float x1 = (float)x - 0.5f;
                    float x2 = (float)x + 0.5f;
                    float y1 = (float)y - 0.5f;
                    float y2 = (float)y + 0.5f;

                    Vector3 v0 = new Vector3(x1, height1, y1);
                    Vector3 v1 = new Vector3(x1, height2, y2);
                    Vector3 v2 = new Vector3(x2, height3, y2);
                    Vector3 v3 = new Vector3(x2, height4, y1);

                    _highlightVertexData.Add(v0);
                    _highlightVertexData.Add(v1);
                    _highlightVertexData.Add(v2);
                    _highlightVertexData.Add(v3);

                    // Two triangles, 0-1-2 and 2-3-0, cover the quad.
                    _highlightIndexData.Add(vertexIndexOffset + 0);
                    _highlightIndexData.Add(vertexIndexOffset + 1);
                    _highlightIndexData.Add(vertexIndexOffset + 2);

                    _highlightIndexData.Add(vertexIndexOffset + 2);
                    _highlightIndexData.Add(vertexIndexOffset + 3);
                    _highlightIndexData.Add(vertexIndexOffset + 0);

                    // Because min and max start at zero, the bounds always include the world
                    // origin, and an empty scan gives zero-size bounds there.
                    min.x = Mathf.Min(min.x, x1);
                    min.y = Mathf.Min(min.y, localMin);
                    min.z = Mathf.Min(min.z, y1);
                    max.x = Mathf.Max(max.x, x2);
                    max.y = Mathf.Max(max.y, localMax);
                    max.z = Mathf.Max(max.z, y2);
                }
            }

            ListPool<int>.Return(path);

            // Clear(true) keeps the vertex layout, so the buffers are just refilled.
            highlightMesh.Clear(true);
            highlightMesh.SetVertices(_highlightVertexData);
            highlightMesh.SetTriangles(_highlightIndexData, 0);
            highlightMesh.bounds = new Bounds((min + max) / 2, max - min);
        }

        /// <summary>
        /// Shared by the preview and Finish so that the previewed path matches the built one in
        /// tier and direction.
        /// </summary>
        private void PlacePathAndSetTraversability(ConnectivityNetworkLayer layer)
        {
            ConnectivityUtils.PlacePath(layer, path, this.tier, false, Player.localPlayer);
            if (oneWay)
                layer.MakePathOneWay(path, Player.localPlayer);
            else
                layer.MakePathTwoWay(path, Player.localPlayer);
        }
    }
}
