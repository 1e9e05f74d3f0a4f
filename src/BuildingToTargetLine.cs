/*
 * Shows one curved line from a building's nearest output connection, either to a fixed destination
 * building or to whatever the pointer is over, and exposes itself through the static instance.
 * ShowBetweenBuildings draws the line once. ShowBetweenBuildingAndMouse sets a mode in which
 * Update redraws the line whenever the pointer moves, snapping to any building in the supplied
 * list and showing a distance label there. Update also scrolls the line texture, and it hides the
 * line and label while the pointer is over UI. Hide clears the mode and the snapping state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class BuildingToTargetLine : MonoBehaviour
    {
        public static BuildingToTargetLine instance;

        [Space(10)]
        public CurvedConnectionLine linePrefab;
        [Space(10)]
        public TextMeshProUGUI distanceTextfield;
        
        /// <summary>
        /// Subtracted from the line material's texture offset once per displayed frame, so the
        /// scroll speed depends on frame rate.
        /// </summary>
        public Vector2 lineAnimationSpeed;
        
        [HideInInspector]
        public Building buildingCurrentlySnappedTo;
        
        [Header("Colors")]
        public Color defaultColor;
        public Color snappedColor;

        private CurvedConnectionLine _lineInstance;

        /// <summary>
        /// Distance from the origin to the snapped building, refreshed on each pointer move while
        /// snapped.
        /// </summary>
        [HideInInspector]
        public string currentDistanceText;

        private Material _lineMaterial;
        private bool _isDisplayed;
        private bool _showingToMouse;
        private Building _originBuilding;

        private RandomAwait _mouseOverUiCheckAwait = new RandomAwait();
        private bool _mouseIsOverUi;

        /// <summary>
        /// Only buildings in this list can be snapped to; null means no snapping at all.
        /// </summary>
        private List<Building> _buildingsToSnapTo;

        void Awake()
        {
            distanceTextfield.color = snappedColor;
            distanceTextfield.enabled = false;
            instance = this;

            // Both bounds are 0.1. The pointer-over-UI result is refreshed only when this await's
            // Tick returns true, and the cached value is reused in other frames.
            _mouseOverUiCheckAwait.intervalMin = 0.1f;
            _mouseOverUiCheckAwait.intervalMax = 0.1f;
            
            _lineInstance = Instantiate(linePrefab);
            // Reading lineRenderer.material gives the instance its own material, so scrolling its
            // texture offset leaves the prefab's shared material unchanged.
            _lineMaterial = _lineInstance.lineRenderer.material;
        }

        void OnDestroy()
        {
            if (_lineInstance)
            {
                Destroy(_lineInstance.gameObject);
            }

            // The reference is cleared before Hide so that Hide's null-conditional call skips the
            // destroyed line.
            _lineInstance = null;

            if (instance)
            {
                Hide();
            }

            instance = null;
        }

        public void ShowBetweenBuildings(Building origin, Building destination)
        {
            _originBuilding = origin;
            _isDisplayed = true;

            _lineInstance.Show(GetClosestConnection(_originBuilding, destination.transform.position), destination.transform.position);
        }

        public void ShowBetweenBuildingAndMouse(Building origin, List<Building> buildingsToSnapTo = null)
        {
            // Nothing is drawn here; the line first appears when Update sees the pointer move.
            _buildingsToSnapTo = buildingsToSnapTo;
            
            _originBuilding = origin;
            _isDisplayed = true;
            _showingToMouse = true;
        }

        public void Hide()
        {
            distanceTextfield.enabled = false;
            buildingCurrentlySnappedTo = null;


            _originBuilding = null;
            _isDisplayed = false;
            _showingToMouse = false;
            
            // _lineInstance is already null when this runs from OnDestroy.
            _lineInstance?.Hide();
        }

        private void Update()
        {
            if (!_isDisplayed)
            {
                return;
            }
                

            if (_mouseOverUiCheckAwait.Tick(Time.unscaledDeltaTime))
            {
                _mouseIsOverUi = Utils.IsPointerOverUI();
            }

            // While the pointer is over UI the line and label are hidden. In mouse mode they
            // reappear only on the next pointer move after the pointer leaves the UI.
            if (_mouseIsOverUi)
            {
                distanceTextfield.enabled = false;
                _lineInstance.Hide();
                return;
            }
            
            if (buildingCurrentlySnappedTo)
            {
                distanceTextfield.enabled = true;
                UpdateTextPosition();
            }
            
            _lineMaterial.mainTextureOffset -= lineAnimationSpeed;

            if (_showingToMouse && InputManager.pointerMoved)
            {
                DrawLineFromBuildingToMouse(_originBuilding);
            }
        }

        private void DrawLineFromBuildingToMouse(Building origin)
        {
            RaycastHit hit;
            // The raycast result is not checked; when nothing is hit, hit.collider stays null and
            // nothing changes.
            Physics.Raycast(CameraManager.instance.targetCamera.ScreenPointToRay(InputManager.pointerPosition), out hit);
            if (hit.collider)
            {
                var building = GetBuildingThatCanSnapTo(hit.collider.gameObject);
                if (building != null)
                {
                    
                    currentDistanceText = BuildingOverviewUI.BuildingSelectionCategoryGroupViewModel.GetDistance(building, origin).ToString();

                    // The outline colour changes only when the snap target changes, and the
                    // previous target is reset to its default highlight first.
                    if (buildingCurrentlySnappedTo != building)
                    {
                        if (buildingCurrentlySnappedTo != null)
                        {
                            buildingCurrentlySnappedTo.outline.SetObjectHighlightColorToDefault();
                        }
                        buildingCurrentlySnappedTo = building;
                        building.outline.SetObjectHighlightColor(snappedColor);
                    }
                    
                    _lineInstance.lineRenderer.startColor = snappedColor;
                    _lineInstance.lineRenderer.endColor = snappedColor;
                    // A snapped line ends at the building's transform position rather than at the
                    // exact hit point.
                    _lineInstance.Show(GetClosestConnection(_originBuilding, hit.collider.transform.position), hit.collider.transform.position);
                    distanceTextfield.enabled = true;
                    UpdateTextPosition();
                }
                else
                {
                    distanceTextfield.enabled = false;
                    if (buildingCurrentlySnappedTo != null)
                    {
                        buildingCurrentlySnappedTo.outline.SetObjectHighlightColorToDefault();
                        buildingCurrentlySnappedTo = null;
                    }
                    _lineInstance.lineRenderer.startColor = defaultColor;
                    _lineInstance.lineRenderer.endColor = defaultColor;
                    // An unsnapped line ends at the exact world hit point and uses the default
                    // colour.
                    _lineInstance.Show(GetClosestConnection(_originBuilding, hit.point), hit.point);
                }
            }
            
        }

        /// <summary>
        /// Picks the output connection whose tile position is closest to target, comparing squared
        /// distances; on a tie the first one found is kept. If the building has no output
        /// connection, tile index 0 is used. The returned point is the tile centre, lifted to the
        /// terrain height at that tile's edge index.
        /// </summary>
        public Vector3 GetClosestConnection(Building building, Vector3 target)
        {
            var smallestDistance = float.MaxValue;
            var connectionIndex = 0;
            foreach (var connection in building.connectionManager.connections)
            {
                if (!connection.connectionType.HasFlag(ConnectionFlags.OUTPUT))
                    continue;

                var val = connection.GetConnectionTile(-1, -1, Direction.Invalid);
                var connectionPosition = Tile.GetPosition(val);
                
                var distance = Vector3.SqrMagnitude(connectionPosition - target);
                if (distance < smallestDistance)
                {
                    smallestDistance = distance;
                    connectionIndex = val;
                }
            }

            var coord = Tile.GetCoordinates(connectionIndex);
            var pos = Tile.GetPositionTileCenter(connectionIndex);
            pos.y = World.instance.height.GetHeightFloat(TileEdge.GetIndex(coord));
            return pos;
        }

        private void UpdateTextPosition()
        {
            //get the top verticle position
            var screenPos = RectTransformUtility.WorldToScreenPoint(CameraManager.instance.targetCamera, _lineInstance.topVerticlePos + new Vector3(0, 0.5f,0));

            // This object's own transform is moved to the screen point 0.5 world units above the
            // line's top point.
            transform.position = screenPos;
        }

        /// <summary>
        /// Matches by GameObject identity, so a collider on a child object of a building does not
        /// count as that building.
        /// </summary>
        private Building GetBuildingThatCanSnapTo(GameObject buildingGameObject)
        {
            if (_buildingsToSnapTo == null)
            {
                return null;
            }

            foreach (var buildingToSnapTo in _buildingsToSnapTo)
            {
                if (buildingToSnapTo.gameObject == buildingGameObject)
                {
                    return buildingToSnapTo;
                }
            }

            return null;
        }
    }
}
