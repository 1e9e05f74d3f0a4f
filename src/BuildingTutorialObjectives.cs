/*
 * Tutorial steps that wait for the player to place one specific building, or to build a resource
 * node a set number of times. Each objective receives game actions through CheckCompleted and
 * ignores any action of another type. A matching action for the wrong prefab logs an error and
 * does not count. Activation sets up per-run state: a ghost preview at the target tile, or a
 * zeroed counter. Completion tears that state down and can also leave build mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
    [TutorialObjectiveName("Build")]
    public class BuildBuildingTutorialObjective : TutorialObjective {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;
        public int tile = -1;
        public Direction direction = Direction.South;
        public bool deactivateBuildModeOnCompleted = false;
        public bool forceAwh = false;

        public override bool canBeInterrupted => false;

        private GameObject _preview;

        /// <summary>
        /// True only for the exact tile and direction stored on this objective; any other
        /// combination is refused.
        /// </summary>
        public bool CanBuildAt(int tile, Direction direction) {
            return this.tile == tile && this.direction == direction;
        }

        public override void OnActivated() {
            base.OnActivated();
            
            // The preview sits at the tile position with y set to that tile's terrain height, so
            // it follows slopes instead of a flat plane.
            var position = Tile.GetPosition(tile);
            var height = World.Height.GetHeightFloatTile(tile);
            position.y = height;
            _preview = Building.CreateTemporaryVisualization(building, direction, TutorialManager.instance.previewMaterial);

            // Any TileHighlight on the preview is destroyed before it is placed; the check lets
            // previews without one pass through untouched.
            var tileHighlight = _preview.GetComponent<TileHighlight>();
            if (tileHighlight) {
                Destroy(tileHighlight);
            }
            
            _preview.transform.position = position;
        }

        public override void OnCompleted() {
            // The preview is destroyed and the field cleared before the base call, so a second
            // completion finds nothing left to destroy.
            if (_preview) {
                Destroy(_preview);
                _preview = null;
            }

            if (deactivateBuildModeOnCompleted) {
                EditMode.StopEditModes();
            }

            base.OnCompleted();
        }

        public override bool CheckCompleted(object action) {
            if (!(action is BuildingPlacedGameAction))
                return false;
            var buildAction = (BuildingPlacedGameAction) action;
            
            // The placed building's prefab must equal the configured one; a mismatch is logged and
            // the action does not finish the objective.
            if (building != buildAction.building.prefab) {
                Debug.LogErrorFormat("Placed invalid building type {0} while tutorial objective {1} was active. Expected building type: {2}.",
                    buildAction.building.prefab.buildingName, GetType().Name, building.buildingName);
                return false;
            }

            // With forceAwh set, a placed building that has logistics and an IWarehouseClient
            // component gets AUTO_WH OR-ed into its options, keeping any flags it already had.
            if (forceAwh) {
                var placedBuilding = buildAction.building;
                if (placedBuilding.logistics && placedBuilding.GetComponent<IWarehouseClient>() != null) {
                    placedBuilding.logistics.options |= LogisticsUserOptions.AUTO_WH;
                }
            }
            
            return true;
        }
    }
    
    [TutorialObjectiveName("Build Resource")]
    public class BuildResourceTutorialObjective : TutorialObjective {
        [GameDataObjectProperty(typeof(ResourceNode))]
        public ResourceNode resource;
        public int count = 1;
        public bool deactivateBuildModeOnCompleted = false;

        public override bool canBeInterrupted => false;

        private int _builtCount;

        public override void OnActivated() {
            base.OnActivated();
            // The counter restarts at zero on every activation, so builds from an earlier run are
            // not counted.
            _builtCount = 0;
        }

        public override void OnCompleted() {
            if (deactivateBuildModeOnCompleted) {
                EditMode.StopEditModes();
            }
            
            base.OnCompleted();
        }

        public override bool CheckCompleted(object action) {
            if (!(action is ResourceBuiltGameAction))
                return false;
            var buildAction = (ResourceBuiltGameAction) action;
            
            // A build of a different resource node is logged and neither counts nor completes.
            if (resource != buildAction.resource.prefab) {
                Debug.LogErrorFormat("Placed invalid resource type {0} while tutorial objective {1} was active. Expected resource type: {2}.",
                    buildAction.resource.resourceProduct.productName, GetType().Name, resource.resourceProduct.productName);
                return false;
            }

            // Only matching builds reach this increment; with count 3, the first two return false
            // and the third returns true.
            return ++_builtCount >= count;
        }
    }
}
