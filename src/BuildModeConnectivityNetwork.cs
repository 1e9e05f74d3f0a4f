/*
 * Build mode for dragging a path of a ConnectivityNetwork: PrepareAndStartMode stores the network,
 * tier and one-way flag, caches the layers' modules and builds a pathfinder whose cost and
 * extra-connection callbacks are methods of this class. While the left button is held, UpdateInput
 * fixes the start tile, repaths to the tile under the cursor and draws the result on the preview
 * layer. Releasing makes IsBuildingRequested true, so the base loop validates and prices the path,
 * and Finish charges the player, places the path on the reality layer and dispatches a
 * PathPlacedGameAction. Update does nothing until a network with both layers is set, and OnDisable
 * clears that state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    public class BuildModeConnectivityNetwork : BuildMode
    {
        /// <summary>
        /// -1 means unset; startTile is fixed when a drag begins, and endTile follows the tile
        /// under the cursor.
        /// </summary>
        [Header("Debug")]
        public int startTile = -1;

        public int endTile = -1;
        
        private static BuildModeConnectivityNetwork _instance;
        
        public static BuildModeConnectivityNetwork instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<BuildModeConnectivityNetwork>();
                }

                return _instance;
            }
        }

        public ConnectivityNetwork network;

        /// <summary>
        /// Read anew from the local player on every access.
        /// </summary>
        private ITechTreeLogistics techTreeLogistics
        {
            get { return Player.localPlayer.Get<ITechTreeLogistics>(); }
        }

        protected override string billDescription
        {
            get { return "Built " + network.networkName + " network tiles"; }
        }

        public void Prepare(ConnectivityNetwork network, int tier, bool oneWay)
        {
            // Returns without changing any field.
            if (!network || !network.realityLayer)
            {
                return;
            }

            this.tier = tier;
            this.network = network;
            this.oneWay = oneWay;
            GetNetworkComponents(out tierComponentReality, out tierComponentPreview, out tunnelBridgeReality);

            // Make Instances
            pathfinderGraphWrap = new WorldJITPathfinderGraph(GetBuildPathfinderCost,
                GetBuildPathfinderAdditionalConnections, this.network.realityLayer.adjacentDirsI);
            
            PathfinderArguments args = this.network.realityLayer.buildPathfinder.standardArguments.Clone();

            _currentAdditionalCostOptions = null;
            // The network name is matched without regard to case and the first match wins; without
            // a match, no turn penalty is added.
            foreach (AdditionalCostOptions options in additionalCost)
            {
                if (string.Equals(this.network.networkName, options.network.networkName, StringComparison.OrdinalIgnoreCase))
                {
                    _currentAdditionalCostOptions = options;
                    break;
                }
            }

            if (_currentAdditionalCostOptions != null)
            {
                args.additionalCostFnc = GetBuildPathfinderAdditionalCost;
            }
            
            pathfinderWrap =
                new PathfinderInstance(this.network.realityLayer.buildPathfinder.pathfinder, pathfinderGraphWrap, args,
                    null, this.network.realityLayer.GetBuildPathfinderAdditionalCost);

            // Captured once here for the graph's cost and connection callbacks, while UpdateInput
            // reads the tech tree again on each repath to set the pathfinder options.
            _bridgesAvailable = techTreeLogistics.tunnelsAndBridgesUnlocked;
            _water = World.Water;
        }

        public void PrepareAndStartMode(ConnectivityNetwork network, int tier, bool oneWay)
        {
            // Stopping first lets OnDisable clear the old network's preview and state before the
            // new fields are set.
            StopModeIfRunning();
            Prepare(network, tier, oneWay);
            StartMode();
        }

        public override void OnDisable()
        {
            base.OnDisable();

            // Removes any error tint that UpdatePreview put on the preview.
            if (network && network.previewLayer)
            {
                network.previewLayer.viz.ResetColorOverride();
            }

            SimpleTooltip.CloseTooltip();
            startTile = -1;
            endTile = -1;
            path = null;
            ClearPreviews();
            network = null;
            // Restores the default cursor that UpdateCursor may have replaced.
            UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        public override void Update()
        {
            if (!network || !network.realityLayer || !network.previewLayer)
                return;

            // The cursor is updated before the base loop runs input and placement.
            UpdateCursor();

            base.Update();
        }
        
        private void UpdateCursor()
        {
            // Only networks with a one-way module get the change-direction cursor.
            var onewayModule = network.realityLayer.GetModule<OneWayTraversabilityModule>();

            if (!onewayModule)
            {
                return;
            }

            // During a drag, the cursor shows only when every path tile is already a one-way tile;
            // otherwise it follows the tile under the pointer.
            if (path != null && _pointerDown)
            {
                foreach (int tile in path.tiles)
                {
                    if (!IsTileValidOneWay(tile))
                    {
                        UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                        return;
                    }
                }

                UnityCursor.SetCursor(changeDirectionCursor, Vector2.zero, CursorMode.Auto);
            }
            else
            {
                if (IsTileValidOneWay(MousePos.tileIndex))
                {
                    UnityCursor.SetCursor(changeDirectionCursor, Vector2.zero, CursorMode.Auto);
                    return;
                }

                UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }

        private bool IsTileValidOneWay(int tile)
        {
            // The tile must hold the network on the reality layer and be marked one-way by the
            // module cached in GetNetworkComponents.
            return network.realityLayer.At(tile) && oneWayTraversabilityModule.IsOneWayTile(tile);
        }
        
        protected override bool IsBuildingRequested()
        {
            // A build is requested on release: after a press at tile 10 and a drag to tile 25,
            // letting go leaves startTile 10, endTile 25 and _pointerDown false.
            return startTile != -1 && endTile != -1 && !_pointerDown;
        }

        protected override bool Validate(out string str)
        {
            // An empty reason means nothing specific to report, as for a missing path or a
            // tutorial refusal.
            str = string.Empty;

            if (!(path is {wasFound: true}))
            {
                return false;
            }

            if (!ManagerBehaviour<TutorialManager>.instance.CanPlacePath(path.tiles))
            {
                return false;
            }

            // A path may cross a bridge end only by using that bridge: with tile 40 bridging to
            // 44, a path that goes 40, 44 passes, and one that goes 39, 40, 41 fails with the
            // generic error.
            for (int i = 0; i < path.tiles.Count; i++)
            {
                // other is read only through these comparisons, and their result matters only when
                // isBridgeTile is true.
                bool isBridgeTile = tunnelBridgeReality.TryGetBridgeExit(path.tiles[i], out int other);
                bool isNextToBridgeTileIntended = i < path.tiles.Count - 1 && path.tiles[i + 1] == other;
                bool isBehindBridgeTileIntended = i > 0 && path.tiles[i - 1] == other;

                if (isBridgeTile && !isNextToBridgeTileIntended && !isBehindBridgeTileIntended)
                {
                    str = GetGenericError(path.tiles[0], path.tiles[path.tiles.Count - 1]);
                    return false;
                }
            }

            // Layer placement rules are checked first, then permits tile by tile; str holds the
            // reason from whichever check failed.
            return network.realityLayer.ValidatePathPlacement(path.tiles, out str) &&
                   CheckConnectivityNetworkRegionalRequirements(network, path.tiles, out str);
        }

        public string GetGenericError(int start, int end)
        {
            return string.Format(LocalizedTextTable.instance.cannotConnectError, Tile.GetCoordinateString(start),
                Tile.GetCoordinateString(end));
        }

        protected override void _Update()
        {
            // On release, an invalid path resets both tiles and skips the base loop for this
            // frame, so the drag is dropped instead of being retried each frame.
            if (IsBuildingRequested())
            {
                bool valid = Validate(out _);

                if (!valid)
                {
                    startTile = endTile = -1;
                    return;
                }
            }

            base._Update();
        }

        protected override void UpdatePreview(bool valid)
        {
            // Here false means either unaffordable or invalid, as passed by the base loop.
            if (valid)
            {
                network.previewLayer.viz.ResetColorOverride();
            }
            else
            {
                network.previewLayer.viz.SetColorOverride(errorColor);
            }
        }

        protected override void UpdateTooltipMessage(double buildCost)
        {
            UpdateTooltip(string.Format(LocalizedTextTable.instance.placingPath, path.tiles.Count,
                Currency.ToString(buildCost)));
        }

        protected override double GetBuildCost()
        {
            if (!(path is {wasFound: true}))
            {
                return 0;
            }

            // With a layer cost of 100 that includes 30 for bridges, a tier multiplier of 2, a
            // network multiplier of 1.5, a wormhole multiplier of 0.5 and an update cost of 10,
            // the result is (100-30)*2*1.5 + 30*2*0.5 + 10 = 250.
            double cost = network.realityLayer.GetPathCost(path.tiles);

            // Without a tier module, the raw layer cost is used and bridges are not priced apart.
            if (tierComponentReality != null)
            {
                double bridgeCost = 0;
                if (tunnelBridgeReality != null)
                {
                    bridgeCost = tunnelBridgeReality.GetPathCost(path.tiles);
                    cost -= bridgeCost;
                }

                cost *= tierComponentReality.GetCostMultiplier(tier) *
                        techTreeLogistics.GetNetworkCostMultiplier(network, tier);

                if (tunnelBridgeReality != null)
                {
                    cost += bridgeCost * tierComponentReality.GetCostMultiplier(tier) *
                            techTreeLogistics.GetWormholeCostMultiplier();
                }

                cost += tierComponentReality.GetUpdateCost(path.tiles, tier);
            }

            // Keeps the cost from going negative.
            cost = Math.Max(cost, 0);
            return cost;
        }

        protected override void Finish()
        {
            if (!(path is {wasFound: true}))
            {
                return;
            }

            // The preview is cleared before the same tiles go onto the reality layer.
            ClearPreviews();
            SimpleTooltip.CloseTooltip();
            // Runs before pricing, so tiles it removes from path.tiles are neither charged nor
            // placed.
            ManagerBehaviour<TutorialManager>.instance.RemoveInvalidPathTiles(path.tiles);

            double cost = GetBuildCost();

            if (cost > 0.0)
            {
                // Charged under the building construction category, at the position of the path's
                // last tile.
                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.localPlayer.Get<IMoneyAgent>(),
                    State.instance.Get<IMoneyAgent>(), cost, ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory, World.Pos(path.tiles[path.tiles.Count - 1]));
            }

            // The pre-play call comes before placement and the play call after it.
            if (ManagerBehaviour<AudioManager>.instance)
            {
                ManagerBehaviour<AudioManager>.instance.PrePlayConnectivityNetworkClip(network, path.tiles, tier,
                    oneWay);
            }

            PlacePathAndSetTraversability(network.realityLayer);
            // Resetting keeps IsBuildingRequested false next frame; path stays for GetGameAction
            // and the event below.
            startTile = endTile = -1;

            if (ManagerBehaviour<AudioManager>.instance)
            {
                ManagerBehaviour<AudioManager>.instance.PlayConnectivityNetworkClip(network, path.tiles, tier, oneWay);
            }

            GameActionPerformedEvent e = new GameActionPerformedEvent(new PathPlacedGameAction(path.tiles),
                Player.localPlayer);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(e);
        }

        protected override void UpdateInput()
        {
           // Recorded before the map-edge check, so a release past the edge still ends the drag.
           _pointerDown = Input.GetMouseButton(0) && !Utils.IsPointerOverUI();
            // Past the map's edge the pointer's water-plane hit names no tile; the drag stays at its last one.
            if (!Tile.IsValid(MousePos.tileX, MousePos.tileY)) return;

            bool updatePath = false;
            // Flips the iteration order in the pathfinder arguments and forces a repath even when
            // both ends are unchanged.
            if (InputManager.GetButtonDown(reverseRoadIterationButton))
            {
                PathfinderArguments args = pathfinderWrap.standardArguments;
                args.reverseIteration = !args.reverseIteration;
                updatePath = true;
            }

            // The start is fixed on the first held frame over a tile that is not blocked for
            // network building.
            if (startTile == -1 && _pointerDown && !World.instance.block.IsBlocked(MousePos.tileIndex, BlockReason.CantBuildNetwork))
            {
                startTile = MousePos.tileIndex;
            }

            endTile = MousePos.tileIndex;
            
            // An end tile blocked as water invalidates the path and forces a repath once the
            // cursor leaves it.
            if (World.Block.IsBlocked(endTile, BlockReason.CantBuildNetworkOnWater))
            {
                path?.ForceInvalidation();
                _forceRepath = true;
            }
            else
            {
                // Before a drag starts, both ends are the hovered tile, so a one-tile path is
                // previewed under the cursor.
                int start = startTile == -1 ? endTile : startTile;

                // Otherwise the previous path is kept and only redrawn.
                if (path == null || path.start != start || path.target != endTile || updatePath || _forceRepath)
                {
                    _forceRepath = false;
                    bool tunnelsAndBridgesUnlocked = techTreeLogistics.tunnelsAndBridgesUnlocked;

                    if (tunnelsAndBridgesUnlocked)
                    {
                        // Non-adjacent steps, which form overpasses, are allowed only once tunnels
                        // and bridges are unlocked.
                        pathfinderWrap.standardArguments.options &= ~PathfinderOptions.DISABLE_NON_ADJACENT;
                    }
                    else
                    {
                        pathfinderWrap.standardArguments.options |= PathfinderOptions.DISABLE_NON_ADJACENT;
                    }

                    // The old path goes back to the pool before it is replaced.
                    if (path != null)
                        Pathfinding.pathPool.Return(path);
                    path = pathfinderWrap.FindPath(start, endTile, null);
                    path = FixOverpassConnectivity(path);
                }
            }

            // Each frame the whole preview is cleared and redrawn from the path, with the tier
            // written onto the preview tiles.
            if (path?.wasFound == true)
            {
                ClearPreviews();
                PlacePathAndSetTraversability(network.previewLayer);

                if (tierComponentPreview != null)
                {
                    tierComponentPreview.SetTierPath(path.tiles, (byte) tier);
                }
            }
        }

        private void PlacePathAndSetTraversability(ConnectivityNetworkLayer layer)
        {
            // Used for both the preview and the reality layer, so each gets the same tiles, tier
            // and traversability.
            ConnectivityUtils.PlacePath(layer, path.tiles, tier, false, Player.localPlayer);

            if (oneWay)
            {
                layer.MakePathOneWay(path.tiles, Player.localPlayer);
            }
            else
            {
                layer.MakePathTwoWay(path.tiles, Player.localPlayer);
            }
        }

        /// <summary>
        /// For each jump between non-adjacent tiles after the first tile, when the tile before the
        /// jump comes from a different direction than the jump, the neighbour one step opposite
        /// that direction is inserted between the two tiles if an overpass from it to the landing
        /// tile can be built; otherwise the whole path is invalidated. The count is read again on
        /// each pass, so inserted tiles are checked as well.
        /// </summary>
        private Path FixOverpassConnectivity(Path path)
        {
            if (path.wasFound)
            {
                for (int i = 1; i < path.tiles.Count - 1; i++)
                {
                    if (!Tile.IsAdjacent(path.tiles[i], path.tiles[i + 1]))
                    {
                        int first = path.tiles[i];
                        int last = path.tiles[i + 1];
                        byte dir = Tile.GetDirectionNonAdjacent(last, first);

                        if (Tile.GetDirection(first, path.tiles[i - 1]) != dir)
                        {
                            int intersection = Tile.Move(first, (int) Tile.InvertDirection(dir));

                            if (ManagerBehaviour<OverpassManager>.instance.CanBuildOverpass(intersection, last))
                            {
                                path.tiles.Insert(i + 1, intersection);
                            }
                            else
                            {
                                path.ForceInvalidation();
                            }
                        }
                    }
                }
            }

            return path;
        }

        protected override object GetGameAction()
        {
            // Without a found path there is no action to report.
            if (!(path != null && path.wasFound))
            {
                return null;
            }

            return new PathPlacedGameAction(path.tiles);
        }

        private void GetNetworkComponents(out TierModule tierComponentReality, out TierModule tierComponentPreview,
            out TunnelBridgeModule tunnelBridgeReality)
        {
            tierComponentReality = network.realityLayer.GetComponent<TierModule>();
            tierComponentPreview = network.previewLayer.GetComponent<TierModule>();
            tunnelBridgeReality = network.realityLayer.GetComponent<TunnelBridgeModule>();
            // Stored straight into the field; any of these modules may be missing, and
            // GetBuildCost checks for that.
            oneWayTraversabilityModule = network.realityLayer.GetComponent<OneWayTraversabilityModule>();
        }

        protected void ClearPreviews()
        {
            // Null-conditional, so it is safe to call after network has been cleared.
            network?.previewLayer?.RemoveAllTiles();
        }

        public bool CheckConnectivityNetworkRegionalRequirements(ConnectivityNetwork network, int tile, out string error)
        {
            error = String.Empty;

            // Without a PermitManager every tile fails, with an empty error.
            if (!ManagerBehaviour<PermitManager>.instance)
            {
                return false;
            }

            // Networks with no required permit pass on any tile.
            if (network.requiredPermit &&
                !ManagerBehaviour<PermitManager>.instance.OwnsPermitForTile(Player.localPlayer, tile,
                    network.requiredPermit))
            {
                error = LocalizedTextTable.instance.logisticalPermitRequiredError;
                return false;
            }

            return true;
        }

        public bool CheckConnectivityNetworkRegionalRequirements(ConnectivityNetwork network, IEnumerable<int> tiles, out string error)
        {
            error = String.Empty;

            // Stops at the first failing tile and keeps its error; an empty sequence passes.
            foreach (int tile in tiles)
            {
                if (!CheckConnectivityNetworkRegionalRequirements(network, tile, out error))
                {
                    return false;
                }
            }

            return true;
        }

        [Serializable]
        public class AdditionalCostOptions
        {
            [GameDataObjectProperty(typeof(ConnectivityNetwork))]
            public ConnectivityNetwork network;

            /// <summary>
            /// Added by GetBuildPathfinderAdditionalCost each time IsTurn reports a turn.
            /// </summary>
            public int turnCostPenalty;
        }

        public List<AdditionalCostOptions> additionalCost;
        private AdditionalCostOptions _currentAdditionalCostOptions;

        public Color errorColor;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton reverseRoadIterationButton;

        public Texture2D changeDirectionCursor;

        /// <summary>
        /// True while the left button is held and the pointer is not over UI.
        /// </summary>
        [SerializeField]
        protected bool _pointerDown;

        public int tier;
        public bool oneWay;

        private Path path;
        private bool _forceRepath;
        public bool debugUseAiPathfinder;
        private PathfinderInstance pathfinderWrap;
        private WorldJITPathfinderGraph pathfinderGraphWrap;
        private TierModule tierComponentReality;
        private TierModule tierComponentPreview;
        private TunnelBridgeModule tunnelBridgeReality;
        private OneWayTraversabilityModule oneWayTraversabilityModule;
        private bool _bridgesAvailable;
        private WorldWater _water;

        /// <summary>
        /// When bridges are available and tile lines up with endTile, this can add one overpass
        /// jump from tile toward the end before the layer's usual connections are added.
        /// </summary>
        protected virtual void GetBuildPathfinderAdditionalConnections(int tile, List<int> connections)
        {
            if (endTile < 0)
            {
                return;
            }

            if (_bridgesAvailable)
            {
                byte dir = Tile.GetDirectionNonAdjacent(endTile, tile);

                // Only direction values 0 to 3 are handled.
                if (dir <= 3)
                {
                    int target = Tile.Move(endTile, dir);
                    int rejected = Tile.Move(tile, (int) Tile.InvertDirection(dir));

                    // The jump is offered only when the neighbour on tile's far side could not
                    // reach target, so it is offered from one start tile instead of from each tile
                    // along the line.
                    if (ManagerBehaviour<OverpassManager>.instance.CanBuildOverpass(tile, target) &&
                        !ManagerBehaviour<OverpassManager>.instance.CanBuildOverpass(rejected, target))
                    {
                        int connection = target;
                        int distance = Tile.AxisDistance(tile, target);

                        // Walks target on by one tile per step, up to the axis distance, while an
                        // overpass from tile is still buildable; connection holds the last tile
                        // that passed.
                        do
                        {
                            connection = target;
                            target = Tile.Move(target, dir);

                            if (!ManagerBehaviour<OverpassManager>.instance.CanBuildOverpass(tile, target))
                            {
                                break;
                            }
                        } while (--distance > 0);

                        // A tile is added only when the walk stopped early, which leaves distance
                        // above zero, and the jump is longer than minOverpassLength.
                        if (distance > 0 && Tile.Distance(connection, tile) > ManagerBehaviour<OverpassManager>.instance.minOverpassLength)
                        {
                            connections.Add(connection);
                        }
                    }
                }
            }

            network.realityLayer.buildPathfinderGraph.addConnectionsFnc(tile, connections);
        }

        protected virtual int GetBuildPathfinderCost(int from, int to)
        {
            // Before bridges are unlocked, non-adjacent steps and steps touching water cost
            // int.MaxValue; otherwise the layer's own cost applies.
            if (!_bridgesAvailable)
            {
                if (!Tile.IsAdjacent(from, to) || _water.IsWater(from) || _water.IsWater(to))
                {
                    return int.MaxValue;
                }
            }

            return network.realityLayer.buildPathfinderGraph.costFnc(from, to);
        }

        private int GetBuildPathfinderAdditionalCost(int fromTile, int toTile, int approachedFromTile, AStarOpenListNode node)
        {
            return IsTurn(approachedFromTile, toTile)
                ? _currentAdditionalCostOptions.turnCostPenalty
                : 0;
        }

        private bool IsTurn(int approachedFromTile, int toTile)
        {
            // Compares the tile the search came from with the tile it goes to, two steps apart:
            // going from (5,5) to (6,6) is a turn in both modes, and going from (5,5) to (7,7) is
            // a turn in Direct mode only.
            Tile.GetCoordinates(approachedFromTile, out int xApproach, out int yApproach);
            Tile.GetCoordinates(toTile, out int x, out int y);

            int xDif = Mathf.Abs(xApproach - x);
            int yDif = Mathf.Abs(yApproach - y);

            // A turn costs extra in Direct mode whenever both axes change; Diagonal mode exempts a
            // two-by-two offset.
            switch (_currentAdditionalCostOptions.network.connectivityMode)
            {
                case ConnectivityMode.Direct:
                    return xDif != 0 && yDif != 0;
                case ConnectivityMode.Diagonal:
                    return xDif != 0 && yDif != 0 && !(Mathf.Abs(xDif) == 2 && Mathf.Abs(yDif) == 2);
            }

            // Any other connectivity mode adds no turn penalty.
            return false;
        }
    }
}
