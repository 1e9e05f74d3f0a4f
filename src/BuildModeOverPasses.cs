/*
 * Lets the player build an overpass by dragging. While the left button is held outside the UI, the
 * press tile becomes the start and the cursor tile, snapped to the start's row or column, becomes
 * the end. TryGeneratePath turns these into a four-tile path (ground start, first span tile, last
 * span tile, ground end), which is drawn on the preview layer. Releasing the button makes
 * IsBuildingRequested true, and Finish then charges the cost and writes the path to the reality
 * layer. PrepareAndStartMode must set the network, tier, direction and cached modules first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildModeOverPasses : BuildMode
    {
        /// <summary>
        /// Set only by PrepareAndStartMode.
        /// </summary>
        public ConnectivityNetwork network { get; private set; }
        public int tier { get; private set; }
        public bool oneWay { get; private set; }
        public Color errorColor = Color.red;
        
        private static BuildModeOverPasses _instance;

        public static BuildModeOverPasses instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<BuildModeOverPasses>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The current path: four tiles when a path was generated, otherwise empty.
        /// </summary>
        private List<int> _tiles = new List<int>();
        private TierModule _tierPreview;
        private TierModule _tierReality;
        private TunnelBridgeModule _tunnelBridgeReality;
        /// <summary>
        /// Left mouse button held and not over UI, as sampled in the latest UpdateInput.
        /// </summary>
        private bool _pointerDown;
        /// <summary>
        /// -1 means unset; it is reset when the drag ends or the mode is disabled.
        /// </summary>
        private int _startTile;
        private int _endTile;

        protected override string billDescription { get { return string.Empty; } }

        /// <summary>
        /// Water under the snapped end tile stops a path from being generated.
        /// </summary>
        private bool endTileBlocked => World.Block.IsBlocked(_endTile, BlockReason.CantBuildNetworkOnWater);

        public void PrepareAndStartMode(ConnectivityNetwork network, int tier, bool oneWay)
        {
            // Stops a running session before the fields it depends on change.
            StopModeIfRunning();

            this.network = network;
            this.tier = tier;
            this.oneWay = oneWay;
            _tierPreview = this.network.previewLayer.GetModule<TierModule>();
            _tierReality = this.network.realityLayer.GetModule<TierModule>();
            _tunnelBridgeReality = this.network.realityLayer.GetModule<TunnelBridgeModule>();
            StartMode();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            ClearPreviews();
            if (network != null && network.previewLayer != null)
                network.previewLayer.viz.ResetColorOverride();
            _startTile = _endTile = -1;
        }

        protected override void Finish()
        {
            // PrePlay runs before placement and Play after it. Money is sent only for a positive
            // cost, and the previews are cleared before the reality layer is written.
            ManagerBehaviour<AudioManager>.instance?.PrePlayConnectivityNetworkClip(network, _tiles, tier, oneWay);
            var actualCost = GetBuildCost();
            if (actualCost > 0)
                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.localPlayer.money, State.instance.money, actualCost, ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory, World.Pos(_tiles[_tiles.Count - 1]));
            ClearPreviews();
            PlacePathAndSetTraversability(this.network.realityLayer);
            ManagerBehaviour<AudioManager>.instance?.PlayConnectivityNetworkClip(network, _tiles, tier, oneWay);
            GameActionPerformedEvent actionPerformedEvent = new GameActionPerformedEvent(new PathPlacedGameAction(_tiles), Player.localPlayer);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent<GameActionPerformedEvent>(actionPerformedEvent);
        }

        protected override void UpdateTooltipMessage(double buildCost)
        {
            var startCoordinates = Tile.GetCoordinates(_startTile);
            var endCoordinates = Tile.GetCoordinates(_endTile);
            // The length is measured between the start and end coordinates; because the end is
            // snapped to an axis, it equals the tile distance along that axis.
            string message = string.Format(LocalizedTextTable.instance.placingPath, (startCoordinates - endCoordinates).length, Currency.ToString(buildCost));
            UpdateTooltip(message);
        }

        /// <summary>
        /// Without a tier module the raw path cost is used. With one, the bridge share is split
        /// off. The rest is scaled by the tier and network tech multipliers, the bridge share by
        /// the tier and wormhole multipliers, and then the upgrade cost is added. For example, a
        /// cost of 100 with bridge share 60 and factors 2, 0.5 and 0.75 gives 40 + 90 = 130 before
        /// the upgrade cost. The total is clamped at 0.
        /// </summary>
        protected override double GetBuildCost()
        {
            if (_tiles == null || _tiles.Count == 0)
                return 0;

            var realityCost = network.realityLayer.GetPathCost(_tiles);
            if (_tierReality != null)
            {
                double bridgeCost = 0;
                if (_tunnelBridgeReality != null)
                {
                    bridgeCost = _tunnelBridgeReality.GetPathCost(_tiles);
                    realityCost -= bridgeCost;
                }

                realityCost *= _tierReality.GetCostMultiplier(tier) * Player.localPlayer.techTreeLogistics.GetNetworkCostMultiplier(network, tier);

                if (_tunnelBridgeReality != null)
                    realityCost += bridgeCost * _tierReality.GetCostMultiplier(tier) * Player.localPlayer.techTreeLogistics.GetWormholeCostMultiplier();

                realityCost += _tierReality.GetUpdateCost(_tiles, tier);
            }
            realityCost = System.Math.Max(realityCost, 0);
            return realityCost;
        }

        protected override void _Update()
        {
            base._Update();
            // Once the button is released, the start, end, path, previews and tooltip are all
            // reset.
            if (!_pointerDown)
            {
                _startTile = _endTile = -1;
                _tiles.Clear();
                ClearPreviews();
                SimpleTooltip.CloseTooltip();
            }
        }

        protected override void UpdateInput()
        {
            // The preview is wiped every frame and redrawn only when a path is generated below.
            ClearPreviews();

            _pointerDown = UnityEngine.Input.GetMouseButton(0) && !Utils.IsPointerOverUI();

            if (_startTile == -1)
            {
                if (_pointerDown)
                {
                    _startTile = MousePos.tileIndex;
                }
            }
            else
            {
                if (Tile.IsValid(MousePos.tileIndex))
                {
                    var startCoordinates = Tile.GetCoordinatesVector(_startTile);
                    var endCoordinates = Tile.GetCoordinatesVector(MousePos.tileIndex);
                    var dist = startCoordinates - Tile.GetCoordinatesVector(MousePos.tileIndex);
                    // Snaps to the axis with the larger offset. For example, start (10,10) and
                    // cursor (15,12) give dist (-5,-2), so the end is (15,10); ties go horizontal.
                    // The end keeps its last value while the cursor tile is invalid.
                    endCoordinates = Mathf.Abs(dist.x) >= Mathf.Abs(dist.y) ? new Vector2Int(endCoordinates.x, startCoordinates.y) : new Vector2Int(startCoordinates.x, endCoordinates.y);
                    _endTile = Tile.GetIndex(endCoordinates);
                }
            }

            if (_startTile != -1 && _endTile != -1 && _pointerDown)
            {
                _tiles.Clear();
                if (!endTileBlocked && TryGeneratePath(_startTile, _endTile, _tiles))
                {
                    PlacePathAndSetTraversability(network.previewLayer);
                    if (_tierPreview != null)
                        _tierPreview.SetTierPath(_tiles, (byte) tier, null);
                }
            }
        }

        /// <summary>
        /// The start and end are ground tiles, and the span runs from one step inside each. A drag
        /// east from (10,5) to (14,5) spans (11,5) to (13,5). If both ends lie on the same existing
        /// bridge, the path is realigned to that bridge's end tiles, keeping the drag's direction.
        /// Otherwise, OverpassManager must allow the span.
        /// </summary>
        private bool TryGeneratePath(int startTile, int endTile, List<int> tiles)
        {
            if (startTile == -1 || endTile == -1 || startTile == endTile)
                return false;

            var direction = Tile.GetDirectionNonAdjacent(startTile, endTile);
            
            int newStart = Tile.Move(startTile, (int)direction);
            int newEnd = Tile.Move(endTile, (int)Tile.InvertDirection(direction));
            if (_tunnelBridgeReality.TryGetBridgeBySegment(startTile, out var bridgeStart) &&
                _tunnelBridgeReality.TryGetBridgeBySegment(endTile, out var bridgeEnd) &&
                bridgeStart == bridgeEnd)
            {
                direction = Tile.GetDirectionNonAdjacent(bridgeStart.x, bridgeStart.y);
                if (direction == Tile.GetDirectionNonAdjacent(startTile, endTile))
                {
                    newStart = bridgeStart.x;
                    startTile = Tile.Move(newStart, (int) Tile.InvertDirection(direction));
                    newEnd = bridgeStart.y;
                    endTile = Tile.Move(newEnd, (int) direction);
                }
                else
                {
                    newStart = bridgeStart.y;
                    startTile = Tile.Move(newStart, (int) direction);
                    newEnd = bridgeStart.x;
                    endTile = Tile.Move(newEnd, (int) Tile.InvertDirection(direction));
                }
            }
            else if (!ManagerBehaviour<OverpassManager>.instance.CanBuildOverpass(newStart, newEnd))
                return false;

            tiles.Clear();
            tiles.Add(startTile);
            tiles.Add(newStart);
            tiles.Add(newEnd);
            tiles.Add(endTile);
            return true;
        }

        protected override bool IsBuildingRequested()
        {
            // A build is requested once the button is released with both ends set.
            return _startTile != -1 && _endTile != -1 && !_pointerDown;
        }

        private void ClearPreviews()
        {
            if (network != null && network.previewLayer != null)
            {
                network.previewLayer.RemoveAllTiles();
            }
        }

        protected override void UpdatePreview(bool valid)
        {
            if (valid)
                network.previewLayer.viz.ResetColorOverride();
            else
                network.previewLayer.viz.SetColorOverride(errorColor);
        }

        /// <summary>
        /// A path whose entrance already has a bridge leading to this exact exit passes
        /// immediately, before every later check including the tutorial check. After that, the
        /// checks are: occupied span ends, crossing any network's bridge, blocked tiles under the
        /// span, the tutorial, placement, and regional requirements. The tutorial check fails with
        /// an empty message.
        /// </summary>
        protected override bool Validate(out string str)
        {
            str = string.Empty;
            if (_tiles == null || _tiles.Count == 0)
                return false;

            // With four tiles these are indices 1 and 2, the span's end tiles.
            var entrance = _tiles[1];
            var exit = _tiles[_tiles.Count - 2];

            if (_tunnelBridgeReality.TryGetBridgeExit(entrance, out var bridgeEntrance))
            {
                if (bridgeEntrance == exit)
                    return true;
            }

            var realityStartTile = _tiles[0];
            var realityEndTile = _tiles[_tiles.Count - 1];
            if (network.realityLayer.At(entrance) || network.realityLayer.At(exit))
            {
                str = BuildModeConnectivityNetwork.instance.GetGenericError(realityStartTile, realityEndTile);
                return false;
            }

            foreach (var connectivityNetwork in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
            {
                var bridgeModule = connectivityNetwork.realityLayer.GetModule<TunnelBridgeModule>();
                if (bridgeModule != null)
                {
                    if (bridgeModule.IntersectsAnyBridge(entrance, exit))
                    {
                        str = BuildModeConnectivityNetwork.instance.GetGenericError(realityStartTile, realityEndTile);
                        return false;
                    }
                }
            }

            var intermediateTiles = ListPool<int>.Get();
            // Every tile the span passes over must be free of buildings and resources; the networks
            // that it crosses (the OverpassManager's check) may lie under it. The pooled list is
            // returned on every exit path.
            PathHelper.GetTilesInbetweenWormhole(entrance, exit, false, intermediateTiles);
            for (int i = 0; i < intermediateTiles.Count; i++)
            {
                if (World.Block.IsBlocked(intermediateTiles[i], BlockReason.Building | BlockReason.ResourceNode))
                {
                    str = LocalizedTextTable.instance.cannotBuildHereError;
                    ListPool<int>.Return(intermediateTiles);
                    return false;
                }
            }
            ListPool<int>.Return(intermediateTiles);

            if (ManagerBehaviour<TutorialManager>.instance != null && !ManagerBehaviour<TutorialManager>.instance.CanPlacePath(_tiles))
                return false;

            if (!this.network.realityLayer.ValidatePathPlacement(_tiles, out str))
                return false;

            if (!BuildModeConnectivityNetwork.instance.CheckConnectivityNetworkRegionalRequirements(this.network, _tiles, out str))
                return false;

            return true;
        }

        /// <summary>
        /// Shared by the preview and Finish so that the previewed and built paths match in tier and
        /// direction.
        /// </summary>
        private void PlacePathAndSetTraversability(ConnectivityNetworkLayer layer)
        {
            ConnectivityUtils.PlacePath(layer, _tiles, this.tier, false, Player.localPlayer);
            if (oneWay)
                layer.MakePathOneWay(_tiles, Player.localPlayer);
            else
                layer.MakePathTwoWay(_tiles, Player.localPlayer);
        }
    }
}
