/*
 * Tutorial step that guides the player to connect two tiles on a network along a precomputed
 * route. On activation it resolves the network, finds the route with the building pathfinder,
 * draws the route on a preview layer and places clickable indicators at gaps next to pieces that
 * are already built. While the step is active, placed paths are filtered down to route tiles. Each
 * placed path triggers a vehicle pathfinder query: the step completes when a vehicle route exists,
 * and otherwise the indicators are rebuilt. Completion clears the preview and the indicators.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    [TutorialObjectiveName("Place Path")]
    public class PlacePathTutorialObjective : TutorialObjective {
        public override bool canBeInterrupted => false;

        [GameDataObjectProperty(typeof(ConnectivityNetwork))]
        public ConnectivityNetwork network;
        public string previewLayerName = "Tutorial";
        public int pathFrom = -1;
        public int pathTo = -1;
        public int tier = 1;
        public bool oneWay = false;
        public bool deactivateBuildModeOnCompleted = false;
        
        /// <summary>
        /// Route tiles in order from pathFrom to pathTo; a tile's list index is its position along
        /// the route.
        /// </summary>
        private List<int> _validTiles;
        private ICollection<GameObject> _staticIndicators = new List<GameObject>();
        /// <summary>
        /// Tile pairs that already have an indicator. This set is kept in step with
        /// _staticIndicators so that the same edge is never marked twice.
        /// </summary>
        private ICollection<Int2> _staticIndicatorTilePair = new HashSet<Int2>();
        private ConnectivityNetwork _networkInstance;
        private ConnectivityNetworkLayer _previewLayer;

        /// <summary>
        /// A path is accepted if it touches at least one route tile. With oneWay, the route tiles
        /// in the path must appear in non-decreasing route order: for a route [10, 11, 12], [10,
        /// 12] passes but [12, 11] fails. Tiles off the route are skipped in this check.
        /// </summary>
        public bool CanPlacePath(List<int> path) {
            var anyValid = path.Any(tile => _validTiles.Contains(tile));
            if (!anyValid) {
                return false;
            }
            
            if (oneWay) {
                var maxTileIndex = int.MinValue;
                foreach (var tile in path) {
                    var tileIndex = _validTiles.IndexOf(tile);
                    if (tileIndex < 0) continue;
                    if (tileIndex < maxTileIndex) {
                        return false;
                    }
                    
                    maxTileIndex = tileIndex;
                }
            }
            
            return true;
        }

        public override void OnActivated() {
            base.OnActivated();

            // With no network set, the network named Road is used.
            var networkName = network != null ? network.networkName : "Road";
            _networkInstance = ConnectivityNetworkManager.instance.GetNetwork(networkName);
            
            var path = _networkInstance.buildingPathfinder.FindPath(pathFrom, pathTo);
            if (!path.wasFound) {
                Debug.LogErrorFormat("Can't find path between {0} and {1} in tutorial objective {2}.", pathFrom, pathTo, guid);
                return;
            }

            _validTiles = new List<int>(path.tiles);
            // Preview and indicators are built only after the route is stored, because both read
            // _validTiles.
            InitializePathPreview();
            UpdateStaticIndicators();
        }

        public override void OnCompleted() {
            _previewLayer.RemoveAllTiles();

            if (deactivateBuildModeOnCompleted) {
                EditMode.StopEditModes();
            }
            
            ClearStaticIndicators();
            
            base.OnCompleted();
        }

        public override void RemoveInvalidPathTiles(IList<int> path) {
            base.RemoveInvalidPathTiles(path);
            
            // Walks backwards so that each RemoveAt shifts only entries already checked. Tiles off
            // the route are dropped after the base filtering has run.
            for (var i = path.Count - 1; i >= 0; i--) {
                var tile = path[i];
                if (!_validTiles.Contains(tile)) {
                    path.RemoveAt(i);
                }
            }
        }

        public override bool CanInteractWith(GameObject targetGameObject) {
            // Only indicator objects created by this objective can be interacted with.
            return _staticIndicators.Contains(targetGameObject);
        }

        public override bool CheckCompleted(object action) {
            if (!(action is PathPlacedGameAction))
                return false;

            // Options are cleared on a clone of the standard vehicle arguments rather than on
            // those arguments directly.
            var pathfinderArguments = _networkInstance.vehiclePathfinder.standardArguments.Clone();
            pathfinderArguments.options = PathfinderOptions.NONE;
            
            var path = _networkInstance.vehiclePathfinder.FindPath(pathFrom, pathTo, pathfinderArguments);
            // With no route yet, the indicators are recomputed so they mark the gaps left after
            // this placement.
            if (!path.wasFound) {
                UpdateStaticIndicators();
            }
            return path.wasFound;
        }

        private void InitializePathPreview() {
            // First throws if no layer is named previewLayerName. Tier and one-way settings are
            // applied only when the layer has the matching module.
            _previewLayer = _networkInstance.layers.First(layer => layer.name == previewLayerName);
            _previewLayer.PlacePath(_validTiles.ToList(), null);
            _previewLayer.GetModule<TierModule>()?.SetTierPath(_validTiles, (byte) tier);
            
            if (oneWay) {
                _previewLayer.GetModule<OneWayTraversabilityModule>()?.MakePathOneWay(_validTiles, Player.localPlayer);
            }
            
            _previewLayer.viz.ResetColorOverride();
        }

        /// <summary>
        /// Scans consecutive route pairs for blocks of built tiles that are connected in the
        /// reality layer, and marks the edges that lead into and out of each block.
        /// </summary>
        private void UpdateStaticIndicators() {
            ClearStaticIndicators();

            var realityLayer = _networkInstance.realityLayer;

            var blockStart = -1;
            var blockEnd = -1;
            // Trace with route a b c d e where only b-c is built and connected: at i=1, b opens a
            // block; at i=2, d is unbuilt, so the block closes at 2. This gives indicators on a-b
            // and c-d.
            for (var i = 0; i < _validTiles.Count - 1; i++) {
                var from = _validTiles[i];
                var to = _validTiles[i + 1];
                if (realityLayer.At(from) && blockStart == -1) {
                    blockStart = i;
                }

                if (blockStart != -1) {
                    if (!realityLayer.At(to) || !realityLayer.IsConnected(from, to)) {
                        blockEnd = i;
                    }
                    else if (i + 1 == _validTiles.Count - 1 && realityLayer.IsConnected(from, to)) {
                        blockEnd = i + 1;
                    }
                }
                else if (i + 1 == _validTiles.Count - 1 && realityLayer.At(to)) {
                    // When only the final tile is built, it forms a one-tile block, so an
                    // indicator goes on the edge leading into it.
                    blockStart = blockEnd = i + 1;
                }

                // Once a block is closed, indicators go on the edge before it and the edge after
                // it, skipping any side at an end of the route. A route that is fully built and
                // connected gets no indicators.
                if (blockStart != -1 && blockEnd != -1) {
                    if (blockStart > 0) {
                        AddStaticIndicator(_validTiles[blockStart - 1], _validTiles[blockStart]);
                    }

                    if (blockEnd < _validTiles.Count - 1) {
                        AddStaticIndicator(_validTiles[blockEnd], _validTiles[blockEnd + 1]);
                    }
                    
                    blockStart = blockEnd = -1;
                }
            }
        }

        private void ClearStaticIndicators() {
            foreach (var staticIndicator in _staticIndicators) {
                Destroy(staticIndicator);
            }
            
            // Both collections are cleared together so that the pair set never blocks an indicator
            // that no longer exists.
            _staticIndicators.Clear();
            _staticIndicatorTilePair.Clear();
        }

        private void AddStaticIndicator(int from, int to) {
            var sortedPair = new Int2(from, to);
            // A pair that already has an indicator is skipped, so repeated blocks sharing an edge
            // create only one object.
            if (_staticIndicatorTilePair.Contains(sortedPair)) {
                return;
            }
            
            // Names are numbered from the current count with two digits; the third indicator is
            // named Tutorial Path Indicator 03.
            var staticIndicator = new GameObject($"Tutorial Path Indicator {_staticIndicators.Count + 1:00}");
            staticIndicator.AddComponent<StaticTutorialObjectiveTarget>();

            // The indicator sits midway between the two tile centers, at the average of their
            // terrain heights.
            var position = 0.5f * (Tile.GetPositionTileCenter(sortedPair.x) + Tile.GetPositionTileCenter(sortedPair.y));
            var height = 0.5f * (World.Height.GetHeightFloatTile(sortedPair.x) +
                                 World.Height.GetHeightFloatTile(sortedPair.y));
            position.y = height;
            staticIndicator.transform.position = position;
            
            _staticIndicators.Add(staticIndicator);
            _staticIndicatorTilePair.Add(sortedPair);
        }
    }
}
