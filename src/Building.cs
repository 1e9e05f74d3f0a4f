/*
 * Ties a placed structure to its owner, region, settlement and sub-components, and handles its
 * creation, ownership changes and demolition. Create instantiates a prefab at a tile and raises it
 * to the highest tile in its footprint. It also records the arguments needed to rebuild it from a
 * savegame, registers it, lays its network connections and then notifies listeners. ChangeOwner
 * and OnDemolish keep the owner's building collection, discoverers, modules and connection
 * networks in step. The demolition refund is derived from the cost stored at creation.
 * Sub-components are reached through LazyComponentRef fields, several of which CacheDependencies
 * resolves up front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using SVGImporter;

namespace ProjectAutomata {
	[SavegameEntityObject]
	[SavegameGameDataObject(gameDataType = "buildings")]
	public class Building : MonoBehaviour, IGameDataObject, IActorOwned, ICopyableSettings, IDemolishable, IGameDataLoadedListener, ICacheDependencyObject {

		[Header("Configuration")]
		[SavegameSerialized]
		public string buildingName;

		[SerializeField]
		string _buildingPanelName;

		[TextArea]
		public string description;
		[FormerlySerializedAs("BaseCost")] public float baseCost;
		public ParticleSystem spawnDust;

		public int    uiOrder;
		public SVGAsset svgIcon;
		[FormerlySerializedAs("UIicon"), FormerlySerializedAs("uiIcon")] public Sprite constructionBarIcon;
		public Sprite buildingPanelHeaderImage;

		[GameDataObjectProperty(typeof(AudioEvent))]
		public AudioEvent placementAudioEvent;

		[GameDataObjectProperty(typeof(BuildingTag))]
		public BuildingTag[] tags;

		[GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
		public DataCategory category;
		/// <summary>
		/// These objects are switched off in Create and toggled by UpdateBuilding when the working
		/// state changes.
		/// </summary>
		public GameObject[] onlyEnabledOnBuildingRunning;

		[GameDataObjectProperty(typeof(PermitType))]
		public PermitType buildPermit;

		[GameDataObjectProperty(typeof(PermitType)), SerializeField]
		PermitType _buyPermit;

		/// <summary>
		/// Falls back to the build permit when no buy permit is assigned.
		/// </summary>
		public PermitType buyPermit => !_buyPermit ? buildPermit : _buyPermit;

		[Header("Runtime Assigned")]
		public Building prefab;
		[SavegameSerialized]
		public Region region;
		[SavegameSerialized]
		public SettlementBase settlement;
		/// <summary>
		/// The owner is not serialized here; its GUID is kept in constructorParams[4], which Create
		/// sets and ChangeOwner updates.
		/// </summary>
		public IActor buildingOwner;

		/// <summary>
		/// tile and rotation are set by Create from its arguments, which are also stored in
		/// constructorParams.
		/// </summary>
		[NonSerialized]
		public int tile;
		[NonSerialized]
		public Direction rotation;

		[SavegameSerialized]
		public BuildingStateFlags buildingStateFlags;

		/// <summary>
		/// Lets UpdateBuilding act only when the working state flips, not every call.
		/// </summary>
		bool _workingStateLastFrame;

		Tagsonomy<BuildingTag> _tagsonomy;

		public string buildingPanelName {
			// A null or empty panel name falls back to buildingName.
			get => !string.IsNullOrEmpty(_buildingPanelName) ? _buildingPanelName : buildingName;
			set => _buildingPanelName = value;
		}

		/// <summary>
		/// Created from the tags array on first access.
		/// </summary>
		Tagsonomy<BuildingTag> tagsonomy => _tagsonomy ??= new Tagsonomy<BuildingTag>(tags);

		#region Sub components

		/// <summary>
		/// Each sub-component is fetched through LazyComponentRef.Get(this); CacheDependencies
		/// resolves several of these up front.
		/// </summary>
		LazyComponentRef<BuildingTopology>             _topology;
		LazyComponentRef<BuildingPlacementValidator>   _validator;
		LazyComponentRef<BuildingConnectionManager>    _connectionManager;
		LazyComponentRef<BuildingAnalysis>             _analysis;
		LazyComponentRef<IProductStorage>              _storage;
		LazyComponentRef<BuildingLogistics>            _logistics;
		LazyComponentRef<Module>                       _module;
		LazyComponentRef<ModuleOwner>                  _moduleOwner;
		LazyComponentRef<RecipeUser>                   _recipeUser;
		LazyComponentRef<Harvester>                    _harvester;
		LazyComponentRef<ResidentialBuilding>          _house;
		LazyComponentRef<AiBuildingPlacementEvaluator> _placementEvaluator;
		LazyComponentRef<ManualDestinationManager>     _manualDestinations;
		LazyComponentRef<BuildingOutline>              _outline;

		public BuildingTopology             topology            => _topology.Get(this);
		public BuildingPlacementValidator   validator           => _validator.Get(this);
		public BuildingConnectionManager    connectionManager   => _connectionManager.Get(this);
		public BuildingAnalysis             analysis            => _analysis.Get(this);
		public IProductStorage              storage             => _storage.Get(this);
		public BuildingLogistics            logistics           => _logistics.Get(this);
		public Module                       module              => _module.Get(this);
		/// <summary>
		/// Unity's implicit bool conversion makes these false when the component is absent.
		/// </summary>
		public bool                         isModule            => module;
		public ModuleOwner                  moduleOwner         => _moduleOwner.Get(this);
		public bool                         isModuleOwner       => moduleOwner;
		public RecipeUser                   recipeUser          => _recipeUser.Get(this);
		public Harvester                    harvester           => _harvester.Get(this);
		public ResidentialBuilding          house               => _house.Get(this);
		public AiBuildingPlacementEvaluator placementEvaluator  => _placementEvaluator.Get(this);
		public ManualDestinationManager     manualDestinations  => _manualDestinations.Get(this);
		public BuildingOutline              outline             => _outline.Get(this);

		#endregion

		/// <summary>
		/// Raised with the building, the demolisher and the owner the building had before
		/// demolition.
		/// </summary>
		public event Action<Building, IActor, IActor> onDemolish;
		/// <summary>
		/// Raised with the building, the old owner and the new owner.
		/// </summary>
		public event Action<IActorOwned, IActor, IActor> onOwnerChanged;

		[SavegameConstructorParams]
		public object[] constructorParams;

		/// <summary>
		/// Requires a current owner and the constructorParams array from Create. The event fires
		/// last, after collections, discoverers and modules already reflect the new owner.
		/// </summary>
		public void ChangeOwner(IActor newOwner) {
			var oldOwner = buildingOwner;
			buildingOwner = newOwner;
			constructorParams[4] = GuidMapper.instance.GetGUIDForObject(newOwner);
			
			oldOwner.buildings.Remove(this);
			buildingOwner.buildings.Add(this);

			UpdateDiscoverersAfterOwnerChanged();

			// Each module's ChangeOwner runs this same method, so modules that own modules pass
			// the new owner down as well.
			if (moduleOwner)
				foreach (var module in moduleOwner.modules) {
					module.building.ChangeOwner(newOwner);
				}

			onOwnerChanged?.Invoke(this, oldOwner, buildingOwner);
		}

		void UpdateDiscoverersAfterOwnerChanged() {
			// Only buildings that can be discovered need discoverers refreshed.
			if (GetComponent<IDiscoverable>() == null) return;
				
			// The local player and every AI player are checked, because any of their discoverers
			// may be in range of this tile.
			UpdateDiscoverersAfterOwnerChanged(Player.localPlayer);
			foreach (var aiPlayer in AiPlayerManager.instance.aiPlayers) {
				UpdateDiscoverersAfterOwnerChanged(aiPlayer);
			}
		}

		void UpdateDiscoverersAfterOwnerChanged(IActor actor) {
			// The explicit cast throws if an actor's collection is of another type.
			var acb = (ActorBuildingCollection)actor.buildings;
			foreach (var building in acb) {
				var discoverer = building.GetComponent<BuildingDiscoverer>();
				if (discoverer == null || !discoverer.IsWithinRange(tile)) continue;
				discoverer.UpdateDiscoverables(this);
			}
		}

		/// <summary>
		/// Savegame loading can rebuild the building through this constructor using
		/// constructorParams. Dependencies are cached before the topology is read. Notifications
		/// run last, so receivers see a registered, connected and owned building.
		/// </summary>
		[SavegameEntityConstructor]
		public static Building Create(Building prefab, int x, int y, Direction rotation, IActor owner, GameObject context = null) {
			
			var building = Instantiate(prefab, World.Pos(x, y), Tile.GetRotation((byte) rotation));
			building.transform.SetParent(SceneFolders.GetFolder("BuildingsFolder"), true);
			building.gameObject.SetActive(true);

			building.tile = Tile.GetIndex(x, y);
			building.rotation = rotation;

			building.CacheDependencies();

			// Running-only objects start disabled. _workingStateLastFrame starts false, so
			// UpdateBuilding leaves them off until the building works.
			foreach (var go in building.onlyEnabledOnBuildingRunning) {
				go.SetActive(false);
			}

			var affectedTiles = ListPool<int>.Get();
			if (building.topology)
				building.topology.GetAffectedTiles(affectedTiles);

			// Starts at the lowest float and rises to the highest footprint tile. For example,
			// tiles at heights 1.0 and 1.5 give 1.5. An empty footprint keeps the instantiated
			// height.
			float y_ = affectedTiles.Count == 0 ? building.transform.position.y : float.MinValue;

			foreach (var affectedTile in affectedTiles) {
				if (y_ < World.Pos(affectedTile).y)
					y_ = World.Pos(affectedTile).y;

				World.ResourceNodes.GetResource(affectedTile)?.HarvesterBuilt(building);
			}

			// Flattens the footprint's visuals; OnDemolish reverses this with false.
			World.Visuals.SetFlat(affectedTiles, true);
			ListPool<int>.Return(affectedTiles);
			
			var trans = building.transform;
			trans.position = new Vector3(trans.position.x, y_, trans.position.z);
			building.constructorParams = new object[6];
			building.constructorParams[0] = SavegamePrefabIdentifier.Create(typeof(Building), prefab.name);
			building.constructorParams[1] = x;
			building.constructorParams[2] = y;
			building.constructorParams[3] = rotation;
			building.constructorParams[4] = GuidMapper.instance.GetGUIDForObject(owner);
			// The context object is not kept for savegames.
			building.constructorParams[5] = null;

			building.name          = building.buildingName;
			building.prefab        = prefab;
			building.buildingOwner = owner;
			
			building.region = RegionManager.instance.GetRegionByTile(Tile.GetIndex(x, y));
			
			// The settlement is only assigned when the origin tile lies in a region.
			if (building.region != null) building.settlement = building.region.settlement;

			// Priced through the prefab for this owner and tile; refundAmount is derived from this
			// value.
			building.paidToBuild = prefab.GetCostForActor(owner, building.tile);

			BuildingManager.instance.Register(building);

			building.PlaceConnections();

			var techTreeUser = building.GetComponent<TechTreeUser>();
			if (techTreeUser) {
				techTreeUser.Initialize();
			}

			// owner must be non-null here, even though GetCostForActor accepts null.
			owner.buildings.Add(building);
			
			// DontRequireReceiver keeps SendMessage from logging an error when nothing handles the
			// message.
			if (context != null) {
				context.SendMessage("OnBuildingCreatedInContext", building, SendMessageOptions.DontRequireReceiver);
			}
			
			building.gameObject.SendMessage("OnBuildingCreated", SendMessageOptions.DontRequireReceiver);
			Utils.Invoke<Building, IBuildingCreatedCallbackReceiver>(building, (receiver, built) => receiver.OnCreated(built));
			return building;
		}

		/// <summary>
		/// For every visible connection whose network exists, claims its tiles on the network's
		/// reality layer for the owner. It also picks a tier for each tile when the layer has a
		/// TierModule.
		/// </summary>
		void PlaceConnections() {
			var connManager = connectionManager;
			for (var i=0; i<connManager.connections.Length; i++) {
				var conn = connManager.connections[i];
				if (conn.invisible) continue;

				var network = ConnectivityNetworkManager.instance.GetNetwork(conn.network);
				if (network == null) continue;

				Tile.GetCoordinates(tile, out var x, out var y);
				var connectionTiles = conn.GetConnectionTiles(x, y, rotation);
				var connectivities = conn.GetConnectivities(rotation);
				var tierModule = network.realityLayer.GetComponent<TierModule>();

				var direction = conn.GetConnectionDirection(rotation);
				for (var j = 0; j < connectionTiles.Count; j++) {
					// Without a tier module, tiles are placed with no tier bookkeeping.
					if (ReferenceEquals(tierModule, null)) {
						network.realityLayer.Place(connectionTiles[j], buildingOwner, connectivities[j]);
						continue;
					}
	
					// The existing tier at the tile, or -1 when the layer has nothing there.
					var tier1     = network.realityLayer.At(connectionTiles[j]) ? tierModule.GetTier(connectionTiles[j]) : -1;
					var connTile2 = connectionTiles[j];
					Tile.GetCoordinates(connTile2, out var connTile2X, out var connTile2Y);
					// Looks at the neighbour one step further along the connection direction.
					Tile.Move(ref connTile2X, ref connTile2Y, (byte) direction);
					var connTile2Index = Tile.GetIndex(connTile2X, connTile2Y);
					// An empty tile adopts a tiered neighbour's tier. Differing tiers fall back to
					// conn.tier, and equal tiers are kept. For example, tile 2 with neighbour 1
					// gives conn.tier, and tile -1 with neighbour 3 gives 3. A tile that already
					// has a tier keeps it when the neighbour is empty.
					if (network.realityLayer.At(connTile2Index)) {
						var tier2 = tierModule.GetTier(connTile2Index);
						if (tier1 < 0 && tier2 >= 0)
							tier1 = tier2;
						else if (tier1 != tier2)
							tier1 = conn.tier;
					} else if (tier1 < 0) {
						tier1 = conn.tier;
					}

					network.realityLayer.Place(connectionTiles[j], buildingOwner, connectivities[j]);
					tierModule.SetTier(connectionTiles[j], (byte) tier1);
				}
			}
		}

		/// <summary>
		/// Called from Create and OnGameDataLoaded. Sub-components that implement
		/// ICacheDependencyObject get to cache their own references too.
		/// </summary>
		public void CacheDependencies() {
			CacheDependency(ref _topology);
			CacheDependency(ref _validator);
			CacheDependency(ref _connectionManager);
			CacheDependency(ref _moduleOwner);
			CacheDependency(ref _recipeUser);
			CacheDependency(ref _harvester);
			CacheDependency(ref _house);
			CacheDependency(ref _placementEvaluator);
		}

		void CacheDependency<T>(ref LazyComponentRef<T> lazyRef) {
			var comp = lazyRef.Get(this);
			if (comp is ICacheDependencyObject cdo)
				cdo.CacheDependencies();
		}

		/// <summary>
		/// Builds a standalone preview object. It copies BuildingBehaviours that don't opt out and
		/// the prefab's child objects, optionally forces one material, applies the local player's
		/// unlock effects and rotates the result. The Building component itself is not a
		/// BuildingBehaviour, so it is not copied.
		/// </summary>
		public static GameObject CreateTemporaryVisualization(Building prefab, Direction rotation = Direction.South, Material replaceMaterial = null) {
			var visualization = new GameObject();
		
			var behaviours = ListPool<BuildingBehaviour>.Get();
			var comps      = ListPool<BuildingBehaviour>.Get();
			prefab.GetComponents(comps);
			foreach (var b in comps) {
				if (b.removeOnPreview) continue;
				behaviours.Add(Utils.CopyComponent(b, visualization));
			}
			ListPool<BuildingBehaviour>.Return(comps);

			// Initialization runs only after every behaviour has been copied onto the
			// visualization.
			foreach (var b in behaviours)
				b.InitializeAsPreview(prefab.gameObject, replaceMaterial);
			ListPool<BuildingBehaviour>.Return(behaviours);

			var governor              = prefab.GetComponent<BuildingVisuals>()?.visualization;
			var visualizationGovernor = visualization.GetComponent<BuildingVisuals>()?.visualization;

			var nestedPrefabs = ListPool<NestedPrefab>.Get();
			for (var i = 0; i < prefab.transform.childCount; i++) {
				var t = prefab.transform.GetChild(i);

				// The prefab's governor child is skipped only when the copied BuildingVisuals has
				// its own visualization set.
				if (visualizationGovernor && t.gameObject == governor)
					continue;

				// Children with a NestedPrefab anywhere beneath them are not copied.
				nestedPrefabs.Clear();
				t.GetComponentsInChildren(nestedPrefabs);
				if (nestedPrefabs.Count > 0)
					continue;

				var copy = Instantiate(t.gameObject, visualization.transform);
				copy.transform.localPosition = t.localPosition;
				copy.transform.localRotation = t.localRotation;
				copy.transform.localScale    = t.localScale;
			}
			ListPool<NestedPrefab>.Return(nestedPrefabs);

			if (replaceMaterial) {
				var rends = ListPool<Renderer>.Get();
				visualization.GetComponentsInChildren(rends);
				foreach (var r in rends)
					r.sharedMaterial = replaceMaterial;
				ListPool<Renderer>.Return(rends);
			}

			var techTreeUser = prefab.GetComponent<TechTreeUser>();
			techTreeUser?.TryApplyingUnlockEffects(visualization, Player.localPlayer.Get<ITechTreeAgent>());

			visualization.transform.rotation = Tile.GetRotation((byte) rotation);

			return visualization;
		}

		#region Tags
		public bool HasTag(BuildingTag tag) {
			return tagsonomy.HasTag(tag);
		}

		/// <summary>
		/// An empty argument list returns true.
		/// </summary>
		public bool HasAllTags(params BuildingTag[] tagsToCheck) {
			foreach (var tagToCheck in tagsToCheck)
				if (!tagsonomy.HasTag(tagToCheck))
					return false;
			return true;
		}

		/// <summary>
		/// An empty array returns false; the List overload below behaves the same.
		/// </summary>
		public bool HasAnyTag(BuildingTag[] tags) {
			foreach (var tag in tags)
				if (tagsonomy.HasTag(tag))
					return true;
			return false;
		}

		public bool HasAnyTag(List<BuildingTag> tags) {
			foreach (var tag in tags)
				if (tagsonomy.HasTag(tag))
					return true;
			return false;
		}

		public BuildingTag[] GetTags() {
			return tagsonomy.GetTags();
		}
		#endregion

		#region State Flags
		public bool IsStateFlagSet(BuildingStateFlags flag) {
			// True only when every bit of flag is set, so a combined flag needs all its parts and
			// a zero flag returns true.
			return (buildingStateFlags & flag) == flag;
		}

		public void SetStateFlag(BuildingStateFlags flag, bool value) {
			if (value)
				buildingStateFlags |= flag;
			else
				buildingStateFlags &= ~flag;
		}
		#endregion

		/// <summary>
		/// The name is trimmed and upper-cased, and newName must not be null. A name that is empty
		/// after trimming marks the generator as not using a custom name. Either way the generator
		/// is marked out of date.
		/// </summary>
		public void SetBuildingName(string newName) {
			buildingName = newName.Trim().ToUpper();
			var bng = GetComponent<BuildingNameGenerator>();
			if (bng) {
				bng.nameUpToDate      = false;
				bng.usingCustomName   = !string.IsNullOrEmpty(buildingName);
			}
		}

		public void OrientCameraOnMe() {
			CameraManager.instance.LookAt(this, LookAtMovementType.ANIMATED);
		}

		/// <summary>
		/// Sends a synthetic left click to every pointer-click handler in the building's hierarchy.
		/// </summary>
		public void FakeClick() {
			foreach (var onClick in GetComponentsInChildren<UnityEngine.EventSystems.IPointerClickHandler>()) {
				var ed = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) {
					button = UnityEngine.EventSystems.PointerEventData.InputButton.Left
				};
				onClick.OnPointerClick(ed);
			}
		}

		/// <summary>
		/// A null actor gets the unmodified baseCost. Otherwise a tech-tree cost replaces baseCost,
		/// and the actor's modifier is applied for the tile's region, which is null when tile is
		/// negative. For example, a tech cost of 80 with modifier 1.25 gives 100.
		/// </summary>
		public double GetCostForActor(IActor actor, int tile = -1) {
			if (ReferenceEquals(actor, null))
				return baseCost;
			
			float cost = baseCost;
			
			var ttr = actor.techTree;
			if (!ReferenceEquals(ttr,null))
				cost = (float) ttr.GetBuildingCost(this);

			Region region = default;
			if (tile >= 0)
				region = RegionManager.instance.GetRegionByTile(tile);

			cost *= actor.modifiers.GetBuildingCostModifier(this, region);

			return cost; 
		}

		public double GetLocalPlayerCost(int tile = -1) {
			return GetCostForActor(Player.localPlayer, tile);
		}
		
		public IActor GetControlledBy() {
			return buildingOwner;
		}

		void Awake() {
			// Resets the flags to UserEnabled alone before any other state is applied.
			buildingStateFlags = BuildingStateFlags.UserEnabled;

			if (topology) {
				topology.InitializeCollider();
			}
		}

		/// <summary>
		/// Working means both IsWorking and CanWork are set, and nothing happens unless that
		/// differs from the last call. Objects without particle systems are toggled active. Objects
		/// with particle systems are activated on start, but on stop they stay active and only stop
		/// emitting, so live particles finish.
		/// </summary>
		public void UpdateBuilding() {
			bool isWorking = IsStateFlagSet(BuildingStateFlags.IsWorking) && IsStateFlagSet(BuildingStateFlags.CanWork);
			if (_workingStateLastFrame == isWorking)
				return;
			_workingStateLastFrame = isWorking;
			
			var particleSystems = ListPool<ParticleSystem>.Get();
			foreach (var go in onlyEnabledOnBuildingRunning) {
	
				particleSystems.Clear();
				go.GetComponentsInChildren(particleSystems);
				if (particleSystems.Count == 0 || isWorking) {
					go.SetActive(isWorking);
					if (particleSystems.Count == 0)
						continue;
				}
				
				foreach (var ps in particleSystems) {
					if (ps.isEmitting != isWorking) {
						if (isWorking)
							ps.Play();
						else
							ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
					}
				}
			}
			ListPool<ParticleSystem>.Return(particleSystems);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public IActor GetOwner() {
			return buildingOwner;
		}

		/// <summary>
		/// Targets that aren't Buildings are ignored. Only the UserEnabled flag is copied, and the
		/// name passes through Utils.IncreaseIndex.
		/// </summary>
		public void WriteMySettingsTo(object other) {
			var otherBld = other as Building;
			if (otherBld == null)
				return;
			if ((buildingStateFlags & BuildingStateFlags.UserEnabled) != 0)
				otherBld.buildingStateFlags |= BuildingStateFlags.UserEnabled;
			else
				otherBld.buildingStateFlags &= ~BuildingStateFlags.UserEnabled;
			otherBld.SetBuildingName(Utils.IncreaseIndex(buildingName, false));
		}

		[SavegameSerialized]
		double paidToBuild;

		public double paidToBuildAmount {
			get {
				return paidToBuild;
			}
		}

		public double refundAmount {
			get {
				return GetDemolishRefundedAmount();
			}
		}

		public GameObject visualization => gameObject;
		public bool requiresPopup => true;
		public string groupName   => null;
		DataCategory IGameDataObject.category => category;

		public string demolishSound => "DemolishBuilding";

		/// <summary>
		/// Refunds three quarters of the build cost; for example, 200 paid gives 150.
		/// </summary>
		double GetDemolishRefundedAmount() {
			return paidToBuild * 0.75;
		}

		/// <summary>
		/// Resource nodes are told first and connections are removed while the footprint is still
		/// known. The owner is cleared before the event, which receives the former owner. The
		/// building is then deregistered and destroyed immediately. A current owner is required.
		/// </summary>
		public void OnDemolish(IActor demolisher) {
			// inform harvesters
			var affectedTiles = ListPool<int>.Get();
			topology.GetAffectedTiles(affectedTiles);
			foreach (var tile in affectedTiles) {
				World.ResourceNodes.GetResource(tile)?.HarvesterDemolished(this);
			}
			
			DemolishConnections(affectedTiles);

			World.instance?.visuals.SetFlat(affectedTiles, false);
			ListPool<int>.Return(affectedTiles);
			
			buildingOwner.buildings.Remove(this);
			var owner = buildingOwner;
			buildingOwner = null;
			onDemolish?.Invoke(this, demolisher, owner);
			BuildingManager.instance?.DeRegister(this);
			DestroyImmediate(gameObject);
		}

		/// <summary>
		/// Position and rotation are read back from the transform, and connection tiles come from
		/// the prefab's connection manager.
		/// </summary>
		void DemolishConnections(List<int> affectedTiles) {
			var connectionDirs     = ListPool<Direction>.Get();

			Tile.GetCoordinates(Tile.GetIndex(this.transform.position), out var x, out var y);
			var buildingDirection = (Direction) Tile.GetDirection(transform.rotation);

			foreach (var connIndices in prefab.connectionManager.GetConnectionIndices(x, y, buildingDirection, false, false)) {
				var network = ConnectivityNetworkManager.instance.GetNetwork(connIndices.network);
				if (ReferenceEquals(network, null)) continue;

				foreach (var tile in connIndices.tiles) {
					
					// Don't remove the tile if a neighbour building is placed there and we want to prevent demolishing
					// because we would demolish the other building as well.
					if (!connIndices.preventDemolish && network.realityLayer.GetOwner(tile) == buildingOwner) {
						// Avoid removing connections where we are the only tile left of the building
						var connectivityOfRemovedTile = Tile.GetDirCountFromConnectivity(network.realityLayer.GetConnectivity(tile));

						// A tile we own with at most one connection, or lying inside the
						// footprint, is removed outright.
						if (connectivityOfRemovedTile <= 1 || affectedTiles.Contains(tile)) {
							network.realityLayer.Remove(tile);

							continue;
						}
					}

					// Kept tiles lose only the directions that point into the footprint. For
					// example, a tile linked north and east, with east leading into the footprint,
					// keeps only north.
					connectionDirs.Clear();
					connectionDirs.AddRange(Tile.GetDirsFromConnectivity(network.realityLayer.GetConnectivity(tile)));
					connectionDirs.RemoveAll(direction => affectedTiles.Contains(Tile.Move(tile, direction)));

					network.realityLayer.SetConnectivity(tile, Tile.GetConnectivityFromDirs(connectionDirs));
					network.realityLayer.UpdateTile(tile);
				}
			}

			ListPool<Direction>.Return(connectionDirs);
		}

		/// <summary>
		/// Only turns off the demolish highlight; it does not remove the building.
		/// </summary>
		public void DestroyDemolishable() {
			demolishableRenderer.OnDisableHighlight();
		}
		
		LazyComponentRef<IDemolishableRenderer> _demolishableRenderer;

		public IDemolishableRenderer demolishableRenderer => _demolishableRenderer.Get(this);

		public void OnGameDataLoaded() {
			CacheDependencies();
			
			var listenerComps = ListPool<IGameDataLoadedListener>.Get();
			GetComponentsInChildren(listenerComps);
			foreach (var listener in listenerComps) {
				// Skipping itself prevents this method from calling itself endlessly, since the
				// building is also a listener in its own hierarchy.
				if ((object) listener == this) continue;

				listener.OnGameDataLoaded();
			}
			ListPool<IGameDataLoadedListener>.Return(listenerComps);
		}

		Transform IDemolishable.transform => transform;
	}
}
