/*
 * Runs a terrain editing tool as a state machine driven from UpdateInput. In PREVIEW a marker
 * follows the tile edge nearest the cursor; a press starts SELECTING, where dragging spans a
 * rectangle of edges, and the release either applies a flatten or enters RAISELOWER, where
 * vertical mouse travel sets a height offset that a click applies. Each frame in the last two
 * states, UpdateTerrformingOperationAndPreviews asks World.Terraforming for the affected edge
 * heights and regions, prices and validates them, keeps the last valid result, and draws
 * replacement region meshes, edge markers and a tooltip. Costs above notificationThreshold pause
 * input behind a confirmation popup whose answer applies or drops the stored change.
 * BuildingPreviewVisualizeTiles separately marks tagged topology tiles on a building preview with
 * cubes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{


    public class TerraformingEditMode : EditMode
    {
        [FormerlySerializedAs("sphereMesh")]
        public Mesh edgeSelectionMesh;

        [FormerlySerializedAs("sphereMaterial")]
        public Material edgeSelectionMaterial;

        [FormerlySerializedAs("previewMaterial")]
        public Material regionMaterial;

        public Material waterMaterial;
        public Material blockedMaterial;

        /// <summary>
        /// Uniform scale of each edge marker, used for both the hover marker and the selection
        /// markers.
        /// </summary>
        public float scale = 0.1f;
        /// <summary>
        /// Price of one height level of change on one edge, before the player's regional modifier.
        /// </summary>
        public double terraformCostPerHeightUnit = 100f;

        public Texture2D raiseLowerCursor;
        public Texture2D flattenCursor;
        public Stat terraformingStat;
        public AudioEvent terraformAudioEvent;

        /// <summary>
        /// Costs strictly above this go through confirmationPopup; at or below it the change is
        /// applied at once.
        /// </summary>
        public double notificationThreshold;
        public ConfirmationPopup confirmationPopup;

        [Header("Runtime")]
        public TerraformingMode mode;

        /// <summary>
        /// First and latest edge of the drag, null outside a selection; _startEdge stays fixed from
        /// the press while _endEdge follows the cursor.
        /// </summary>
        [SerializeField]
        private int? _startEdge = null;

        [SerializeField]
        private int? _endEdge = null;

        /// <summary>
        /// Values from the last processed frame, compared to decide whether the region meshes must
        /// be rebuilt.
        /// </summary>
        [SerializeField]
        private int? _prevStartEdge = null;

        [SerializeField]
        private int? _prevEndEdge = null;

        /// <summary>
        /// Result of the last validation; it gates applying and tints the markers red when false.
        /// </summary>
        [SerializeField]
        private bool validated = false;

        [SerializeField]
        private string validationFailReason;

        /// <summary>
        /// Computed by UpdateCost each frame before Validate, which checks it against the player's
        /// funds.
        /// </summary>
        [SerializeField]
        private double currentCost;

        /// <summary>
        /// Objects highlighted with blockedMaterial because they block the selection; their
        /// materials are restored and the list cleared before each new validation.
        /// </summary>
        private readonly List<GameObject> _blockingObjects = new List<GameObject>();
        private readonly ReplaceMaterialHelper _replaceMaterial = new ReplaceMaterialHelper();

        /// <summary>
        /// Bounds on the target height, set to the full int range by ResetState and narrowed by
        /// Validate when a height fails.
        /// </summary>
        private int _minValidHeight;
        private int _maxValidHeight;

        private static TerraformingEditMode _instance;

        /// <summary>
        /// Found in the scene on first access and cached.
        /// </summary>
        public static TerraformingEditMode instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<TerraformingEditMode>();

                return _instance;
            }
        }

        /// <summary>
        /// Edges inside the rectangle between the two ends, refilled every SELECTING frame and kept
        /// unchanged during RAISELOWER.
        /// </summary>
        private List<int> selectedEdges = new List<int>();
        /// <summary>
        /// Last valid per-edge target heights and regions, copied out of pooled containers so they
        /// outlive the frame and can be applied after the popup closes.
        /// </summary>
        private Dictionary<int, byte> _modifiedEdges = new Dictionary<int, byte>();
        private List<int> _modifiedRegions = new List<int>();

        private struct RegionPreview
        {
            public Mesh regionMesh;
            public Mesh waterMesh;

            public RegionPreview(Mesh regionMesh, Mesh waterMesh)
            {
                this.regionMesh = regionMesh;
                this.waterMesh = waterMesh;
            }
        }

        private TerraformingState state = TerraformingState.PREVIEW;

        /// <summary>
        /// Offset seen on the last processed frame, one input of the regenerate check.
        /// </summary>
        [SerializeField]
        private int prevHeightOffset;

        [SerializeField]
        private int heightOffset = 0;

        protected override bool ignorePointerOverUI
        {
            get
            {
                return true;
            }
        }

        [SerializeField]
        private string _terrainCollisionMask = "WorldPerfect";

        private int _terrainCollisionMaskIndex;

        protected override void Awake()
        {
            base.Awake();
            // GetMask returns a bitmask, not a layer index; it is used as the layer mask of the
            // raycast in UpdateRaiseLower.
            _terrainCollisionMaskIndex = LayerMask.GetMask(_terrainCollisionMask);
            // Subscribed once for the object's lifetime and removed again in OnDestroy.
            confirmationPopup.popupClosed += OnTerraformPopup;
        }

        public override void OnDestroy()
        {
            confirmationPopup.popupClosed -= OnTerraformPopup;
            base.OnDestroy();
        }

        public override void OnEnable()
        {
            // The cursor is picked from mode when the tool is enabled, so a mode change shows its
            // cursor on the next enable.
            customCursor = mode != TerraformingMode.FLATTEN ? raiseLowerCursor : flattenCursor;

            base.OnEnable();
            ResetState();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            ResetState();
            // Entering and leaving both start from a clean PREVIEW state; leaving also restores
            // the materials of highlighted blockers.
            ClearBlockedObjects();
        }

        protected override object GetGameAction()
        {
            return null;
        }
        private static readonly Direction[] edgeDirs = new Direction[]
        {
            Direction.SouthEast,
            Direction.NorthWest,
            Direction.SouthWest,
            Direction.NorthEast,
        };

        protected override void UpdateInput()
        {
            // All regions are shown again each frame; UpdateRegionPreview then hides only the
            // regions currently replaced by a preview mesh, so regions that drop out of the change
            // reappear.
            World.Visuals.SetAllRegionRenderVisibility(true);

            switch (state)
            {
                case TerraformingState.PREVIEW:
                    UpdateInputPreview();
                    break;

                case TerraformingState.SELECTING:
                    UpdateInputSelecting();
                    break;

                case TerraformingState.RAISELOWER:
                    UpdateRaiseLower();
                    break;
            }
        }

        private bool isPaused;

        private void UpdateInputPreview()
        {
            // The press pins both ends to the same edge, so the first selecting frame covers a
            // single edge.
            if (Input.GetMouseButtonDown(0))
            {
                state = TerraformingState.SELECTING;
                _startEdge = _endEdge = GetCurrentTileEdge();
            }
            else
            {
                var closest = GetCurrentTileEdge();
                var pos = TileEdge.GetWorldspace(closest);
                // Hover marker only; nothing is selected until the button goes down.
                Graphics.DrawMesh(edgeSelectionMesh, Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one * scale), edgeSelectionMaterial, gameObject.layer);
            }
        }

        private void UpdateInputSelecting()
        {
            // Skipped while the popup is open, so the pending selection stays where it was.
            if (!isPaused && (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)))
            {
                // The start edge is fixed on the press; only the end edge follows the cursor.
                if (!_startEdge.HasValue)
                    _startEdge = GetCurrentTileEdge();

                _endEdge = GetCurrentTileEdge();
            }

            selectedEdges.Clear();
            // The rectangle is rebuilt from the two ends every frame, even while paused.
            TileEdge.GetAllEdgesRect(_startEdge.Value, _endEdge.Value, selectedEdges, null);

            UpdateTerrformingOperationAndPreviews();

            // Finish?
            if (Input.GetMouseButtonUp(0))
            {
                // An invalid release discards the whole selection instead of applying it or
                // entering the height stage.
                if (!validated)
                {
                    ResetState();
                    return;
                }

                if (mode == TerraformingMode.FLATTEN)
                {
                    Terraform();
                }
                else
                {
                    StartRaiseLower();
                }
            }
        }

        private void StartRaiseLower()
        {
            // The pointer position at release is the reference point for measuring vertical drag.
            raiseLowerStartPos = InputManager.pointerPosition;
            state = TerraformingState.RAISELOWER;
            prevHeightOffset = 0;
            heightOffset = 0;
        }

        private Vector3 raiseLowerStartPos;

        private void UpdateRaiseLower()
        {
            // The start point is cast onto the terrain layers; on a miss heightOffset keeps its
            // previous value.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(raiseLowerStartPos), out var hit, float.PositiveInfinity, _terrainCollisionMaskIndex))
            {
                var distance = hit.distance;
                var worldSpaceY = hit.point.y;

                var ray = Camera.main.ScreenPointToRay(GetMousePosition());
                var currMousePoint = ray.GetPoint(distance);
                var currMouseSpaceY = currMousePoint.y;

                // The current mouse ray is sampled at the terrain hit's distance, and the world
                // height difference is divided by levelHeight and truncated toward zero: with a
                // level height of 0.5, a rise of 1.3 gives 2 and a drop of 1.3 gives -2.
                heightOffset = (int)((currMouseSpaceY - worldSpaceY) / World.Height.levelHeight);
            }

            UpdateTerrformingOperationAndPreviews();

            // Unlike selecting, applying here needs a fresh click, and only after a passing
            // validation.
            if (validated && Input.GetMouseButtonDown(0) && isPaused == false)
                Terraform();
        }

        private void UpdateTerrformingOperationAndPreviews()
        {
            var modifiedEdges = DictionaryPool<int, byte>.Get();
            var modifiedRegions = ListPool<int>.Get();
            var height = GetHeightLevel();
            // FLATTEN targets the start edge's current height and OFFSET the drag offset; either
            // is clamped to the bounds Validate has narrowed.
            height = Mathf.Clamp(height, _minValidHeight, _maxValidHeight);

            // On failure the stored edges, previews and markers are left untouched, so the last
            // valid preview stays on screen while the tooltip shows the generic reason.
            if (!World.Terraforming.PrepareTerraformingOperation(selectedEdges, height, mode, modifiedEdges, modifiedRegions))
            {
                validated = false;
                validationFailReason = LocalizedTextTable.instance.cannotTerraform;
            }
            else
            {
                // Highlights from the previous frame are restored first so Validate collects only
                // this frame's blockers.
                ClearBlockedObjects();
                // Must run before Validate, which tests affordability against currentCost.
                UpdateCost(modifiedEdges);
                validated = Validate(out validationFailReason, modifiedEdges, height);

                if (validated)
                {
                    // Only a valid result replaces the stored change; an invalid one leaves the
                    // last valid edges and regions in the preview.
                    _modifiedEdges.Clear();
                    _modifiedRegions.Clear();

                    foreach (var region in modifiedRegions)
                        _modifiedRegions.Add(region);
                    foreach (var modifiedEdge in modifiedEdges)
                        _modifiedEdges.Add(modifiedEdge.Key, modifiedEdge.Value);
                }

                // Meshes are rebuilt on the first frame, when either end edge moves, or when the
                // offset changes; otherwise the cached meshes are drawn again.
                bool regenerate = _prevStartEdge == null
                    || _prevEndEdge == null
                    || _startEdge.Value != _prevStartEdge.Value
                    || _endEdge.Value != _prevEndEdge.Value
                    || prevHeightOffset != heightOffset;

                UpdateRegionPreview(regenerate);

                foreach (var go in _blockingObjects)
                    _replaceMaterial.ReplaceMaterial(go, blockedMaterial);

                _prevStartEdge = _startEdge;
                _prevEndEdge = _endEdge;
                prevHeightOffset = heightOffset;
                RenderSelection();
            }

            UpdateTooltip();
            // The pooled containers are returned here, which is why their contents were copied
            // into the fields.
            DictionaryPool<int, byte>.Return(modifiedEdges);
            ListPool<int>.Return(modifiedRegions);
        }

        private void OnTerraformPopup(bool terraform)
        {
            // Only a confirmation applies the stored change, at the cost computed before the
            // pause; either answer resets the tool and resumes input.
            if (terraform)
            {
                TerraformImmediate(_modifiedEdges, currentCost);
            }

            ResetState();
            isPaused = false;
        }

        private void Terraform()
        {
            // Above the threshold input is paused and the popup opens at the edge under the cursor
            // with the cost truncated to int; the change is applied later from OnTerraformPopup.
            if (currentCost > notificationThreshold)
            {
                isPaused = true;
                confirmationPopup.targetPosition = TileEdge.GetWorldspace(GetCurrentTileEdge());
                confirmationPopup.refundedAmount = (int)currentCost;
                confirmationPopup.visible = true;
            }
            else
            {
                TerraformImmediate(_modifiedEdges, currentCost);
            }
        }

        private void TerraformImmediate(Dictionary<int, byte> modifiedEdges, double cost)
        {
            World.Terraforming.Terraform(modifiedEdges);
            // The cost moves from the local player's money agent to the State agent under the
            // construction category.
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.localPlayer.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(), cost, ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory);
            terraformingStat.SetValue(1, true, true);

            // Resets before the sound plays, so the next selection starts in PREVIEW.
            ResetState();

            if (terraformAudioEvent)
            {
                SoundManager.Instance.PlayOneShot(terraformAudioEvent, null, GameOptions.soundEffectsValue, 0);
            }
        }

        private void UpdateCost(Dictionary<int, byte> edges)
        {
            var regionManager = ManagerBehaviour<RegionManager>.instance;
            currentCost = 0;
            int edge;
            byte newHeight;
            byte origHeight;
            // Each edge costs its absolute height change times terraformCostPerHeightUnit times
            // the player's modifier for its region: an edge raised from 3 to 5 at the default 100
            // with modifier 1 adds 200. Edges whose coordinates are not a valid tile add nothing.
            foreach (var edgeHeight in edges)
            {
                edge = edgeHeight.Key;
                newHeight = edgeHeight.Value;
                origHeight = World.Height.GetHeight(edge);
                TileEdge.GetCoordinates(edge, out var x, out var y);
                var index = Tile.GetIndex(x, y);

                if (Tile.IsValid(index))
                {
                    var region = regionManager.GetRegionByTile(index);
                    var diff = Mathf.Abs(origHeight - newHeight);
                    currentCost += diff * terraformCostPerHeightUnit * Player.localPlayer.modifiers.GetTerraformingCostModifier(region);
                }
            }
        }

        /// <summary>
        /// Returns false with a localized reason; checks run in the order blocked tile, missing
        /// permit, unaffordable cost, and the reason comes from whichever check failed last.
        /// </summary>
        private bool Validate(out string reason, Dictionary<int, byte> _modifiedEdges, int height)
        {
            reason = null;
            var affectedTiles = HashSetPool<int>.Get();

            // The set gathers the tiles of every modified edge, each tile once.
            foreach (var modifiedEdge in _modifiedEdges)
                TileEdge.GetTilesOnEdge(modifiedEdge.Key, affectedTiles);

            var target_city_has_fund = true;

            foreach (var tile in affectedTiles)
            {
                // Blocked tiles are still checked after a failure so every blocking object gets
                // highlighted; only the permit check is skipped once a failure is recorded.
                if (World.Block.IsBlocked(tile, BlockReason.CantTerraform))
                {
                    reason = LocalizedTextTable.instance.terraformingBlocked;
                    target_city_has_fund = false;
                    CollectBlockingObject(tile);
                }


                if (!target_city_has_fund)
                    continue;

                if (!ManagerBehaviour<PermitManager>.instance.CanTerraformAt(Player.localPlayer, tile))
                {
                    reason = LocalizedTextTable.instance.missingPermit;
                    target_city_has_fund = false;
                }
            }

            HashSetPool<int>.Return(affectedTiles);

            if (target_city_has_fund)
            {
                var bankruptcy = ManagerBehaviour<ScenarioManager>.instance.scenarioParameters?.bankruptcy;
                // Affordability is checked unless the scenario sets bankruptcy to false; a missing
                // scenario or parameter counts as enabled.
                if ((bankruptcy == null || bankruptcy == true) &&
                    !Player.localPlayer.Get<IMoneyAgent>().CanPayWithoutGoingNegative(currentCost))
                {
                    reason = LocalizedTextTable.instance.cannotAfford;
                    target_city_has_fund = false;
                }
            }

            if (!target_city_has_fund)
            {
                // A failing height becomes a bound for later frames: a positive height caps the
                // maximum, zero or a negative height sets the minimum, until ResetState widens
                // them again.
                if (height > 0)
                    _maxValidHeight = height;
                else
                    _minValidHeight = height;
            }

            return target_city_has_fund;
        }

        /// <summary>
        /// Pooled per-region height buffers of fixed length, filled and returned within one rebuild
        /// in UpdateRegionPreview.
        /// </summary>
        private ObjectPool<byte[]> regionalHeightsArrayPool = new ObjectPool<byte[]>(() => new byte[1089], null, null);

        /// <summary>
        /// Allocated on the first preview and reused as the biome buffer for every region.
        /// </summary>
        private Biome[] regionalBiomeArray;

        /// <summary>
        /// One mesh pair per entry of _modifiedRegions, in the same order, drawn in place of the
        /// live regions.
        /// </summary>
        private List<RegionPreview> previews = new List<RegionPreview>();

        private void ClearBlockedObjects()
        {
            _replaceMaterial.RestoreAll();
            _blockingObjects.Clear();
        }

        private void CollectBlockingObject(int tile)
        {
            // The block flags pick the source in order: building, resource node, then road or rail
            // visualization; if none matches, an error is logged and nothing is highlighted.
            var reason = World.instance.block.blocked[tile];
            if ((reason & BlockReason.Building) != 0)
            {
                _blockingObjects.Add(ManagerBehaviour<BuildingManager>.instance.GetBuilding(tile).gameObject);
                return;
            }

            if ((reason & BlockReason.ResourceNode) != 0)
            {
                _blockingObjects.Add(World.instance.resourceNodes.resourceNodes[tile].gameObject);
                return;
            }

            GameObject vizGo = null;

            if (ConnectivityNetworks.Road.realityLayer.At(tile, false))
            {
                vizGo = ConnectivityNetworks.Road.realityLayer.viz.GetVisualization(tile);
            }
            else if (ConnectivityNetworks.Rail.realityLayer.At(tile, false))
            {
                vizGo = ConnectivityNetworks.Rail.realityLayer.viz.GetVisualization(tile);
            }
            if (vizGo) 
            {
                _blockingObjects.Add(vizGo);
                return;
            }

            Debug.LogError($"Cannot find blocking object at {tile}.");
        }

        private int GetHeightLevel()
        {
            var height = 0;

            switch (mode)
            {
                case TerraformingMode.FLATTEN:
                    height = World.Height.GetHeight(_startEdge.Value);
                    break;

                case TerraformingMode.OFFSET:
                    height = heightOffset;
                    break;
            }

            return height;
        }

        private float GetWorldspaceHeightAt(int edge)
        {
            // Uses the pending height for a modified edge and the current height otherwise, so
            // markers sit on the previewed surface.
            if (!_modifiedEdges.TryGetValue(edge, out var tileHeight))
                tileHeight = World.Height.GetHeight(edge);

            return tileHeight * World.Height.levelHeight;
        }

        private void RenderSelection()
        {
            if (selectedEdges == null || selectedEdges.Count == 0)
                return;

            var propertyBlock = new MaterialPropertyBlock();

            // Invalid selections tint every marker red through the property block.
            if (!validated)
                propertyBlock.SetColor("_Color", Color.red);

            var matrices = ListPool<Matrix4x4>.Get();

            for (var i = 0; i < selectedEdges.Count; i++)
            {
                var pos = TileEdge.GetWorldspace(selectedEdges[i]);
                pos.y = GetWorldspaceHeightAt(selectedEdges[i]);
                matrices.Add(Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one * scale));

                // DrawMeshInstanced accepts at most 1023 instances per call, so full batches are
                // flushed inside the loop and the remainder after it.
                if (matrices.Count >= 1023)
                    _FlushSelectionRenderBuffer(matrices, propertyBlock);
            }

            _FlushSelectionRenderBuffer(matrices, propertyBlock);
            ListPool<Matrix4x4>.Return(matrices);
        }

        private void _FlushSelectionRenderBuffer(List<Matrix4x4> matrices, MaterialPropertyBlock propertyBlock)
        {
            Graphics.DrawMeshInstanced(edgeSelectionMesh, 0, edgeSelectionMaterial, matrices, propertyBlock);
            // Clearing lets the same list collect the next batch.
            matrices.Clear();
        }

        private void UpdateRegionPreview(bool regenerate)
        {
            if (ReferenceEquals(regionalBiomeArray, null))
                regionalBiomeArray = new Biome[1089];

            // A region count that no longer matches also forces a rebuild, keeping previews
            // aligned by index with _modifiedRegions.
            if (regenerate || previews.Count != _modifiedRegions.Count)
            {
                for (int i = 0; i < previews.Count; i++)
                {
                    var preview = previews[i];
                    // Meshes are destroyed explicitly because clearing the list does not free
                    // them.
                    Destroy(preview.regionMesh);
                    preview = previews[i];
                    Destroy(preview.waterMesh);
                }
                previews.Clear();

                var heightOverrides = DictionaryPool<int, byte[]>.Get();
                var allocatedBuffers = ListPool<int>.Get();

                int x, y;

                for (int i = 0; i < _modifiedRegions.Count; i++)
                {
                    var regionId = _modifiedRegions[i];
                    Tile.GetRegionCoordinates(regionId, out x, out y);
                    // Each region gets a pooled buffer filled with its current heights; these are
                    // passed with the stored edges to TerraformPreview before any mesh is built.
                    var array = regionalHeightsArrayPool.Get();
                    World.Height.GetRegionHeights(x, y, array);
                    heightOverrides.Add(regionId, array);
                }

                World.Terraforming.TerraformPreview(heightOverrides, _modifiedEdges);

                for (int i = 0; i < _modifiedRegions.Count; i++)
                {
                    var regionId = _modifiedRegions[i];
                    Tile.GetRegionCoordinates(regionId, out x, out y);
                    // The land mesh is built with no water level and the water mesh with
                    // World.Water.waterLevel, both from the same heights and the biomes just
                    // written into regionalBiomeArray.
                    var regionMesh = World.Visuals.meshGenerator.Create(heightOverrides[regionId], World.Biomes.GetRegionBiomes(x, y, regionalBiomeArray), allocatedBuffers, float.NaN);
                    regionalHeightsArrayPool.Return(heightOverrides[regionId]);
                    var waterMesh = World.Visuals.meshGenerator.Create(heightOverrides[regionId], regionalBiomeArray, allocatedBuffers, World.Water.waterLevel, true);
                    previews.Add(new RegionPreview(regionMesh, waterMesh));
                }

                ListPool<int>.Return(allocatedBuffers);
                DictionaryPool<int, byte[]>.Return(heightOverrides);
            }

            for (int i = 0; i < _modifiedRegions.Count; i++)
            {
                var preview = previews[i];
                var regionId = _modifiedRegions[i];
                Tile.GetRegionCoordinates(regionId, out var x, out var y);
                // The live region is hidden and the preview drawn at an origin derived from the
                // region coordinates, every frame, because DrawMesh lasts a single frame.
                World.Visuals.SetRegionRenderVisibility(x, y, false);
                var pos = new Vector3(x * 32 - 0.5f, 0, y * 32 - 0.5f);
                Graphics.DrawMesh(preview.regionMesh, Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one), regionMaterial, 8);
                Graphics.DrawMesh(preview.waterMesh, Matrix4x4.TRS(pos, Quaternion.identity, Vector3.one), waterMaterial, 8);
            }
        }

        private void UpdateTooltip()
        {
            if (!validated)
            {
                SimpleTooltip.OpenTooltip(validationFailReason, RectTransformMouseTrack.instance.transform, default(Vector3));
            }
            else if (_startEdge != null && _endEdge != null)
            {
                TileEdge.GetCoordinates(_startEdge.Value, out var startX, out var startY);
                TileEdge.GetCoordinates(_endEdge.Value, out var endX, out var endY);
                // Sizes come from edge coordinate differences: a start at (2, 3) and an end at (7,
                // 5) show as 5 x 2, then the height level and the cost without decimals.
                var width = Mathf.Abs(startX - endX);
                var length = Mathf.Abs(startY - endY);
                SimpleTooltip.OpenTooltip($"{width} x {length} x {GetHeightLevel()} - ${currentCost:N0}", RectTransformMouseTrack.instance.transform, default(Vector3));
            }
        }

        private void ResetState()
        {
            state = TerraformingState.PREVIEW;
            _startEdge = _endEdge = _prevStartEdge = _prevEndEdge = null;
            selectedEdges.Clear();
            prevHeightOffset = 0;
            heightOffset = 0;
            _modifiedEdges.Clear();
            _modifiedRegions.Clear();
            // The full int range makes the height clamp a no-op until a validation fails.
            _minValidHeight = int.MinValue;
            _maxValidHeight = int.MaxValue;
            World.Visuals.SetAllRegionRenderVisibility(true);
            SimpleTooltip.CloseTooltip();
        }

        /// <summary>
        /// Last pointer position read while not paused; it is returned unchanged while the popup is
        /// open, so drags freeze.
        /// </summary>
        private Vector3 lastMousePos;

        protected override void _Update()
        {
        }

        private int GetCurrentTileEdge()
        {
            var ray = Camera.main.ScreenPointToRay(GetMousePosition());
            // The cursor tile is clamped to leave out the outermost tile on each side of the world
            // before its edges are gathered.
            var clampedMouse_x = Mathf.Clamp(MousePos.tileX, 1, World.Size - 2);
            var clampedMouse_y = Mathf.Clamp(MousePos.tileY, 1, World.Size - 2);
            var movedTileEdges = ListPool<int>.Get();

            TileEdge.GetTileEdges(Tile.GetIndex(clampedMouse_x, clampedMouse_y), movedTileEdges);
            var closest = -1;
            var closestSqrDistance = float.MaxValue;

            for (var dir = 0; dir < movedTileEdges.Count; dir++)
            {
                var pos = TileEdge.GetWorldspace(movedTileEdges[dir]);
                // With the ray's unit direction, this squared cross product is the squared
                // distance from the edge point to the ray's line, so the edge visually closest to
                // the cursor wins.
                var currSqrDistance = Vector3.Cross(ray.direction, pos - ray.origin).sqrMagnitude;

                if (closestSqrDistance > currSqrDistance)
                {
                    closest = dir;
                    closestSqrDistance = currSqrDistance;
                }
            }

            var result = movedTileEdges[closest];
            ListPool<int>.Return(movedTileEdges);
            return result;
        }

        private Vector3 GetMousePosition()
        {
            if (isPaused)
                return lastMousePos;

            return lastMousePos = InputManager.pointerPosition;
        }

        private enum TerraformingState
        {
            PREVIEW,
            SELECTING,
            RAISELOWER,
            PAUSED
        }
    }


    public class BuildingPreviewVisualizeTiles : BuildingBehaviour
    {
        public string targetTag;
        public Material material;
        public Vector3 cubeScale;
        public Vector3 cubeOffset;

        public override bool removeOnPreview
        {
            get
            {
                return false;
            }
        }   
        
        /// <summary>
        /// Adds one cube per matching tag on each tile of the prefab's topology, comparing to
        /// targetTag without regard to case; an empty targetTag adds nothing, and a tag listed
        /// twice on one tile gives two cubes.
        /// </summary>
        public override void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
        {
            if (string.IsNullOrEmpty(targetTag))
                return;

            var topology = prefab.GetComponent<BuildingTopology>();

            foreach (var tile in topology.affectedTiles)
            {
                foreach (var tag in tile.tags)
                {
                    if (string.Compare(tag, targetTag, StringComparison.OrdinalIgnoreCase) != 0)
                        continue;

                    var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    cube.transform.parent = this.transform; 
                    cube.transform.rotation = Quaternion.identity;
                    // Position is set in world space, not relative to this object, from the tile
                    // offset on the X and Z axes plus cubeOffset.
                    cube.transform.position = new Vector3(tile.offset.x, 0, tile.offset.y) + cubeOffset;
                    cube.transform.localScale = cubeScale;
                    cube.GetComponent<Renderer>().sharedMaterial = material;
                }
            }
        }
    }
}
