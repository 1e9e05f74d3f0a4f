/*
 * Builds the game scene in two stages. Register makes the prefabs and prototypes and keeps them in
 * static fields. It also registers assets with GameData, reads the base content JSON through a
 * ContentLoader, points registered objects at what that content defined, calls each module's
 * Register, and copies GameData.instance.objects into the "GDB" game data. Setup builds the
 * scene's root objects (texts, managers, actors, camera, world, UI, loading screen and
 * initializer) from those prefabs and from looked-up data, hands the roots to each module's Setup,
 * and activates them together. Register must run before Setup, which reads its static fields and
 * the loaded content. LoadingLog writes the loading screen's progress to the log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Path = System.IO.Path;
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The game scene as a C# setup: the world with its parts, its initializer and loading screen, the managers, the state and the
	/// local player, the camera and the HUD. Registering it also puts in place, once, the prototypes and prefabs that the game's code
	/// loads, and reads the base content in data/base through the game's content loader, before the mods.
	/// </summary>
	public static class GameScene
	{
		/// <summary>
		/// Filled by Register and read by Setup; until Register has run they are null, and Setup
		/// would hand nulls to the world visuals, the region manager, the label manager and the
		/// popup manager.
		/// </summary>
		static GameObject basePrefabs, labelPrefab, terrainPrefab, waterPrefab, drapePrefab, waterDrapePrefab;
		static RegionBorderRenderer borderPrefab;
		static PopupMessage popupPrefab;

		/// <summary>
		/// The order of steps matters: the asset kinds and prototypes go into GameData before
		/// LoadBaseContent runs, and every line after it that looks up loaded content by name (the
		/// "ore" product, the "Road" network, the "town" type) only works once that content has
		/// been read.
		/// </summary>
		public static void Register()
		{
			// Setup is passed here, not called; the scene's objects are built in Setup, while the
			// prefabs below are built now.
			SceneManager.RegisterScene("game", Setup);
			// Parent of the base content's prefabs: LoadBaseContent gives it to the mod loader as
			// its prefab folder, and later steps search its children, inactive ones included.
			basePrefabs = EngineLoop.NewPrefab("Base content");

			// Only the terrain mesh gets a collider, placed on the "WorldPerfect" layer; water and
			// the two drapes only render.
			terrainPrefab = MeshPrefab("Terrain", true);
			waterPrefab = MeshPrefab("Water", false);
			drapePrefab = MeshPrefab("Drape", false);
			waterDrapePrefab = MeshPrefab("WaterDrape", false);
			GameObject border = EngineLoop.NewPrefab("RegionBorder");
			borderPrefab = border.AddComponent<RegionBorderRenderer>();
			// The border's LineRenderer goes into the "renderer" field through Set, which finds
			// the field by reflection, private fields included.
			Set(borderPrefab, "renderer", border.AddComponent<LineRenderer>());

			// Asset kinds that have no content-creation model: the permit, the settlement tiers, the ore node with its generation and its
			// look in the theme, the recipe graph, the product category and the player colours.
			PermitType full = Asset<PermitType>("full", p => p.displayName = "Full permit");
			// Ranges follow array order: village 0 to 50000 with tierId 0, town 50000 to 1000000
			// with tierId 1, and neither needs products. The array is kept so the houses
			// collection can reuse both tiers after loading.
			SettlementTier[] tiers = { Asset<SettlementTier>("village", t => { t.tierName = "Village"; t.tierId = 0; t.threshold = new RangedInt(0, 50000); t.neededProducts = new SettlementTier.RandomProductAmount[0]; }),
				Asset<SettlementTier>("town", t => { t.tierName = "Town"; t.tierId = 1; t.threshold = new RangedInt(50000, 1000000); t.neededProducts = new SettlementTier.RandomProductAmount[0]; }) };
			GameObject ore = EngineLoop.NewPrefab("ore");
			ResourceNode node = ore.AddComponent<ResourceNode>();
			node.visuals = ore.AddComponent<ResourceNodeVisuals>();
			// Ore spawns at density 2 to 3 within radius 1 to 3, and the map holds three initial
			// amount ranges, each 10 to 20.
			node.generation = Asset<ResourceNodeGeneration>("ore", g => { g.minDensity = 2; g.maxDensity = 3; g.spawnRadius = new RangedInt(1, 3); g.initialAmountMap = new[] { new RangedInt(10, 20), new RangedInt(10, 20), new RangedInt(10, 20) }; });
			// The default theme shows this ore node with a "rock" prefab.
			Theme theme = Asset<Theme>("default", t => { t.displayName = "Default"; t.resourceNodeVisualizations.Add(new Theme.ResourceNodeVisualizations { resourceNode = node, visualizations = { EngineLoop.NewPrefab("rock") } }); });
			// The node is registered before its resourceProduct is set; the assignment after
			// loading changes this same object.
			foreach (UnityEngine.Object asset in new UnityEngine.Object[] { full, tiers[0], tiers[1], node, theme, Asset<RecipeDatabase>("recipes", r => { }),
				Asset<ProductCategory>("products", c => c.categoryName = "Products"),
				Asset<PlayerColors>("colors", c => c.colors = new[] { Color.blue, Color.red, Color.green, Color.yellow, Color.magenta, Color.cyan }) })
				GameData.instance.RegisterObject(asset);

			// The prototypes that the settlement and building models clone; a settlement searches its building places with a placement finder.
			GameObject settlement = EngineLoop.NewPrefab("SettlementPrototype");
			// ActorPlacementFinder has to be among these parts, since the next line reads it with
			// GetComponent.
			foreach (Type part in new[] { typeof(Settlement), typeof(ActorBuildingQueue), typeof(ActorPlacementFinder), typeof(SettlementGrowth), typeof(SettlementContractManager), typeof(SettlementNeedsFulfiller), typeof(SettlementProductStatistics), typeof(SettlementAdvancement), typeof(DummyActorModifiers) })
				settlement.AddComponent(part);
			// Chained assignment: the new breadth-first finder is stored in the settlement's
			// ActorPlacementFinder and kept in a local, so its validator and evaluator can be set
			// here and the validator's network after loading.
			PlacementFinder finder = settlement.GetComponent<ActorPlacementFinder>().placementFinder = ScriptableObject.CreateInstance<BreadthFirstSearchPlacementFinder>();
			finder.validator = ScriptableObject.CreateInstance<PlacementValidator>();
			finder.evaluator = ScriptableObject.CreateInstance<PlacementEvaluator>();
			// The settlement prototype is registered under a Resources path.
			Resources.Register("Prototypes/SettlementPrototype", settlement);

			// The label prefab goes to the ObjectLabelManager in Setup. The popup prefab, with a
			// UI Text for its text, goes to the TextPopupManager.
			labelPrefab = EngineLoop.NewPrefab("ObjectLabel");
			labelPrefab.AddComponent<RectTransform>();
			labelPrefab.AddComponent<TrackGameObject>();
			labelPrefab.AddComponent<TextMeshProUGUI>();
			popupPrefab = EngineLoop.NewPrefab("TextPopup").AddComponent<PopupMessage>();
			popupPrefab.text = popupPrefab.gameObject.AddComponent<UnityEngine.UI.Text>();

			GameObject building = EngineLoop.NewPrefab("BuildingPrototype");
			foreach (Type part in new[] { typeof(Building), typeof(BuildingTopology), typeof(BuildingConnectionManager), typeof(OpenBuildingPanelOnClick), typeof(BuildingPlacementValidator), typeof(BuildingNameGenerator) })
				building.AddComponent(part);
			// An empty tags array rather than null.
			building.GetComponent<Building>().tags = new BuildingTag[0];
			// Inactive, as Building.Create activates each building it makes.
			building.SetActive(false);
			Resources.Register("Prototypes/BuildingPrototype", building);
			// Art: a blank visualization and dust, found by name among the internal assets.
			Resources.Register("__RUNTIME__/blank", EngineLoop.NewPrefab("blank"));
			GameObject dust = EngineLoop.NewPrefab("dust");
			dust.AddComponent<ParticleSystem>();
			Resources.Register("__RUNTIME__/dust", dust);

			// These two modules register before the base content is read and the ones further down
			// after it. Moving a call across LoadBaseContent changes whether the loaded assets
			// exist when it runs.
			Systems.Register();
			Production.Register();
			LoadBaseContent();
			// The leaving and parking path nodes that the editor's Initialize Additiona Paths command bakes into a building prefab.
			foreach (BuildingConnectionManager connections in basePrefabs.GetComponentsInChildren<BuildingConnectionManager>(true)) connections.InitializeAdditionaPaths();
			// What refers to the base content: the town's (so far empty) house collection, the ore's product, the road that settlements build on.
			GameData.instance.RegisterObject(Asset<SettlementResidentialPrefabCollection>("houses", c => { c.type = Data<SettlementType>("town"); c.tiers = tiers.ToList(); c.prefabs = new List<Building>(); }));
			// The "ore" product only exists once the base content has been read, so the node gets
			// it here.
			node.resourceProduct = Data<ProductDefinition>("ore");
			// Chained assignment: the same "Road" network goes to the placement validator and to
			// the ActorBuildingQueue of the loaded "settlement" asset.
			finder.validator.network = Data<Settlement>("settlement").GetComponent<ActorBuildingQueue>().network = Data<ConnectivityNetwork>("Road");
			foreach (ConnectivityNetworkLayerVisualizations viz in basePrefabs.GetComponentsInChildren<ConnectivityNetworkLayerVisualizations>(true))
			{
				// Each layer visualization under the base prefabs, inactive ones included, gets
				// empty arrays.
				viz.visualizationConnectivityConcatLayers = new ConnectivityNetworkLayer[0];
				viz.visualizationSuppressors = new ConnectivityNetworkLayer[0];
			}
			// Module registers that can rely on the loaded base content.
			Buildings.Register();
			Contracts.Register();
			Networks.Register();
			Economy.Register();
			GameTools.Register();
			WorldScene.Register();
			Ai.Register();
			Transport.Register();
			Warehouses.Register();
			Scenario.Register();
			Choices.Register();
			Towns.Register();
			Screens.Register();
			// The base content is the game's own, held by the game data asset as a built game holds it, so each start has it.
			Resources.Load<GameData>("GDB").objects = GameData.instance.objects.ToList();
		}

		/// <summary>The base content, read like a mod's content folder; models that build game objects put them under the base prefab folder.</summary>
		static void LoadBaseContent()
		{
			// The loader's mod loader becomes ModLoader.instance only while the files load and is
			// reset to null afterwards. GameTools.MainMenuSetup returns early when instance is
			// null.
			ContentLoader content = basePrefabs.AddComponent<ContentLoader>();
			content.modLoader.prefabFolder = basePrefabs;
			content.modLoader.assets.Prepare();
			ModLoader.instance = content.modLoader;
			content.StartLoadingMod();
			// Reads every *.json in persistentDataPath/base/content, sorted by full path with the
			// default string order, so "a.json" loads before "b.json" on every start. A missing
			// folder makes Directory.GetFiles throw.
			foreach (string file in Directory.GetFiles(Path.Combine(Application.persistentDataPath, "base", "content"), "*.json").OrderBy(f => f))
				content.LoadContent(file);
			// StartLoadingMod and FinishLoadingMod bracket the LoadContent calls.
			content.FinishLoadingMod();
			ModLoader.instance = null;
		}

		// A serialized field that the code keeps private, set as the scene's own data sets it.
		internal static void Set(object o, string field, object value)
		{
			// Walks from the object's runtime type up through its base types. DeclaredOnly finds a
			// private field only in the class that declares it, so a field declared by a base
			// class is reached at that level. For Set(zoom, "_suppressingBuildModes", …)
			// CameraZoomController is checked first. If no class declares the name, type becomes
			// null and the next GetField throws a NullReferenceException.
			Type type = o.GetType();
			while (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null) type = type.BaseType;
			// The lookup runs again on the type that was found. A value of the wrong type makes
			// FieldInfo.SetValue throw an ArgumentException.
			type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).SetValue(o, value);
		}

		static GameObject MeshPrefab(string name, bool collider)
		{
			GameObject prefab = EngineLoop.NewPrefab(name);
			prefab.AddComponent<MeshFilter>();
			prefab.AddComponent<MeshRenderer>();
			if (collider)
			{
				prefab.AddComponent<MeshCollider>();
				prefab.layer = LayerMask.NameToLayer("WorldPerfect");
			}
			return prefab;
		}

		/// <summary>
		/// Passes T's simple name, e.g. "TimeManager", to Child and adds T to the object it
		/// returns.
		/// </summary>
		static T Manager<T>(GameObject parent) where T : Component => Child(typeof(T).Name, parent).AddComponent<T>();

		/// <summary>
		/// Binds a text label to a field or a property. A member that isn't a FieldInfo is cast to
		/// PropertyInfo, so a MethodInfo would throw an InvalidCastException.
		/// </summary>
		static void BoundLabel(string name, GameObject parent, MemberInfo member)
		{
			TextMeshProUGUI label = Label(name, parent);
			DataBindingTMProTextLeaf leaf = label.gameObject.AddComponent<DataBindingTMProTextLeaf>();
			leaf.text = label;
			leaf.targetField = member is FieldInfo field ? SerializableFieldPropertyInfo.Get(field) : SerializableFieldPropertyInfo.Get((PropertyInfo)member);
		}

		/// <summary>
		/// Order matters: roots and managers are made first, the modules' Setup calls add to them,
		/// and Activate comes last.
		/// </summary>
		public static void Setup()
		{
			// The texts of loading and of the edit modes.
			GameObject texts = Root("LocalizedTextTable");
			// The {0} and {1} placeholders are format slots that the strings' users fill in.
			LocalizedTextTable table = texts.AddComponent<LocalizedTextTable>();
			table.managingTheMap = "Managing the map ({0})";
			table.makingSureTheMapIsOk = "Making sure the map is OK";
			table.preparingWorld = "Preparing the world";
			table.creatingTheMap = "Creating the map ({0})";
			table.placingObjects = "Placing objects";
			table.placingResources = "Placing resources";
			table.mapCleanUp = "Cleaning up the map";
			table.startingUp = "Starting up";
			table.loadingInterface = "Loading the interface";
			table.checkingSavegameIntegrity = "Checking the savegame";
			table.freeplayModeInit = "Starting free play";
			table.missingPermit = "Missing permit";
			table.cannotAfford = "Cannot afford";
			table.placingPath = "Placing path";
			table.invalidPlacement = "Invalid placement: {0}";
			table.cannotBuildHereError = "Cannot build here";
			table.cannotConnectError = "Cannot connect {0} to {1}";
			table.emptyPathError = "Empty path";
			table.logisticalPermitRequiredError = "Logistical permit required";
			table.cannotTerraform = "Cannot terraform";
			table.terraformingBlocked = "Terraforming blocked";

			GameObject managers = Root("Managers");
			Manager<GameParametersManager>(managers);
			Manager<EventDispatcher>(managers);
			TimeManager time = Manager<TimeManager>(managers);
			// One real second per game day at speed factor 1.
			time.secondsPerDay = 1f;
			Manager<MoneyManager>(managers);
			Manager<ActorManager>(managers);
			RegionManager regions = Manager<RegionManager>(managers);
			// The region, border and config fields are private serialized fields, so they are set
			// through Set.
			Set(regions, "_regionPrefab", Data<Region>("region"));
			Set(regions, "_borderPrefab", borderPrefab);
			Set(Manager<SettlementManager>(managers), "_config", Data<SettlementConfig>("townconfig"));
			Manager<PermitManager>(managers).fullPermit = Data<PermitType>("full");
			NotificationManager notifications = Manager<NotificationManager>(managers);
			Set(notifications, "_categorySpecifications", new[] { Data<NotificationCategorySpecification>("notifications") });
			Set(notifications, "storageFullSpecifications", new NotificationSpecification[0]);
			Set(notifications, "missingInputSpecifications", new NotificationSpecification[0]);
			GlobalMarket market = Manager<GlobalMarket>(managers);
			Set(market, "_ignoredProducts", new ProductDefinition[0]);
			market.priceModifierFormula = Data<Formula>("marketmodifier");
			Set(Manager<PathRebuildManager>(managers), "_roadPrefab", Data<ConnectivityNetwork>("Road").gameObject);
			PollutionManager pollution = Manager<PollutionManager>(managers);
			ComputePollutionStrategy pollutionStrategy = pollution.gameObject.AddComponent<ComputePollutionStrategy>();
			pollutionStrategy.shader = new ComputeShader { name = "Pollution" };
			pollution.pollutionStrategy = pollutionStrategy;
			Manager<WorldEventManager>(managers).spawnChanceModifiers = new List<WorldEventManager.SpawnChanceModifier>();
			WolrdEventObjectiveManager objectives = Manager<WolrdEventObjectiveManager>(managers);
			// The objective checkers' parent is the manager's own transform.
			objectives._objectiveCheckers = objectives.transform;
			SpeedControls speed = Manager<SpeedControls>(managers);
			// Three levels, 1, 2 and 4. The HUD loop makes one button per entry, so the buttons
			// Speed1 to Speed3 follow this array's length.
			speed.speedLevels = new[] { 1f, 2f, 4f };
			speed.speedButtons = new InputButton[0];
			speed.playOnLevelChange = new List<AudioEvent>();
			// Each type gets its own child, named after the type, under Managers.
			foreach (Type manager in new[] { typeof(ScenarioManager), typeof(TutorialManager), typeof(TechTreeManager), typeof(StaticBatching), typeof(BuildingManager),
				typeof(DemolishManager), typeof(ConnectivityNetworkManager), typeof(VehicleManager), typeof(SavegameManager), typeof(TrafficManager),
				typeof(AchievementManager), typeof(AuctionsManager), typeof(EndGameManager), typeof(HelpManager), typeof(PathValidationManager),
				typeof(PassivePollutionEffectManager), typeof(PrAndMarketingManager), typeof(PrefabPool), typeof(ProductionStatsTracker), typeof(ResourceRespawnManager),
				typeof(TrafficHeatmapManager), typeof(TransportVisualizationManager), typeof(VehicleMovementManager), typeof(AutosaveManager), typeof(QuicksaveManager),
				typeof(OverpassManager), typeof(MapOverlayManager), typeof(EscapeControl), typeof(ComponentLodManager), typeof(AudioManager),
				typeof(AnalyticsManager) })
				Child(manager.Name, managers).AddComponent(manager);
			Manager<MousePos>(managers);
			// The managers that keep themselves over scene loads, root objects as DontDestroyOnLoad needs.
			GameObject updates = Root(nameof(CustomUpdateManager)), playtime = Root(nameof(PlaytimeRecorder));
			updates.AddComponent<CustomUpdateManager>();
			playtime.AddComponent<PlaytimeRecorder>();
			// AI turns are scheduled round robin, and the shared pathfinder uses the "Road"
			// network.
			Manager<AiPlayerManager>(managers).schedulingStrategy = ScriptableObject.CreateInstance<RoundRobinAiSchedulingStrategy>();
			Manager<AiPlayerSharedPathfinder>(managers).network = Data<ConnectivityNetwork>("Road");

			GameObject actors = Root("Actors");
			GameObject state = Child("State", actors);
			state.AddComponent<State>();
			// The state pays from unlimited money; the player's MoneyAgent keeps its defaults.
			state.AddComponent<MoneyAgent>().infiniteMoney = true;
			state.AddComponent<DummyActorModifiers>();
			// What the buildings that it gets (a bankrupt rival's unsold assets) read of their owner: its logistics rules, all open.
			state.AddComponent<FullyUnlockedTechTreeLogistics>();
			GameObject player = Child("Player", actors);
			player.AddComponent<HumanPlayer>();
			player.AddComponent<MoneyAgent>();
			player.AddComponent<ActorModifiers>();
			foreach (Type part in new[] { typeof(WorldEventAgent), typeof(TechTreeAgent), typeof(ContractsAgent), typeof(CompanyStats), typeof(ActorStatisticsAgent),
				typeof(LogisticNetworkAgent), typeof(RegionPurchaseAgent), typeof(BankruptcyAgent), typeof(HqRelocation), typeof(AuctionsAgent), typeof(CompanySharesAgent),
				typeof(LocalPlayerPurchaseOfferAgent), typeof(PollutionEffectsHandler), typeof(TransportPriorityOverride) })
				player.AddComponent(part);
			// The player's logistic requests are resolved by a SmartRequestResolver instance.
			player.GetComponent<LogisticNetworkAgent>().resolver = ScriptableObject.CreateInstance<SmartRequestResolver>();
			LoansAgent loans = player.AddComponent<LoansAgent>();
			loans.starterLoan = Data<LoanInfo>("starterloan");
			// Chained assignment: all three bill categories are the same "loans" category.
			loans.starterLoanBillCategory = loans.loansTakenRepayedBillCategory = loans.loanPaymentsBillCategory = Data<MoneyBillCategory>("loans");

			GameObject camera = Root("Main Camera");
			camera.tag = "MainCamera";
			Camera cam = camera.AddComponent<Camera>();
			GameObject modes = Child("Modes", camera);
			// Rotation, zoom and movement controllers sit on the locked mode's object. Zoom is
			// made first because both the movement controller and the mode refer to it. The empty
			// input handlers are replaced in GameTools.Camera by the keyboard and edge handlers.
			LockedCameraMode locked = Child("Locked", modes).AddComponent<LockedCameraMode>();
			locked.rotationController = locked.gameObject.AddComponent<CameraRotationController>();
			CameraZoomController zoom = locked.gameObject.AddComponent<CameraZoomController>();
			Set(zoom, "_suppressingBuildModes", new BuildMode[0]);
			CameraMovementController movement = locked.gameObject.AddComponent<CameraMovementController>();
			Set(movement, "zoomController", zoom);
			Set(movement, "inputHandlers", new CameraMovementInputHandler[0]);
			Set(locked, "zoomController", zoom);
			Set(locked, "movementController", movement);
			FlybyCameraMode flyby = Child("Flyby", modes).AddComponent<FlybyCameraMode>();
			TopDownCameraMode topDown = Child("TopDown", modes).AddComponent<TopDownCameraMode>();
			Set(flyby, "_type", CameraModeType.FLYBY);
			Set(topDown, "_type", CameraModeType.TOPDOWN);
			// Each mode gets its own profile with a ColorGrading setting, named after the mode's
			// object: "Locked", "Flyby" or "TopDown".
			foreach (CameraMode mode in new CameraMode[] { locked, flyby, topDown })
				Set(mode, "_postProcessingProfile", Asset<UnityEngine.Rendering.PostProcessing.PostProcessProfile>(mode.name, p => p.settings.Add(ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.ColorGrading>())));
			CameraManager cameraManager = camera.AddComponent<CameraManager>();
			Set(cameraManager, "_targetCamera", cam);
			Set(cameraManager, "_techTreeUI", Child("TechTree", camera, false));
			// Two separate PostProcessVolume components on the camera: the first is the normal
			// volume, the second the override volume.
			Set(cameraManager, "_postProcessingVolume", camera.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>());
			Set(cameraManager, "_overridePostProcessingVolume", camera.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>());
			Set(cameraManager, "_postProcessingLayer", camera.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>());
			Set(cameraManager, "_hbao", camera.AddComponent<HBAO>());
			Set(cameraManager, "_lockedMode", locked);
			Set(cameraManager, "_flybyMode", flyby);
			Set(cameraManager, "_topDownMode", topDown);
			// Three sharpness levels: 0.5, 1 and 1.5.
			Set(cameraManager, "_sharpnessIntensity", new[] { 0.5f, 1f, 1.5f });

			GameObject world = Root("World");
			world.AddComponent<World>();
			WorldVisuals visuals = world.AddComponent<WorldVisuals>();
			visuals.regionMaterial = new Material((Shader)null) { name = "Terrain" };
			visuals.waterMaterial = new Material((Shader)null) { name = "Water" };
			visuals.regionMeshPrefab = terrainPrefab;
			visuals.waterMeshPrefab = waterPrefab;
			visuals.drapePrefab = drapePrefab;
			visuals.waterDrapePrefab = waterDrapePrefab;
			// The remaining world parts, all on the World object.
			foreach (Type part in new[] { typeof(WorldHeight), typeof(WorldWater), typeof(WorldBiomes), typeof(WorldBlock), typeof(WorldResourceNodes), typeof(WorldNetworks), typeof(Terraforming), typeof(WormholeManager) })
				world.AddComponent(part);

			// The interface: the managers that own canvases, and the HUD with the date and the balance (through the game's data bindings) and the speed
			// buttons; a new world starts paused, and time runs once a speed is chosen.
			GameObject ui = Root("UI");
			// The UI root carries a RectTransform and a Canvas, and it is also the UIManager's
			// uiRoot.
			ui.AddComponent<RectTransform>();
			ui.AddComponent<Canvas>();
			UIManager uiManager = Manager<UIManager>(ui);
			uiManager.uiRoot = ui;
			uiManager.toggleUiIgnored = new Canvas[0];
			Set(Manager<FullscreenPanelManager>(ui), "_entries", new FullscreenPanelManager.FullscreenPanelConfigEntry[0]);
			Manager<WindowManager>(ui);
			GameObject icons = Child("ObjectIconManager", ui);
			icons.AddComponent<RectTransform>();
			icons.AddComponent<Canvas>();
			Set(icons.AddComponent<ObjectIconManager>(), "content", icons.GetComponent<RectTransform>());
			GameObject labels = Child("ObjectLabelManager", ui);
			labels.AddComponent<RectTransform>();
			ObjectLabelManager labelManager = labels.AddComponent<ObjectLabelManager>();
			labelManager.objectLabelPrefab = labelPrefab;
			// Labels show only for regions, resources and headquarters, the flags combined with |.
			Set(labelManager, "showMode", ObjectLabelType.REGION | ObjectLabelType.RESOURCE | ObjectLabelType.HEADQUARTER);
			TextPopupManager popups = Manager<TextPopupManager>(ui);
			popups.textPopupPrefab = popupPrefab;
			// Eight popups pooled at the start, each animating for 1 second. Both curves are the
			// same linear 0-to-1 curve object.
			popups.initialPoolCapacity = 8;
			popups.animationTime = 1f;
			popups.transparencyCurve = popups.yPositionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			GameObject hud = Child("HUD", ui);
			GameObject date = Child("Date", hud);
			// The date label reads TimeManager.dateVisual; the money label reads
			// MoneyOverviewUI.balanceString, with the overview on the Money object itself.
			date.AddComponent<DataBindingStaticRoot>().boundObject = time;
			BoundLabel("DateLabel", date, typeof(TimeManager).GetField(nameof(TimeManager.dateVisual)));
			GameObject money = Child("Money", hud);
			money.AddComponent<DataBindingStaticRoot>().boundObject = money.AddComponent<MoneyOverviewUI>();
			BoundLabel("MoneyLabel", money, typeof(MoneyOverviewUI).GetProperty(nameof(MoneyOverviewUI.balanceString)));
			GameObject speedButtons = Child("Speed", hud);
			SpeedControlsViewModel speedView = speedButtons.AddComponent<SpeedControlsViewModel>();
			speedView.pauseButton = speedButtons.AddComponent<LoopAnimationController>();
			speedView.pauseButton.components = new List<AnimationComponent>();
			// Pause uses PAUSE_SPEED_LEVEL, not an index into speedLevels.
			UIButton("Pause", speedButtons, () => speedView.SetLevel(SpeedControls.PAUSE_SPEED_LEVEL));
			for (int level = 0; level < speed.speedLevels.Length; level++)
			{
				// A copy of the loop variable made on each pass. With level captured directly, all
				// three lambdas would share one variable and call SetLevel(3) after the loop ends.
				// With the copy, the buttons Speed1, Speed2 and Speed3 call levels 0, 1 and 2.
				int l = level;
				UIButton("Speed" + (level + 1), speedButtons, () => speedView.SetLevel(l)).gameObject.AddComponent<SVGImporter.SVGImage>();
			}

			// Economy.Setup runs before the loading screen and initializer exist, and the other
			// modules' Setup runs after.
			Economy.Setup(managers, actors, hud);

			GameObject loading = Root("LoadingScreen");
			loading.AddComponent<WorldLoadingScreen>();
			loading.AddComponent<LoadingLog>();
			GameObject init = Root("WorldInitializer");
			init.AddComponent<WorldInitializer>();

			// Each module adds its own objects under the roots it is given.
			Buildings.Setup(managers, ui);
			Contracts.Setup(ui, managers);
			Networks.Setup(managers);
			Production.Setup(managers);
			Ai.Setup(managers, actors);
			GameTools.Setup(camera, ui);
			WorldScene.Setup(managers, ui);
			Systems.GameSceneSetup(managers, ui);
			Transport.Setup(managers);
			Warehouses.Setup(managers, ui);
			Scenario.Setup(managers, ui);
			Tutorials.Setup(managers, ui);
			GameConsole.Setup(managers, ui);
			Bankruptcy.Setup(actors, ui);
			Choices.Setup(managers, ui);
			Towns.Setup(ui);
			Screens.Setup(camera, ui);
			// Each root object that Setup creates is listed here, ten in all.
			Activate(texts, world, camera, managers, updates, playtime, actors, ui, loading, init);
		}
	}

	/// <summary>Logs the loading screen's state as it changes, so that a run's output shows the world loading.</summary>
	public class LoadingLog : MonoBehaviour
	{
		/// <summary>
		/// The last state logged. It starts as the default value, so the first state that differs
		/// from it is logged.
		/// </summary>
		WorldLoadState shown;

		void Update()
		{
			// Needs a WorldLoadingScreen on the same object, as on the LoadingScreen root that
			// Setup builds.
			WorldLoadState state = GetComponent<WorldLoadingScreen>().state;
			if (state == shown) return;
			shown = state;
			// "{0:0%}" multiplies by 100 and rounds, so a percentage of 0.42 prints as "Loading
			// 42%".
			Debug.Log(string.Format("Loading {0:0%}: {1}", state.percentage, state.stateText));
		}
	}
}
