/*
 * Runs interactive placement of one building prefab. Prepare picks the prefab, an optional hub
 * building that acts as context, and a starting rotation taken from the prefab's road connection.
 * StartMode then creates a floating visual, a hologram mesh and spring inertia. UpdateInput writes
 * the cursor tile, the rotation and the footprint into shared fields, and Validate, GetBuildCost,
 * the preview methods and _Finish all read them. Finish does not build at once: it starts a drop
 * animation, and Update runs that animation until _Finish creates the real building, charges for
 * it, raises callbacks and chooses what mode follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildBuildingMode : BuildMode
    {
        /// <summary>
        /// Awake assigns this cached instance, and the getter searches the scene while it is still
        /// null.
        /// </summary>
        private static BuildBuildingMode _instance;

        public static BuildBuildingMode instance
        {
            get
            {
                // Unity's overloaded equality also treats a destroyed component as null, so a
                // stale reference leads to a fresh FindObjectOfType search.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<BuildBuildingMode>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// _rotateButton steps rotation down by one. rotateBuildingAxis steps it by the sign of the
        /// axis. keepBuildingButton, held when placement finishes, keeps the mode running for
        /// another copy.
        /// </summary>
        [Header("Config")]
        [SerializeField]
        [GameDataObjectProperty(typeof(InputButton), null)]
        private InputButton _rotateButton;
        [SerializeField]
        [GameDataObjectProperty(typeof(InputButton), null)]
        private InputButton rotateBuildingAxis;
        [SerializeField]
        [GameDataObjectProperty(typeof(InputButton), null)]
        private InputButton keepBuildingButton;
        /// <summary>
        /// Awake copies this material, so tinting the hologram changes the copy and not the shared
        /// asset.
        /// </summary>
        public Material holoMaterial;
        /// <summary>
        /// UpdatePreview tints the hologram with okayColor or errorColor, depending on its valid
        /// flag.
        /// </summary>
        public Color okayColor;
        public Color errorColor;
        /// <summary>
        /// UpdateUi shows exactly one of these three panels while the pointer is over the world,
        /// and hides all three while it is over UI.
        /// </summary>
        public GameObject ui;
        public GameObject uiRotateOnly;
        public GameObject uiWithModules;
        /// <summary>
        /// InitVisualization copies these spring settings onto the SpringInertia it adds to the
        /// visual.
        /// </summary>
        public Vector3 springDamping;
        public Vector3 springStiffness;
        public float inertiaStrength;

        [Header("RUNTIME DEBUG")]
        public GameObject currentVisual;
        public GameObject currentHolo;
        public Building currentPrefab;
        /// <summary>
        /// HandleRotationInput treats this as a value from 0 to 3 and wraps it at both ends.
        /// </summary>
        public Direction rotation;
        private Action<Building> builtCallback;
        /// <summary>
        /// Each connectivity network's preview layer is found by this name, both when drawing
        /// preview tiles and when StopMode clears them.
        /// </summary>
        public String connectivityTilesPreviewLayer = "BuildingConnectionsPreview";
        private BuildingPlacementValidator _placementValidator;
        /// <summary>
        /// While this is set, Prepare ignores any other prefab and leaves the current state
        /// unchanged.
        /// </summary>
        public Building onlyAllowedBuilding;
        private object _currentGameAction;
        /// <summary>
        /// The visual hovers this far above the highest footprint tile, and the drop animation
        /// lowers it by the same amount.
        /// </summary>
        public float heightOffset = 1;
        /// <summary>
        /// Multiplies unscaled delta time to give the Lerp factor of the drop animation.
        /// </summary>
        public float fallingSpeed = 7;

        /// <summary>
        /// These are copied from the mouse tile in UpdateInput and are frozen during the drop, so
        /// _Finish builds where the click happened.
        /// </summary>
        private int _x;
        private int _y;
        private int _index;
        /// <summary>
        /// A reused list that UpdateInput clears and refills with the footprint's tile indices.
        /// </summary>
        private List<int> _affectedIndices = new List<int>();

        /// <summary>
        /// Raised in _Finish after the building exists and before the construction cost is charged.
        /// </summary>
        public event Action<Building> OnSomethingWasBuilt;

        /// <summary>
        /// The hub is set in Prepare and cleared in StopMode, so follow-up logic must read it
        /// before calling StopMode.
        /// </summary>
        private PlacementContext _placementContext = new PlacementContext();

        public PlacementContext context
        {
            get { return _placementContext; }
        }

        /// <summary>
        /// This overload allows for manually just setting the context
        /// </summary>
        /// <param name="prefab">The building to build</param>
        /// <param name="player"></param>
        /// <param name="builtCallback">A callback called after the building is built</param>
        /// <param name="context"></param>
        public void PrepareAndStart(Building prefab, Player player = null, Action<Building> builtCallback = null, GameObject context = null)
        {
            Prepare(prefab, player, builtCallback, context);
            StartMode();
        }

        public void PrepareFromStringAndStart(string building, Player player = null)
        {
            // The name is resolved through PrepareFromString, and then the mode starts with
            // whatever Prepare left in place.
            PrepareFromString(building);
            StartMode();
        }

        public void PrepareFromString(string building, Player player = null)
        {
            // Looks the prefab up by name in GameData; no callback or hub context is passed.
            Prepare(GameData.instance.GetAsset<Building>(building), player);
        }

        /// <summary>
        /// Prepares for building mode by storing the building prefab and the context
        /// </summary>
        /// <param name="prefab">The building to build</param>
        /// <param name="player"></param>
        /// <param name="context">The building which was selected to provide a context for this build action</param>
        /// <param name="builtCallback">A callback called after the building is built</param>
        public void Prepare(Building prefab, Player player = null, Action<Building> builtCallback = null, GameObject context = null)
        {
            // A null prefab is rejected before any state changes.
            if (prefab == null) throw new NullReferenceException("Cannot start building with null as prefab");

            if (onlyAllowedBuilding != null && prefab != onlyAllowedBuilding)
            {
                return;
            }

            // The hub is the Building component on the context object, or null when there is no
            // context.
            _placementContext.hub = context != null ? context.GetComponent<Building>() : null;

            if(_placementContext.hub != null)
                _placementContext.hub.SendMessage("OnStartBuildingInBuildMode", SendMessageOptions.DontRequireReceiver);

            currentPrefab = prefab;
            this.builtCallback = builtCallback;

            // For non-module prefabs with a road connection, the start rotation turns that
            // connection to face East. If the connection already faces East, a equals b and
            // GetDirection receives the identity rotation. Other prefabs keep the previous
            // rotation.
            if (!currentPrefab.module && currentPrefab.connectionManager)
            {
                var c = currentPrefab.connectionManager.connections.FirstOrDefault(x => x.network == "Road");
                if (c != null)
                {
                    var a = Tile.GetRotation(c.direction) * Vector3.forward;
                    var b = Tile.GetRotation(Direction.East) * Vector3.forward;
                    rotation = (Direction)Tile.GetDirection(Quaternion.FromToRotation(a, b));
                }
            }
        }

        public override void StartMode()
        {
            base.StartMode();

            InitVisualization();
            // The validator may be missing; Validate then checks only that the tile is on the map.
            _placementValidator = currentVisual.GetComponentInChildren<BuildingPlacementValidator>();
        }

        protected virtual void InitVisualization()
        {
            // The visual starts facing South, and _UpdatePreview eases its yaw toward rotation on
            // later frames.
            currentVisual = Building.CreateTemporaryVisualization(currentPrefab, Direction.South);
            currentHolo = new GameObject("BuildingHolo");
            var mf = currentHolo.AddComponent<MeshFilter>();
            var mr = currentHolo.AddComponent<MeshRenderer>();

            holoMesh = new Mesh();
            // Marked dynamic because UpdateHolo rewrites this mesh on every preview update.
            holoMesh.MarkDynamic();

            mf.sharedMesh = holoMesh;
            // Uses the copy made in Awake, so Awake must run before the mode starts.
            mr.sharedMaterial = _holoMaterialInstance;

            var inertia = currentVisual.AddComponent<SpringInertia>();
            inertia.stiffness = springStiffness;
            inertia.damping = springDamping;
            inertia.inertiaStrength = inertiaStrength;
        }

        public override void StopMode()
        {
            // The mode cannot stop during the drop; _Finish clears the falling flag before it
            // calls StopMode itself.
            if (isCurrentlyAnimatingFalling) return;

            base.StopMode();

            if (context.hub != null)
            {
                var button = context.hub?.GetComponent<OpenContextBasedUIOnClick>();
                var outline = context.hub.GetComponent<BuildingOutline>();

                // The hub's highlight is turned off only when the hub has no context UI already
                // open.
                if (outline && (button == null || button.alreadyExistingUI == null))
                {
                    outline.ToggleHighlight(false, false);
                }
            }

            if(_placementContext.hub != null)
                _placementContext.hub.SendMessage("OnStopBuildingInBuildMode", SendMessageOptions.DontRequireReceiver);

            if (currentVisual != null) Utils.Destroy(currentVisual);
            if (currentHolo != null) Utils.Destroy(currentHolo);

            if (currentPrefab != null)
            {
                // Clears the preview tiles in each network the prefab connects to, matching what
                // UpdateConnectivityTilesPreview drew.
                foreach (Connection connection in currentPrefab.connectionManager.connections)
                {
                    ConnectivityNetwork network = ConnectivityNetworkManager.instance.GetNetwork(connection.network);
                    if (network)
                    {
                        var layer = network.layers.FirstOrDefault(l => l.name == connectivityTilesPreviewLayer);
                        if (layer)
                        {
                            layer.RemoveAllTiles();
                        }
                    }
                }
            }

            if (SimpleTooltip.instance && SimpleTooltip.instance.gameObject.activeSelf)
                SimpleTooltip.CloseTooltip();

            context.hub = null;
            // With the prefab cleared, Update returns early until the next Prepare.
            currentPrefab = null;
            enabled = false;

            ui.SetActive(false);
            uiRotateOnly.SetActive(false);
            uiWithModules.SetActive(false);
        }

        protected override string billDescription
        {
            get { return string.Format("Built {0}", currentPrefab.buildingName); }
        }

        protected override bool Validate(out string str)
        {
            str = null;

            // A tile off the map fails with no error message; a validator failure reports the
            // validator's text.
            if (!Tile.IsValid(_x, _y)) return false;

            if (_placementValidator && !_placementValidator.ValidatePlacement(currentPrefab, Player.localPlayer, context, _index, rotation, _affectedIndices))
            {
                str = _placementValidator.GetValidationError();
                return false;
            }

            return true;
        }

        protected override double GetBuildCost()
        {
            // The cost depends on the tile index as well as the prefab and player.
            return currentPrefab.GetCostForActor(Player.localPlayer, _index);
        }

        #region INPUT

        protected override void UpdateInput()
        {
            // Skipping input during the drop keeps _x, _y, rotation and the footprint fixed for
            // _Finish.
            if (isCurrentlyAnimatingFalling) return;

            _x = MousePos.tileX;
            _y = MousePos.tileY;
            _index = MousePos.tileIndex;

            HandleRotationInput();

            _affectedIndices.Clear();
            // Fills the footprint for the current tile and rotation; validation, the hologram and
            // the game action all use this list.
            currentPrefab.topology.GetAffectedTiles(_index, rotation, _affectedIndices);
        }

        protected override object GetGameAction()
        {
            // This action refers to the prefab before placement; _Finish later sends another one
            // built from the created building.
            return new BuildingPlacedGameAction(currentPrefab,
                _affectedIndices);
        }

        protected override void Finish()
        {
            // Creation is deferred: UpdateScriptedFalling calls _Finish once the visual reaches
            // its target.
            StartScriptedFalling();
        }

        /// <summary>
        /// The order matters here. Will-be-built receivers run on the prefab before Create, cost is
        /// charged after the build event, and built receivers and the callback run before the
        /// follow-up mode is chosen, because StopMode clears the hub and the prefab.
        /// </summary>
        private void _Finish()
        {
            Building building = null;
            Utils.Invoke<Building, IBuildingWillBeBuiltCallbackReceiver>(currentPrefab, (x, y) => { x.OnWillBeBuilt(Player.localPlayer, y, _x, _y, rotation); });
            building = Building.Create(currentPrefab, _x, _y, rotation, Player.localPlayer, context.hub?.gameObject);

            // Only non-module buildings shake the camera.
            if (currentPrefab.GetComponent<Module>() == null)
                CameraManager.instance.activeMode.Shake(Vector2.up);

            if (building.buildingOwner == Player.localPlayer && AnalyticsManager.instance != null)
            {
                AnalyticsManager.instance.BuidingConstructed(building);

                if (building.category.IsInCategory(AnalyticsManager.instance.carFacilityCategory))
                {
                    AnalyticsManager.instance.CarFactoryConstructed(building);
                }
            }

            OnSomethingWasBuilt?.Invoke(building);    

            PlayPlacementVisualEffect(building);

            var totalBuildingCost = GetBuildCost();

            // Moves the cost from the local player's money agent to the State's agent, tagged as
            // building construction at the building's position.
            MoneyManager.instance.EasyMoneySend(Player.localPlayer.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(),
                totalBuildingCost, MoneyManager.instance.buildingConstructionCategory, building.transform.position);

            PlayPlacementClip(building);

            Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (x, y) => { x.OnBuilt(y); });
            builtCallback?.Invoke(building);

            var moduleOwner = building.GetComponent<ModuleOwner>();
            var buildModeInfo = currentPrefab.GetComponent<IBuildModeInfo>();
            // Duplicating needs the keep button held, a prefab that allows duplication or has no
            // build-mode info, and no active tutorial.
            var duplicate = InputManager.GetButton(keepBuildingButton) && (buildModeInfo == null || buildModeInfo.CanBeDuplicated()) && !TutorialManager.instance.isTutorialActive;
            var isHub = context.hub != null;
            var hasModules = moduleOwner != null;
            // A building that owns modules switches to module building if it can; otherwise the
            // hub's context UI opens and the mode stops. OpenContextUI runs before StopMode
            // because it reads the hub that StopMode clears.
            if (hasModules)
            {
                if (moduleOwner.canBuildModules)
                {
                    StopMode();
                    moduleOwner.StartBuildNode();
                }
                else
                {
                    OpenContextUI();
                    StopMode();
                }
            }
            else
            {
                if (isHub)
                {
                    // Inside a hub that can build modules, control returns to the hub's module
                    // node instead of duplicating.
                    var m = context.hub?.moduleOwner;
                    if (m != null && m.canBuildModules)
                    {
                        StopMode();
                        m.StartBuildNode();
                    }
                    else if(duplicate)
                    {
                        // When duplicating inside a hub, the hub's own prefab is prepared again,
                        // not the module that was just placed. It is read before StopMode, which
                        // clears the hub. No player or context is passed, so the hub context ends
                        // with StopMode.
                        var bin = context.hub?.GetComponent<Building>().prefab;
                        StopMode();
                        PrepareAndStart(bin);
                    }
                    else
                    {
                        OpenContextUI();
                        StopMode();
                    }
                }
                else if (!duplicate)
                {
                    StopMode();
                }
            }

            // _affectedIndices still holds the footprint used for this placement, because input
            // was frozen during the drop.
            BuildingPlacedGameAction action = new BuildingPlacedGameAction(building, _affectedIndices);
            NotifyGameActionPerformed(action);
        }

        /// <summary>
        /// Dust scales with the collider size. A 4 by 4 collider gives shape scale (1, 1, 1) and a
        /// perimeter of 16, so 100 particles. A 7 by 4 collider gives scale (2, 1, 1) and a
        /// perimeter of 22, so 137 particles.
        /// </summary>
        private void PlayPlacementVisualEffect(Building building)
        {
            if (!currentPrefab.spawnDust) return; 

            var c = building.GetComponent<BoxCollider>();
            Vector3 position = c.bounds.center;
            // The dust sits at the collider's horizontal centre but at the building's base height.
            position.y = building.transform.position.y;
            var particle = Instantiate(currentPrefab.spawnDust, position, building.transform.rotation);
            var shape = particle.shape;
            shape.scale = new Vector3((c.size.x - 1) / 3, (c.size.z - 1) / 3, 1);
            float perim = c.size.x * 2 + c.size.z * 2;
            int particleCount = (int)((perim / 16) * 100);
            particle.emission.SetBurst(0, new ParticleSystem.Burst(0, particleCount));
            particle.Play();
        }

        private void NotifyGameActionPerformed(object action)
        {
            var e = new GameActionPerformedEvent(action, Player.localPlayer);
            EventDispatcher.instance.DispatchEvent(e);
        }

        #region SCRIPTED FALLING
        private bool isCurrentlyAnimatingFalling;
        private Vector3 fallingTarget;

        private void StartScriptedFalling()
        {
            isCurrentlyAnimatingFalling = true;
            // The preview raised the visual by heightOffset above the ground or water height, so
            // this target puts it back at that height.
            fallingTarget = currentVisual.transform.position - Vector3.up * heightOffset;
        }

        private void UpdateScriptedFalling()
        {
            // Each frame closes a fixed fraction of the remaining gap, and unscaled time keeps
            // this running when the time scale is zero. At 60 frames per second with speed 7, the
            // factor is about 0.117, so a 1 unit gap closes to within 0.01 in about 37 frames.
            currentVisual.transform.position = Vector3.Lerp(currentVisual.transform.position,
                fallingTarget, Time.unscaledDeltaTime * fallingSpeed);

            if (Vector3.Distance(currentVisual.transform.position, fallingTarget) <= 0.01f)
            {
                isCurrentlyAnimatingFalling = false;
                _Finish();
            }
        }

        #endregion

        #endregion

        #region PREVIEW
        /// <summary>
        /// Previews each visible connection's path tiles in the network's preview layer.
        /// Connections are first grouped by network, so each layer is cleared once and does not
        /// erase an earlier connection's tiles. A path is placed only if the layer accepts it, and
        /// every tile gets the connection's tier.
        /// </summary>
        private void UpdateConnectivityTilesPreview(int x, int y)
        {
            var d = DictionaryPool<ConnectivityNetwork, ICollection<Tuple<List<int>, byte[], int[]>>>.Get();

            var m = currentPrefab.connectionManager;
            for (int i = 0; i < m.connections.Length; i++)
            {
                var con = m.connections[i];
                if (con.invisible) continue;
                var ilist = con.GetConnectionTiles(x, y, rotation, null);
                var ilist2 = con.GetConnectivities(rotation);
                var ilist3 = new int[ilist.Count];
                // Every tile of one connection has the same tier, copied per tile so the tier
                // array lines up with the tile list.
                for (int j = 0; j < ilist3.Length; ++j)
                    ilist3[j] = con.tier;
                var n = ConnectivityNetworkManager.instance.GetNetwork(con.network);
                ICollection<Tuple<List<int>, byte[], int[]>> list;
                if (!d.TryGetValue(n, out list))
                {
                    list = ListPool<Tuple<List<int>, byte[], int[]>>.Get();
                    d[n] = list;
                }
                list.Add(new Tuple<List<int>, byte[], int[]>(ilist, ilist2, ilist3));
            }
            foreach (var kv in d)
            {
                var net = kv.Key;
                var layer = net.layers.FirstOrDefault(l => l.name == connectivityTilesPreviewLayer);
                if (!layer) continue;
                layer.RemoveAllTiles();
                foreach (var tup in kv.Value)
                {
                    string error;
                    if (layer.ValidatePathPlacement(tup.obj1, out error))
                    {
                        layer.PlacePath(tup.obj1, null, tup.obj2);
                    }
                    var tiers = layer.GetComponent<TierModule>();
                    if (tiers)
                    {
                        for (int j = 0; j < tup.obj1.Count; ++j)
                        {
                            tiers.SetTier(tup.obj1[j], (byte)tup.obj3[j]);
                        }
                    }
                }
                // The dictionary types its values as ICollection, but the pool holds List
                // instances, hence the cast when returning them.
                ListPool<Tuple<List<int>, byte[], int[]>>.Return((List<Tuple<List<int>, byte[], int[]>>)kv.Value);
            }
            DictionaryPool<ConnectivityNetwork, ICollection<Tuple<List<int>, byte[], int[]>>>.Return(d);
        }

        /// <summary>
        /// Builds the hologram from the terrain faces of each footprint tile. Vertices are lifted
        /// 0.05 so the overlay sits just above the ground. Passing false to UploadMeshData keeps
        /// the mesh readable, because it is rewritten on the next update.
        /// </summary>
        private void UpdateHolo()
        {
            var verts = ListPool<Vector3>.Get();
            var normals = ListPool<Vector3>.Get();
            var uvs = ListPool<Vector2>.Get();
            var tris = ListPool<int>.Get();
            foreach (var index in _affectedIndices)
            {
                int x, y;
                Tile.GetCoordinates(index, out x, out y);
                TerrainHelper.GenerateTileFaces(x, y, verts, normals, uvs, tris);
            }
            for (int i = 0; i < verts.Count; ++i)
            {
                Vector3 vertex = verts[i];
                vertex.y += 0.05f;
                verts[i] = vertex;
            }

            holoMesh.SetVertices(verts);
            holoMesh.SetNormals(normals);
            holoMesh.SetUVs(0, uvs);
            holoMesh.SetIndices(tris.ToArray(), MeshTopology.Triangles, 0);
            holoMesh.RecalculateNormals();
            holoMesh.RecalculateBounds();
            holoMesh.UploadMeshData(false);

            ListPool<Vector3>.Return(verts);
            ListPool<Vector3>.Return(normals);
            ListPool<Vector2>.Return(uvs);
            ListPool<int>.Return(tris);
        }

        protected override void UpdatePreview(bool valid)
        {
            _holoMaterialInstance.color = valid ? okayColor : errorColor;
            _UpdatePreview();
        }

        private void _UpdatePreview()
        {
            UpdateUi();

            UpdateHolo();
            UpdateConnectivityTilesPreview(_x, _y);

            // h is the highest footprint tile and starts at 0; tiles off the map are skipped. With
            // tile heights 2 and 3, water at 2.5 and the default offset, the visual sits at 4.
            float h = 0;
            foreach (var index in _affectedIndices)
            {
                if (!Tile.IsValid(index)) continue;
                var o = World.Pos(index);
                if (h < o.y) h = o.y;
            }
            Vector3 pos = World.Pos(_x, _y);
            pos.y = Mathf.Max(h, World.Water.waterLevel) + heightOffset;
            currentVisual.transform.position = pos;

            var v = Tile.GetRotation((byte)rotation);
            // Yaw moves 40% of the way toward the target on each call, while pitch and roll are
            // kept, which gives a smooth turn.
            currentVisual.transform.rotation = Quaternion.Euler(new Vector3(currentVisual.transform.eulerAngles.x, Mathf.LerpAngle(currentVisual.transform.eulerAngles.y, v.eulerAngles.y, 0.4f), currentVisual.transform.eulerAngles.z));
        }

        private void UpdateUi()
        {
            var worldMouse = !Utils.IsPointerOverUI();
            if (!worldMouse)
            {
                ui.SetActive(false);
                uiRotateOnly.SetActive(false);
                uiWithModules.SetActive(false);
                return;
            }
            var buildModeInfo = currentPrefab.GetComponent<IBuildModeInfo>();
            // This flag is true only when build-mode info exists and refuses duplication, and it
            // selects the rotate-only panel.
            var duplicate = buildModeInfo != null && !buildModeInfo.CanBeDuplicated();
            var isHub = currentPrefab.GetComponent<ModuleOwner>() != null || context.hub != null;

            ui.SetActive(!duplicate && !isHub);
            uiRotateOnly.SetActive(duplicate);
            uiWithModules.SetActive(!duplicate && isHub);
            
            // The panel is anchored at the screen position of the valid footprint tile nearest the
            // camera, or at the pointer when no footprint tile is valid.
            var item = _affectedIndices
                .Where(i => Tile.IsValid(i))
                .Select(i =>
                {
                    var pos = World.Pos(i);
                    return new Tuple<float, Vector3>(Vector3.Distance(pos, CameraManager.instance.transform.position), pos);
                })
                .OrderBy(t => t.obj1)
                .FirstOrDefault();

            if (item == null)
            {
                ui.transform.position = InputManager.pointerPosition; 
            }
            else
            {
                ui.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, item.obj2); 
            }
            
            uiRotateOnly.transform.position = ui.transform.position;
            uiWithModules.transform.position = ui.transform.position;
        }

        private void HandleRotationInput()
        {
            var b = InputManager.GetButtonDown(_rotateButton);
            float axisInput = InputManager.GetAxisRaw(rotateBuildingAxis);

            // Not active when mouse buildings rotation is off in settings 
            if (!GameOptions.mouseBuildingRotation)
                axisInput = 0;

            // When mouse rotation is off in settings, the axis is zeroed and only the button can
            // rotate.
            bool rotate = b || !Mathf.Approximately(axisInput, 0);
            if (!rotate) return;

            int dir;
            // The button wins when both inputs fire. From 0 the button wraps to 3, and from 3 a
            // positive axis wraps to 0.
            if (b)
                dir = -1;
            else
                dir = (int) Mathf.Sign(axisInput);
            int d = (byte) rotation + dir;
            if (d < 0) d = 3;
            else if (d > 3) d = 0;
            rotation = (Direction) (byte) d;

            PlayRotateClip();
        }

        private Material _holoMaterialInstance;
        private Mesh holoMesh;

        protected override void Awake()
        {
            base.Awake();
            // Assigning here lets the instance getter skip its scene search.
            _instance = this;
            _holoMaterialInstance = new Material(holoMaterial);
        }

        public override void Update()
        {
            // The drop animation takes over Update completely until _Finish runs.
            if (isCurrentlyAnimatingFalling)
            {
                UpdateScriptedFalling();
                return;
            }

            if (currentPrefab == null)
            {
                return;
            }

            // While the pointer is over UI, only the panels refresh (UpdateUi hides them), and
            // input and preview processing is skipped.
            if (Utils.IsPointerOverUI())
            {
                UpdateUi();
                return;
            }
            else
                base.Update();
        }
        #endregion

        #region Sound
        private void PlayPlacementClip(Building building)
        {
            if (AudioManager.instance)
                AudioManager.instance.PlayBuildingPlacementClip(building);
        }

        private void PlayRotateClip()
        {
            if (AudioManager.instance)
                AudioManager.instance.PlayBuildingRotateClip();
        }
        #endregion

        private void OpenContextUI()
        {
            // Does nothing when there is no hub or the hub has no context UI component.
            var button = context.hub?.GetComponent<OpenContextBasedUIOnClick>();
            if (button != null)
                button.Open();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Destroys the material copy made in Awake.
            if (_holoMaterialInstance)
                Destroy(_holoMaterialInstance);
        }
    }
}
