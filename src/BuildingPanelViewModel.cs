/*
 * Drives a building's info panel: it reads the building behind the hosting window's context,
 * exposes display state (ownership, notifications, efficiency, settlement, header image) as
 * properties, and turns panel buttons into changes on that building. All BuildingPanelModule
 * assets are loaded and sorted in Awake. When the window context changes, the modules that accept
 * the building become tabs, each with its own instantiated, initially hidden content object.
 * Update checks module eligibility every frame and rebuilds the tabs when it changes. Selecting a
 * tab or module swaps the visible content and reports the choice through onTabSelectEvent and a
 * dispatched BuildingModuleOpenEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
  public class BuildingPanelViewModel : MonoBehaviour {
    /// <summary>
    /// Holds all module assets, sorted ascending by uiOrder in Awake; _activeModules holds the
    /// subset that accepts the current building, in the same order.
    /// </summary>
    private List<BuildingPanelModule> _modules = new List<BuildingPanelModule>();
    private List<BuildingPanelModule> _activeModules = new List<BuildingPanelModule>();

    /// <summary>
    /// Maps each module asset to the content instance that AddContent cloned from it; SetContent
    /// requires the key to be present.
    /// </summary>
    private Dictionary<BuildingPanelModule, GameObject>
      _moduleToContent = new Dictionary<BuildingPanelModule, GameObject>();

    private List<BuildingPanelTabViewModel> _tabs = new List<BuildingPanelTabViewModel>();

    public RectTransform content;
    public AnimationSet contentAnimation;

    public event Action<BuildingPanelModule, bool> onTabSelectEvent;

    private LazyComponentRef<ContextBasedUI> _window;

    public ContextBasedUI window {
      get { return _window.Get(this); }
    }

    public List<BuildingCategory> buildingLocationToHide;

    private LazyComponentRef<Headquarters> _headquarters;
    private LazyComponentRef<BuildingRequirementController> _requirements;
    private LazyComponentRef<IBuildingPanelHeaderImageProvider> _headerProvider;
    private LazyComponentRef<Warehouse> _warehouse;
    private LazyComponentRef<IWarehouseClient> _warehouseClient;
    private LazyComponentRef<ManualDestinationManager> _manualDestinationManager;
    private LazyComponentRef<TileHighlight> _tileHighlight;
    private LazyComponentRef<BuildingOutline> _outline;
    private LazyComponentRef<IBuildingEfficiency> _efficiency;
    private LazyComponentRef<IHelpProvider> _helpProvider;

    private LazyComponentRef<WindowController> _windowController;

    public WindowController windowController {
      get { return _windowController.Get(this); }
    }

    private LazyComponentRef<LogisticVisualizer> _logisticVisualizer;

    public bool showTransportViz {
      get { return building && ManagerBehaviour<TransportVisualizationManager>.instance?.building == building; }
    }

    public bool minimized { get; private set; }

    /// <summary>
    /// Found on the window context at first read and then cached in _building; null while there is
    /// no context.
    /// </summary>
    public Building building {
      get {
        if (!context) {
          return null;
        }

        return _building ?? (_building = context.GetComponent<Building>());
      }
    }

    public bool buildingOwnedByPlayer {
      get { return building?.buildingOwner == Player.localPlayer; }
    }

    /// <summary>
    /// Headquarters buildings cannot be switched on or off from the panel.
    /// </summary>
    public bool canToggleBuilding {
      get { return building && buildingOwnedByPlayer && !headquarters; }
    }

    public bool canShowTransportViz {
      get {
        return building && (
                 _warehouse.Get(building)
                 || _warehouseClient.Get(building) != null
                 || _manualDestinationManager.Get(building)
               );
      }
    }

    public bool buildingEnabled {
      get { return building && building.IsStateFlagSet(BuildingStateFlags.UserEnabled); }
      private set {
        if (!building) {
          return;
        }

        building.SetStateFlag(BuildingStateFlags.UserEnabled, value);
      }
    }

    public bool hasNotifications {
      get { return building && buildingOwnedByPlayer && requirements?.notificationCount > 0; }
    }

    /// <summary>
    /// Joins the requirement messages with ",\n", so messages "A" and "B" give "A,\nB"; empty when
    /// hasNotifications is false.
    /// </summary>
    public string notifications {
      get {
        return hasNotifications ? string.Join(",\n", requirements.notifications.Select(x => x.message)) : string.Empty;
      }
    }

    public bool canToggleNotifications {
      get { return buildingOwnedByPlayer && requirements; }
    }

    public bool notificationsEnabled {
      get { return requirements && requirements.notificationsEnabled; }
      set {
        if (!requirements) {
          return;
        }

        requirements.notificationsEnabled = value;
      }
    }

    public bool pinned {
      get { return window && window.isPinned; }
    }

    /// <summary>
    /// The provider's image wins; the building's own panel header image is only the fallback.
    /// </summary>
    public Sprite headerImage {
      get { return headerProvider?.GetHeaderImage() ?? building?.buildingPanelHeaderImage; }
    }

    public string settlementName {
      get { return settlement?.settlementName; }
    }

    public string settlementTier {
      get { return settlement?.tier.tierName; }
    }

    public string settlementType {
      get { return settlement?.type.settlementTypeName; }
    }

    /// <summary>
    /// Comparing the nullable result with false makes this false when there is no building, as well
    /// as when its category is in buildingLocationToHide.
    /// </summary>
    public bool showSettlement {
      get { return building?.category.IsInAnyCategory(buildingLocationToHide) == false; }
    }

    public List<BuildingPanelTabViewModel> tabs {
      get { return _tabs; }
    }

    public BuildingPanelModule selectedModule {
      get { return tabs.FirstOrDefault(t => t.selected)?.module; }
    }

    private GameObject context {
      get { return window?.context; }
    }

    private GameObject _currentModuleContent;

    private BuildingPanelTabViewModel _selectedTab;

    /// <summary>
    /// These helpers read the cached _building field rather than the building property, so they
    /// return null until building has been read once.
    /// </summary>
    private Headquarters headquarters {
      get { return !_building ? null : _headquarters.Get(_building); }
    }

    private BuildingRequirementController requirements {
      get { return !_building ? null : _requirements.Get(_building); }
    }

    private IBuildingPanelHeaderImageProvider headerProvider {
      get { return !_building ? null : _headerProvider.Get(_building); }
    }

    private TileHighlight tileHighlight {
      get { return !_building ? null : _tileHighlight.Get(_building); }
    }

    private BuildingOutline outline {
      get { return !_building ? null : _outline.Get(_building); }
    }

    private IBuildingEfficiency efficiency {
      get { return !_building ? null : _efficiency.Get(_building); }
    }

    private SettlementBase settlement {
      get { return building?.settlement; }
    }

    private Building _building;

    public bool hasEfficiencyValue {
      get { return efficiency != null; }
    }

    public bool titleBarEfficiencyIndicatorVisible {
      get { return hasEfficiencyValue && !minimized; }
    }

    /// <summary>
    /// Scales efficiency by 100 and rounds, so 0.756 gives 76; without an IBuildingEfficiency the
    /// result is 0.
    /// </summary>
    public int efficiencyValue {
      get { return Mathf.RoundToInt((efficiency?.efficiency * 100) ?? 0); }
    }

    public bool hasBuildingHelp {
      get { return _building && _helpProvider.Get(_building)?.GetHelp(); }
    }

    public LogisticVisualizer logisticVisualizer {
      get { return !building ? null : _logisticVisualizer.Get(building); }
    }

    /// <summary>
    /// The flag is set first, so PlayToggleSounds reads the new state and plays the matching sound.
    /// </summary>
    public void ToggleBuilding() {
      buildingEnabled = !buildingEnabled;
      PlayToggleSounds();
    }

    private void PlayToggleSounds() {
      var moduleSounds = building.GetComponent<BuildingToggleSounds>();

      // A BuildingToggleSounds component takes precedence, and returning after it keeps the
      // category sound from also playing. If it has no event for this state, the category is tried
      // instead.
      if (moduleSounds != null) {
        AudioEvent audioEvent = buildingEnabled ? moduleSounds.onAudioEvent : moduleSounds.offAudioEvent;

        if (audioEvent) {
          SoundManager.Instance.PlayOneShot(audioEvent, null, GameOptions.soundUiVolume);
          return;
        }
      }

      BuildingCategory category = building.category as BuildingCategory;
      if (category != null) {
        AudioEvent audioEvent = buildingEnabled ? category.GetToggleOnAudioEvent() : category.GetToggleOffAudioEvent();
        if (audioEvent) {
          SoundManager.Instance.PlayOneShot(audioEvent, null, GameOptions.soundUiVolume);
        }
      }
    }

    public void ToggleNotifications() {
      notificationsEnabled = !notificationsEnabled;
    }

    public void TogglePin() {
      if (!window) {
        return;
      }

      window.SetPinned(!window.isPinned);
    }

    public void ToggleMinimized() {
      minimized = !minimized;
    }

    public void LookAtBuilding() {
      if (!building) {
        return;
      }

      // An ILookAtTargetProvider can name a specific tile; otherwise the tile under the building's
      // position is used.
      ILookAtTargetProvider target = building.GetComponent<ILookAtTargetProvider>();
      int targetTile = target?.GetLookAtTargetTile() ?? Tile.GetIndex(building.transform.position);
      ManagerBehaviour<CameraManager>.instance?.LookAt(targetTile, LookAtMovementType.IMMEDIATE);
    }

    public void Close() {
      window?.CloseWindow();
    }

    public void SelectTab(BuildingPanelTabViewModel tab) {
      SelectTab(tab, true);
    }

    /// <summary>
    /// Only the tab equal to tab ends up selected. If tab is not in tabs, no tab is selected,
    /// _selectedTab stays null and the content is left as it was. The content animation restarts in
    /// either case.
    /// </summary>
    public void SelectTab(BuildingPanelTabViewModel tab, bool userSelected) {
      _selectedTab = null;

      foreach (BuildingPanelTabViewModel t in tabs) {
        t.selected = t == tab;
        if (t.selected) {
          _selectedTab = t;
          SetContent(t.module, userSelected);
        }
      }

      contentAnimation.Restart();
    }

    public void ShowBuildingHelp() {
      var helpProvider = _helpProvider.Get(building);
      if (helpProvider?.GetHelp()) {
        ManagerBehaviour<HelpManager>.instance.Show(helpProvider.GetHelp());
      }
    }

    public void ShowTabHelp() {
      if (_selectedTab == null) {
        return;
      }

      if (_selectedTab?.module.help) {
        ManagerBehaviour<HelpManager>.instance.Show(_selectedTab.module.help);
      }
    }

    /// <summary>
    /// A module with no content instance falls back to the first tab's module. Only the tabs'
    /// selected flags change here, not _selectedTab, so whether SetContent dispatches
    /// BuildingModuleOpenEvent depends on the last SelectTab call.
    /// </summary>
    public GameObject SelectModule(BuildingPanelModule module, bool userSelected) {
      if (!_moduleToContent.ContainsKey(module)) {
        module = tabs[0].module;
      }

      foreach (BuildingPanelTabViewModel tab in tabs) {
        tab.selected = tab.module == module;
      }

      return SetContent(module, userSelected);
    }

    public GameObject SelectModule(BuildingPanelModule module) {
      return SelectModule(module, true);
    }

    /// <summary>
    /// Unlike SelectModule, an unknown module is not replaced by the first tab; the method returns
    /// false and leaves the selection unchanged.
    /// </summary>
    public bool TrySelectModule(BuildingPanelModule module, out GameObject moduleInstance) {
      if (!_moduleToContent.ContainsKey(module)) {
        moduleInstance = null;
        return false;
      }

      moduleInstance = SelectModule(module);
      return true;
    }

    public bool TrySelectModule(BuildingPanelModule module) {
      GameObject instance;
      return TrySelectModule(module, out instance);
    }

    private void AddContent(BuildingPanelModule modulePrefab) {
      // The clone starts inactive so that only SetContent shows it; SetParent with false keeps its
      // local layout values under content.
      var go = Instantiate(modulePrefab).gameObject;
      go.SetActive(false);
      go.transform.SetParent(content, false);

      _moduleToContent[modulePrefab] = go;
    }

    /// <summary>
    /// Hides the previously shown content before showing the new one, so at most one module's
    /// content is active.
    /// </summary>
    private GameObject SetContent(BuildingPanelModule module, bool userSelected) {
      if (_currentModuleContent) {
        _currentModuleContent.SetActive(false);
      }

      _currentModuleContent = _moduleToContent[module];
      _currentModuleContent.SetActive(true);

      onTabSelectEvent?.Invoke(module, userSelected);

      // The event is dispatched only once a tab has been chosen through SelectTab;
      // onTabSelectEvent above is raised on every call.
      if (_selectedTab != null) {
        var evt = new BuildingModuleOpenEvent(this, module, _currentModuleContent, userSelected);
        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(evt);
      }

      return _currentModuleContent;
    }

    private void OnContextChanged() {
      InitializeModules();
    }

    /// <summary>
    /// Destroys the previous content instances before clearing the maps; otherwise the clones would
    /// stay under content. Tabs are rebuilt in _modules order. The preselection passes userSelected
    /// false, and nothing is selected when no module applies or the index is out of range.
    /// </summary>
    private void InitializeModules(int selectedTabIndex = 0) {
      foreach (KeyValuePair<BuildingPanelModule, GameObject> module in _moduleToContent) {
        Destroy(module.Value);
      }

      _activeModules.Clear();
      _moduleToContent.Clear();
      tabs.Clear();

      foreach (BuildingPanelModule module in _modules) {
        if (module.IsModuleForBuilding(building)) {
          _activeModules.Add(module);
        }
      }

      foreach (BuildingPanelModule module in _activeModules) {
        tabs.Add(new BuildingPanelTabViewModel(module));
        AddContent(module);
      }

      if (selectedTabIndex < tabs.Count) {
        SelectTab(tabs[selectedTabIndex], false);
      }
    }

    /// <summary>
    /// Runs every frame. The first module whose eligibility no longer matches its membership in
    /// _activeModules triggers a full rebuild, and the loop stops because the rebuild recomputes
    /// every module. The selected index is kept, not the module. With tabs A, B, C and B selected,
    /// a newly valid D sorted between A and B makes index 1 select D. If the selected module is no
    /// longer valid itself, index 0 is used.
    /// </summary>
    private void UpdateModules() {
      foreach (BuildingPanelModule module in _modules) {
        bool validForBuilding = module.IsModuleForBuilding(building);
        bool wasValid = _activeModules.Contains(module);

        if ((validForBuilding && !wasValid) || (!validForBuilding && wasValid)) {
          int selectedIndex = 0;
          if (_selectedTab != null) {
            selectedIndex = tabs.IndexOf(_selectedTab);
            if (!_selectedTab.module.IsModuleForBuilding(building)) {
              selectedIndex = 0;
            }
          }

          InitializeModules(selectedIndex);
          break;
        }
      }
    }

    /// <summary>
    /// Does nothing without a TransportVisualizationManager or when canShowTransportViz is false.
    /// Otherwise it hides the visualization if it currently shows this building, and shows it for
    /// this building if not.
    /// </summary>
    public void ToggleTransporViz() {
      if (!ManagerBehaviour<TransportVisualizationManager>.instance || !canShowTransportViz) {
        return;
      }

      if (showTransportViz) {
        ManagerBehaviour<TransportVisualizationManager>.instance.HideTransport();
      }
      else {
        ManagerBehaviour<TransportVisualizationManager>.instance.ShowTransport(building, true);
      }
    }

    private void Awake() {
      GameData.instance.GetAssets(_modules);
      // The comparator subtracts uiOrder values, giving ascending order, so 3 sorts before 5.
      _modules.Sort((x, y) => x.uiOrder - y.uiOrder);

      // Because of this subscription, each new context rebuilds the tabs through OnContextChanged.
      window.onContextChanged += OnContextChanged;
    }

    private void Start() {
      // Start turns on the outline and the logistic view; OnDestroy turns both off again.
      if (outline) {
        outline.ToggleHighlight(true, true);
      }

      logisticVisualizer?.Show();
    }

    private void Update() {
      UpdateModules();
    }

    private void OnDestroy() {
      tileHighlight?.HideTilehighlight();

      // Transport visualization is hidden only when it belongs to this panel's building, so one
      // opened for another building stays in place.
      if (ManagerBehaviour<TransportVisualizationManager>.instance?.building == building) {
        ManagerBehaviour<TransportVisualizationManager>.instance?.HideTransport();
      }

      if (logisticVisualizer) {
        logisticVisualizer.Hide();
      }

      if (outline) {
        outline.ToggleHighlight(false, false);
      }
    }
  }
}
