/*
 * Wires the construction bar's built-in commands to their behaviour and builds the menus they
 * open. On Awake, every command asset whose behaviour is not CUSTOM_BEHAVIOUR is registered with
 * ConstructionBar. Each gets execute, enabled, active and visible delegates chosen by its
 * behaviour. The menu-opening commands all go through ToggleMenu, which records the open command
 * in _menuCommand so that pressing the same command twice closes its menu; the builders then fill
 * constructionBar.menu with groups of entry view models drawn from GameData. Edit-mode, build and
 * escape events close the menu, and on a new world without an HQ an opening command runs by
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    public class ConstructionBarBuiltInBehaviours : MonoBehaviour, ILateWorldReadyListener
    {
        /// <summary>
        /// Options for OpenBuildingMenu; DEFAULT sets both bits, which is the only combination that
        /// gives each matching descendant category a group of its own.
        /// </summary>
        [Flags]
        private enum BuildingMenuOptions
        {
            NONE = 0,
            INCLUDE_CHILDREN = 1 << 0,
            CREATE_CHILD_CATEGORIES = 1 << 1,
            DEFAULT = INCLUDE_CHILDREN | CREATE_CHILD_CATEGORIES
        }

        /// <summary>
        /// Command whose menu is currently open, or null while the menu is closed; set by
        /// ToggleMenu, cleared when the bar reports the menu closed, and read by
        /// IsMenuCommandActive, hasHelp and ShowHelp.
        /// </summary>
        private ConstructionBarCommand _menuCommand;

        /// <summary>
        /// Settings of the last network build mode that was enabled, kept so the networks hotkey
        /// can resume building the same network, tier and direction without reopening the menu.
        /// </summary>
        private ConnectivityNetwork _networkToBuild;
        private int _networkTierToBuild;
        private bool _builtOneWayPath;

        /// <summary>
        /// Builds one menu entry for a network and tier; OpenConnectivityNetworksMenu calls it per
        /// tier and, for one-way entries, with the network's last tier.
        /// </summary>
        private delegate IConstructionBarMenuEntry EntryFactoryFunc(
            ConnectivityNetworkUiConfig network,
            ConnectivityNetworkUiConfig.TierConfig tier);

        /// <summary>
        /// Picks which tier array of a network OpenConnectivityNetworksMenu lists.
        /// </summary>
        private delegate ConnectivityNetworkUiConfig.TierConfig[] TierGetterFunc(ConnectivityNetworkUiConfig network);

        public ConstructionBarViewModel constructionBar;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory administrativeCategory;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory factoriesCategory;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory farmsCategory;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory gatherersCategory;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory logisticsCategory;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory pollutionCategory;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory prototypeFacilitiesCategory;

        [GameDataObjectProperty(typeof(Building))]
        public Building hqBuilding;

        [GameDataObjectProperty(typeof(ConstructionBarCommand))]
        [UnityEngine.Serialization.FormerlySerializedAs("executeOnNewWorld")]
        public ConstructionBarCommand openAdministrativeMenuCommand;

        [GameDataObjectProperty(typeof(ConstructionBarCommand))]
        public ConstructionBarCommand scenarioEditorOpenMenuCommand;

        /// <summary>
        /// Group header texts for the network, overpass/tunnel and terraforming menus; the
        /// overpasses and tunnels header joins the bridges and tunnels names with " &amp; ".
        /// </summary>
        public string bridgesMenuName;
        public string standardNetworksMenuName;
        public string tunnelsMenuName;
        public string terraformingMenuName;

        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent menuCloseAudioEvent;

        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent menuOpenAudioEvent;

        /// <summary>
        /// True only when the difficulty shows help buttons, a menu is open and its command has a
        /// help asset. A command flagged showHelpOnAllLocked shows help only while every entry in
        /// the open menu is locked, so a single unlocked entry in any group hides it.
        /// </summary>
        public bool hasHelp
        {
            get
            {
                if (!ManagerBehaviour<GameParametersManager>.instance.difficulty.showHelpButtons)
                {
                    return false;
                }

                if (!_menuCommand)
                {
                    return false;
                }

                if (_menuCommand.showHelpOnAllLocked &&
                    constructionBar.menu.groups.Any(g =>
                        g.entries.Any(e => !e.isLocked)))
                {
                    return false;
                }

                // The HelpInfo is turned into a bool by its implicit conversion, so a command
                // without a help asset gives false.
                return _menuCommand?.help;
            }
        }

        /// <summary>
        /// Registers the command delegates and subscribes to the bar, building and edit-mode
        /// events; OnDestroy removes the same handlers.
        /// </summary>
        private void Awake()
        {
            RegisterBuiltInCommands();

            constructionBar.menuOpenedOrClosed += OnConstructioBarMenuOpenedOrClosed;
            BuildingConstructionBarMenuEntryViewModel.built += OnBuilt;
            // The network build mode raises modeEnabled to two handlers here: one records the
            // chosen network for the hotkey, the other closes the menu.
            BuildModeConnectivityNetwork.instance.modeEnabled += OnConnectivityNetworkBuildModeEnabled;
            // Placing the HQ keeps the menu open; placing any other building closes it (see
            // OnBuildModeEnabled).
            BuildBuildingMode.instance.modeEnabled += OnBuildModeEnabled;
            BuildModeConnectivityNetwork.instance.modeEnabled += OnEditModeEnabled;
            TerraformingEditMode.instance.modeEnabled += OnEditModeEnabled;
        }

        private void Start()
        {
            // The handler is registered with EscapeControl at 300 and reports whether it consumed
            // the key.
            ManagerBehaviour<EscapeControl>.instance.RegisterHandler(OnEscape, 300);
        }

        /// <summary>
        /// The singleton modes are tested before unsubscribing because Unity does not fix the order
        /// in which objects are destroyed, so they may already be gone.
        /// </summary>
        private void OnDestroy()
        {
            if (BuildModeConnectivityNetwork.instance)
            {
                BuildModeConnectivityNetwork.instance.modeEnabled -= OnConnectivityNetworkBuildModeEnabled;
            }

            BuildingConstructionBarMenuEntryViewModel.built -= OnBuilt;
            constructionBar.menuOpenedOrClosed -= OnConstructioBarMenuOpenedOrClosed;

            if (BuildBuildingMode.instance)
            {
                BuildBuildingMode.instance.modeEnabled -= OnBuildModeEnabled;
            }

            if (BuildModeConnectivityNetwork.instance)
            {
                BuildModeConnectivityNetwork.instance.modeEnabled -= OnEditModeEnabled;
            }

            if (TerraformingEditMode.instance)
            {
                TerraformingEditMode.instance.modeEnabled -= OnEditModeEnabled;
            }
        }

        /// <summary>
        /// Only the closing edge matters: ToggleMenu sets _menuCommand itself before opening.
        /// Clearing it here means IsMenuCommandActive is false for every command once the menu is
        /// shut by any route, such as escape, an edit mode or the HQ being built.
        /// </summary>
        private void OnConstructioBarMenuOpenedOrClosed(ConstructionBarMenuViewModel menu, bool isOpen)
        {
            if (!isOpen)
            {
                _menuCommand = null;
            }
        }

        /// <summary>
        /// Commands with CUSTOM_BEHAVIOUR get no delegates from this class; their owner registers
        /// them through ConstructionBar.RegisterCommand.
        /// </summary>
        private void RegisterBuiltInCommands()
        {
            // Walks every ConstructionBarCommand asset in GameData.
            foreach (ConstructionBarCommand c in GameData.instance.GetAssetsRO(typeof(ConstructionBarCommand)))
            {
                if (c.behaviour == ConstructionBarCommandBehaviour.CUSTOM_BEHAVIOUR)
                {
                    continue;
                }

                RegisterCommand(c);
            }
        }

        private void OnConnectivityNetworkBuildModeEnabled(EditMode editMode)
        {
            _networkToBuild = BuildModeConnectivityNetwork.instance.network;
            _networkTierToBuild = BuildModeConnectivityNetwork.instance.tier;
            _builtOneWayPath = BuildModeConnectivityNetwork.instance.oneWay;
        }

        /// <summary>
        /// Starts from defaults that suit a plain menu command: executing does nothing, it is
        /// enabled only once the local player has built an HQ, it counts as active while its own
        /// menu is open, and it is always visible. Each case overrides only what differs; a
        /// behaviour with no case keeps all the defaults, so its command is registered but does
        /// nothing.
        /// </summary>
        private void RegisterCommand(ConstructionBarCommand command)
        {
            ExecuteCommandDelegate executeDelegate = DoNothing;
            CommandIsEnanbled isEnabledDelegate = PlayerBuiltHq;
            CommandIsActiveDelegate isActiveDelegate = IsMenuCommandActive;
            CommandIsVisibleDelegate isVisible = AlwaysVisible;

            switch (command.behaviour)
            {
                // The administrative command is both enabled and shown only before the HQ is built
                // and outside the scenario editor.
                case ConstructionBarCommandBehaviour.OPEN_ADMINISTRATIVE_BUILDINGS_MENU:
                    executeDelegate = ExecuteOpenAdministrativeMenuCommand;
                    isEnabledDelegate = AdministrativeMenuEnabled;
                    isVisible = AdministrativeMenuEnabled;
                    break;
                case ConstructionBarCommandBehaviour.OPEN_FACTORIES_MENU:
                    executeDelegate = ExecuteOpenFactoriesMenuCommand;
                    break;
                case ConstructionBarCommandBehaviour.OPEN_FARMS_MENU:
                    executeDelegate = ExecuteOpenFarmsMenuCommand;
                    break;
                case ConstructionBarCommandBehaviour.OPEN_GATHERERS_MENU:
                    executeDelegate = ExecuteOpenGatherersMenuCommand;
                    break;
                case ConstructionBarCommandBehaviour.OPEN_LOGISTICS_MENU:
                    executeDelegate = ExecuteOpenLogisticsBuildingsMenuCommand;
                    break;
                case ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU:
                    executeDelegate = ExecuteOpenNetworksMenuCommand;
                    break;
                case ConstructionBarCommandBehaviour.OPEN_PROTOTYPE_FACILITIES_MENU:
                    executeDelegate = ExecuteOpenPrototypeFacilitiesMenuCommand;
                    break;
                case ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU:
                    executeDelegate = ExecuteOpenTerraformingMenuCommand;
                    isEnabledDelegate = TerraformingMenuCommandIsEnabled;
                    break;
                // Demolish and eyedropper count as active while their edit mode is enabled, not
                // while a menu is open.
                case ConstructionBarCommandBehaviour.START_DEMOLISH_MODE:
                    executeDelegate = ExecuteStartDemolishModeCommand;
                    isActiveDelegate = IsStartDemolishModeCommandActive;
                    isEnabledDelegate = IsStartDemolishModeCommandEnabled;
                    break;
                case ConstructionBarCommandBehaviour.START_EYEDROPPER_MODE:
                    executeDelegate = ExecuteStartEyedropperModeCommand;
                    isActiveDelegate = IsStartEyedropperModeCommandActive;
                    break;
                // Undo is enabled only while BuildModeUndo can undo, and it never shows as active.
                case ConstructionBarCommandBehaviour.UNDO:
                    executeDelegate = ExecuteUndoCommand;
                    isEnabledDelegate = IsUndoCommandEnabled;
                    isActiveDelegate = NeverActive;
                    break;
                // The pollution menu keeps the default HQ rule for being enabled, but it is hidden
                // when pollution intensity is zero or below.
                case ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU:
                    executeDelegate = ExecuteOpenPollutionBuildingsMenuCommand;
                    isVisible = IsPollutionEnabled;
                    break;
                case ConstructionBarCommandBehaviour.OPEN_OVERPASSES_AND_TUNNELS_MENU:
                    executeDelegate = ExecuteOpenOverpassesAndTunnelsMenuCommand;
                    isEnabledDelegate = OverpassesAndTunnelsCommandsEnabled;
                    break;
                case ConstructionBarCommandBehaviour.START_QUERY_TOOL:
                    executeDelegate = ExecuteStartQueryToolsMenuCommand;
                    isActiveDelegate = IsStartQueryToolCommandActive;
                    break;
            }

            ConstructionBar.RegisterCommand(command, executeDelegate, isEnabledDelegate, isActiveDelegate, isVisible);
        }

        private void ExecuteOpenAdministrativeMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            OpenBuildingMenu(command, administrativeCategory, BuildingMenuOptions.DEFAULT);
        }

        private void ExecuteOpenFactoriesMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            // The prototype facilities category gets no group here because it has its own menu
            // command; the pooled list is returned once OpenBuildingMenu is done with it.
            List<DataCategory> excludedCategories = ListPool<DataCategory>.Get();
            excludedCategories.Add(prototypeFacilitiesCategory);
            OpenBuildingMenu(command, factoriesCategory, BuildingMenuOptions.DEFAULT, excludedCategories);
            ListPool<DataCategory>.Return(excludedCategories);
        }

        private void ExecuteOpenFarmsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            OpenBuildingMenu(command, farmsCategory, BuildingMenuOptions.DEFAULT);
        }

        /// <summary>
        /// Uses DEFAULT options through the optional parameter.
        /// </summary>
        private void ExecuteOpenGatherersMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            OpenBuildingMenu(command, gatherersCategory);
        }

        private void ExecuteOpenPollutionBuildingsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            // INCLUDE_CHILDREN on its own gives a single group for the category, holding every
            // building whose category lies under it.
            OpenBuildingMenu(command, pollutionCategory, BuildingMenuOptions.INCLUDE_CHILDREN);
        }

        private void ExecuteOpenLogisticsBuildingsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            OpenBuildingMenu(command, logisticsCategory, BuildingMenuOptions.INCLUDE_CHILDREN);
        }

        private void ExecuteOpenOverpassesAndTunnelsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            OpenOverpassesAndTunnelsMenu(command);
        }

        /// <summary>
        /// Toggles the query tool directly instead of opening a menu; IsStartQueryToolCommandActive
        /// mirrors its state.
        /// </summary>
        private void ExecuteStartQueryToolsMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            ManagerBehaviour<QueryToolUI>.instance.active = !ManagerBehaviour<QueryToolUI>.instance.active;
        }

        private bool IsStartQueryToolCommandActive(ConstructionBarCommand command)
        {
            return ManagerBehaviour<QueryToolUI>.instance.active;
        }

        private void ExecuteOpenNetworksMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            // A click, or a hotkey pressed before any network build mode has been used, opens the
            // menu. A hotkey pressed afterwards restarts that mode with the remembered network,
            // tier and one-way setting.
            if (!fromHotkey || !_networkToBuild)
            {
                OpenStandardNetworksMenu(command);
            }
            else
            {
                BuildModeConnectivityNetwork.instance.PrepareAndStartMode(_networkToBuild, _networkTierToBuild, _builtOneWayPath);
            }
        }

        private void ExecuteOpenPrototypeFacilitiesMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            OpenBuildingMenu(command, prototypeFacilitiesCategory);
        }

        private void ExecuteOpenTerraformingMenuCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            OpenTerraformingMenu(command);
        }

        /// <summary>
        /// Terraforming is also available in the scenario editor before any HQ exists.
        /// </summary>
        private bool TerraformingMenuCommandIsEnabled(ConstructionBarCommand command)
        {
            return PlayerBuiltHq(command) || ManagerBehaviour<ScenarioManager>.instance.isEditing;
        }

        private bool IsMenuCommandActive(ConstructionBarCommand command)
        {
            return _menuCommand == command;
        }

        private void ExecuteStartDemolishModeCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            DemolishBuildMode.instance.StartMode();
        }

        private bool IsStartDemolishModeCommandActive(ConstructionBarCommand command)
        {
            return DemolishBuildMode.instance.enabled;
        }

        private bool IsStartDemolishModeCommandEnabled(ConstructionBarCommand command)
        {
            // && binds tighter than ||, so this reads (HQ built and DemolishManager allows
            // demolition) or scenario editing; in the editor, demolition is enabled regardless of
            // the HQ.
            return PlayerBuiltHq(command) && ManagerBehaviour<DemolishManager>.instance.AllowDemolish() ||
                   ManagerBehaviour<ScenarioManager>.instance.isEditing;
        }

        private void ExecuteStartEyedropperModeCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            BuildEyedropperMode.instance.StartMode();
        }

        private bool IsStartEyedropperModeCommandActive(ConstructionBarCommand command)
        {
            return BuildEyedropperMode.instance.enabled;
        }

        private bool IsPollutionEnabled(ConstructionBarCommand command)
        {
            return ManagerBehaviour<GameParametersManager>.instance.difficulty.pollutionIntensity > 0;
        }

        private void ExecuteUndoCommand(ConstructionBarCommand command, bool fromHotkey)
        {
            ManagerBehaviour<BuildModeUndo>.instance.UndoLastAction();
        }

        private bool IsUndoCommandEnabled(ConstructionBarCommand command)
        {
            return ManagerBehaviour<BuildModeUndo>.instance.canUndo;
        }

        private void DoNothing(ConstructionBarCommand command, bool fromHotkey)
        {
        }

        private bool PlayerBuiltHq(ConstructionBarCommand command)
        {
            // localPlayerExists is checked first, so localPlayer is not read when there is no
            // local player.
            return Player.localPlayerExists && Player.localPlayer.hqBuilt;
        }

        private bool PlayerDidntBuildHqYet(ConstructionBarCommand command)
        {
            return !PlayerBuiltHq(command);
        }

        /// <summary>
        /// Example: HQ not built and not editing gives true; once hqBuilt is set, or while in the
        /// editor, the administrative command is disabled and hidden.
        /// </summary>
        private bool AdministrativeMenuEnabled(ConstructionBarCommand command)
        {
            return PlayerDidntBuildHqYet(command) && !ManagerBehaviour<ScenarioManager>.instance.isEditing;
        }

        private bool NeverActive(ConstructionBarCommand command)
        {
            return false;
        }

        private bool AlwaysVisible(ConstructionBarCommand command)
        {
            return true;
        }

        /// <summary>
        /// Toggles the menu for command and, if it opened, adds one group per building category
        /// that passes the options, visiting categories in uiOrder. excludedCategories lists
        /// categories that get no group, and allowToggle false refuses to act while any menu is
        /// open. After the groups are built it dispatches BuildMenuOpenEvent with every entry
        /// created.
        /// </summary>
        private void OpenBuildingMenu(
            ConstructionBarCommand command,
            DataCategory buildingCategory,
            BuildingMenuOptions options = BuildingMenuOptions.DEFAULT,
            List<DataCategory> excludedCategories = null,
            bool allowToggle = true)
        {
            // Returns when pressing the same command closed its menu, or when allowToggle refused.
            if (!ToggleMenu(command, allowToggle))
            {
                return;
            }

            List<BuildingConstructionBarMenuEntryViewModel> menuEntries =
                ListPool<BuildingConstructionBarMenuEntryViewModel>.Get();

            foreach (DataCategory category in GameData.instance.GetAssetsRO(typeof(DataCategory), "buildingCategories")
                .OfType<DataCategory>().OrderBy(c => c.uiOrder))
            {
                if (excludedCategories != null && excludedCategories.Contains(category))
                {
                    continue;
                }

                // Example: with target T and child C, INCLUDE_CHILDREN lets C pass this check, but
                // the next check still drops C unless CREATE_CHILD_CATEGORIES is also set.
                var includeChildren = (options & BuildingMenuOptions.INCLUDE_CHILDREN) != 0;

                if (category != buildingCategory &&
                    (!includeChildren || !category.IsInCategory(buildingCategory)))
                {
                    continue;
                }

                var createChildCategory = (options & BuildingMenuOptions.CREATE_CHILD_CATEGORIES) != 0;

                // Without CREATE_CHILD_CATEGORIES, only the target category itself gets a group.
                if (category != buildingCategory && !createChildCategory)
                {
                    continue;
                }

                List<Building> buildings = ListPool<Building>.Get();

                // With child groups, each category's group is filled from GameData's assets for
                // that category. Otherwise the target's one group collects, by scanning all
                // buildings, every building whose category lies in the target.
                if (createChildCategory)
                {
                    buildings = GameData.instance.GetAssets(category, buildings);
                }
                else
                {
                    ReadOnlyList<UnityEngine.Object> buildingObjects = GameData.instance.GetAssetsRO(typeof(Building));

                    foreach (Building building in buildingObjects)
                    {
                        // Buildings with no category are skipped, so IsInCategory is never called
                        // on null.
                        if (!building.category)
                        {
                            continue;
                        }

                        if (building.category.IsInCategory(category))
                        {
                            buildings.Add(building);
                        }
                    }
                }

                // Drops buildings that BuildingManager says cannot be built; a category left empty
                // gets no group, so no empty headers appear.
                buildings.RemoveAll(b => !ManagerBehaviour<BuildingManager>.instance.CanBuild(b));

                if (buildings.Count == 0)
                {
                    continue;
                }

                ConstructionBarMenuEntryGroup group = constructionBar.menu.AddGroup(category.categoryName);

                foreach (Building building in buildings)
                {
                    var entry = new BuildingConstructionBarMenuEntryViewModel(building);
                    group.AddEntry(entry);
                    menuEntries.Add(entry);
                }
            }

            // The pooled entry list goes back to the pool as soon as DispatchEvent returns.
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new BuildMenuOpenEvent(command, menuEntries));

            ListPool<BuildingConstructionBarMenuEntryViewModel>.Return(menuEntries);
        }

        /// <summary>
        /// Closes whatever menu is open once a building whose prefab is hqBuilding is built; other
        /// buildings leave it open.
        /// </summary>
        private void OnBuilt(Building building)
        {
            if (building.prefab != hqBuilding)
            {
                return;
            }

            constructionBar.menu.Close();
        }

        /// <summary>
        /// The standard networks menu lists every tier of each network, plus one one-way entry for
        /// each network that has one-way enabled.
        /// </summary>
        private void OpenStandardNetworksMenu(ConstructionBarCommand command)
        {
            OpenConnectivityNetworksMenu(command, standardNetworksMenuName,
                network => network.tiers,
                (network, tier) => new StandardNetworkConstructionBarMenuEntryViewModel(network, tier),
                (network, tier) => new OneWayConstructionBarMenuEntryViewModel(network));
        }

        private void OpenOverpassesAndTunnelsMenu(ConstructionBarCommand command)
        {
            if (!ToggleMenu(command))
            {
                return;
            }

            // One group holds both kinds: all bridge entries for every network come first, then
            // all tunnel entries, each pass in network uiOrder.
            var overpassesTunnelsMenuName = bridgesMenuName + " & " + tunnelsMenuName;

            ConstructionBarMenuEntryGroup group = constructionBar.menu.AddGroup(overpassesTunnelsMenuName);

            List<ConnectivityNetworkUiConfig> networks = GameData.instance.GetAssets<ConnectivityNetworkUiConfig>(null);
            networks.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));

            foreach (ConnectivityNetworkUiConfig network in networks)
            {
                foreach (ConnectivityNetworkUiConfig.TierConfig tier in network.bridgeTiers)
                {
                    var entry = new OverpassesConstructionBarMenuEntryViewModel(network, tier, null);
                    group.AddEntry(entry);
                }

                if (network.oneWay.enabled)
                {
                    // The one-way bridge entry uses the network's last tier together with its
                    // oneWayBridges data; tiers must not be empty when one-way is enabled, or the
                    // index is -1 and throws.
                    ConnectivityNetworkUiConfig.TierConfig tier = network.tiers[network.tiers.Length - 1];
                    var entry = new OverpassesConstructionBarMenuEntryViewModel(network, tier,
                        network.oneWayBridges);
                    group.AddEntry(entry);
                }
            }

            foreach (ConnectivityNetworkUiConfig network in networks)
            {
                foreach (ConnectivityNetworkUiConfig.TierConfig tier in network.tunnelTiers)
                {
                    var entry = new TunnelConstructionBarMenuEntryViewModel(network, tier,
                        WormholeType.TUNNEL, null);
                    group.AddEntry(entry);
                }

                if (network.oneWay.enabled)
                {
                    // Same last-tier rule as for bridges, here with oneWayTunnels.
                    ConnectivityNetworkUiConfig.TierConfig tier = network.tiers[network.tiers.Length - 1];
                    var entry =
                        new TunnelConstructionBarMenuEntryViewModel(network, tier, WormholeType.TUNNEL,
                            network.oneWayTunnels);
                    group.AddEntry(entry);
                }
            }

            ListPool<ConnectivityNetworkUiConfig>.Return(networks);
        }

        /// <summary>
        /// Generic network menu builder: it toggles the menu, adds one group named groupName, and
        /// for each network in uiOrder adds an entry per tier returned by tiersGetter. When
        /// oneWayEntryFactory is given and the network has one-way enabled, it adds one more entry
        /// made from the last element of network.tiers, whichever tiers tiersGetter returned.
        /// </summary>
        private void OpenConnectivityNetworksMenu(
            ConstructionBarCommand command,
            string groupName,
            TierGetterFunc tiersGetter,
            EntryFactoryFunc entryFactory,
            EntryFactoryFunc oneWayEntryFactory = null)
        {
            if (!ToggleMenu(command))
            {
                return;
            }

            ConstructionBarMenuEntryGroup group = constructionBar.menu.AddGroup(groupName);

            List<ConnectivityNetworkUiConfig> networks = GameData.instance.GetAssets<ConnectivityNetworkUiConfig>(null);
            networks.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));

            foreach (ConnectivityNetworkUiConfig network in networks)
            {
                ConnectivityNetworkUiConfig.TierConfig[] tiers = tiersGetter(network);

                foreach (ConnectivityNetworkUiConfig.TierConfig tier in tiers)
                {
                    IConstructionBarMenuEntry entry = entryFactory(network, tier);
                    group.AddEntry(entry);
                }

                if (oneWayEntryFactory != null && network.oneWay.enabled)
                {
                    // Example: a network with three tiers gets its one-way entry from tiers[2].
                    ConnectivityNetworkUiConfig.TierConfig tier = network.tiers[network.tiers.Length - 1];
                    IConstructionBarMenuEntry entry = oneWayEntryFactory(network, tier);
                    group.AddEntry(entry);
                }
            }

            ListPool<ConnectivityNetworkUiConfig>.Return(networks);
        }

        private bool OverpassesAndTunnelsCommandsEnabled(ConstructionBarCommand command)
        {
            return PlayerBuiltHq(command);
        }

        /// <summary>
        /// Lists terraforming actions in uiOrder; actions marked scenarioEditingOnly appear only
        /// while the scenario editor is active.
        /// </summary>
        private void OpenTerraformingMenu(ConstructionBarCommand command)
        {
            if (!ToggleMenu(command))
            {
                return;
            }

            ConstructionBarMenuEntryGroup group = constructionBar.menu.AddGroup(terraformingMenuName);

            List<TerraformingAction> actions = GameData.instance.GetAssets<TerraformingAction>(null);
            actions.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));

            foreach (TerraformingAction action in actions)
            {
                if (action.scenarioEditingOnly && !ManagerBehaviour<ScenarioManager>.instance.isEditing)
                {
                    continue;
                }

                group.AddEntry(new TerraformingActionConstructionBarMenuEntryViewModel(action));
            }

            ListPool<TerraformingAction>.Return(actions);
        }

        /// <summary>
        /// Shows the help for the command of the open menu; does nothing when no menu is open or
        /// its command has no help.
        /// </summary>
        public void ShowHelp()
        {
            HelpInfo help = _menuCommand?.help;

            if (help)
            {
                ManagerBehaviour<HelpManager>.instance.Show(help, null);
            }
        }

        /// <summary>
        /// Open/close switch shared by every menu builder. It returns true only when a menu was
        /// freshly opened for command, so the caller fills it; false means nothing should be added.
        /// </summary>
        private bool ToggleMenu(ConstructionBarCommand command, bool allowToggle = true)
        {
            if (!allowToggle && constructionBar.menu.isOpen)
            {
                return false;
            }

            // Compared before Close, because closing can raise the menu-closed event, which clears
            // _menuCommand through OnConstructioBarMenuOpenedOrClosed.
            var sameCommand = _menuCommand == command;

            // Any open menu is closed first, including when switching from another command's menu.
            constructionBar.menu.Close();

            // A second press of the same command plays the close sound, forgets the command and
            // reports that nothing was opened.
            if (sameCommand)
            {
                if (menuCloseAudioEvent)
                {
                    SoundManager.Instance.PlayOneShot(menuCloseAudioEvent, null, GameOptions.soundUiVolume, 0);
                }

                _menuCommand = null;
                return false;
            }

            // Set before Open, so the command already counts as active when the menu reports it
            // opened.
            _menuCommand = command;
            constructionBar.menu.Open();

            if (menuOpenAudioEvent)
            {
                SoundManager.Instance.PlayOneShot(menuOpenAudioEvent, null, GameOptions.soundUiVolume, 0);
            }

            return true;
        }

        private void OnBuildModeEnabled(EditMode editMode)
        {
            // Edit modes that are not BuildBuildingMode become null in the cast and are ignored
            // here.
            var buildingEditMode = editMode as BuildBuildingMode;

            if (buildingEditMode && buildingEditMode.currentPrefab != hqBuilding)
            {
                CloseCurrentBar();
            }
        }

        /// <summary>
        /// Network build and terraforming modes close the menu when they start.
        /// </summary>
        private void OnEditModeEnabled(EditMode editMode)
        {
            CloseCurrentBar();
        }

        /// <summary>
        /// Returns true, marking the escape key as handled, only when it closed an open menu.
        /// </summary>
        private bool OnEscape()
        {
            if (constructionBar.menu.isOpen)
            {
                CloseCurrentBar();
                return true;
            }

            return false;
        }

        private void CloseCurrentBar()
        {
            constructionBar.menu.Close();
        }

        /// <summary>
        /// Acts only on a new world: savegames, and players who already have an HQ, are left alone.
        /// Otherwise the editor's opening command or the administrative command is executed as a
        /// click rather than a hotkey, so it goes through the command's executable check and audio.
        /// </summary>
        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (isLoadedFromSavegame)
            {
                return;
            }

            if (Player.localPlayer.hqBuilt)
            {
                return;
            }

            if (ManagerBehaviour<ScenarioManager>.instance.isEditing)
            {
                scenarioEditorOpenMenuCommand.Execute(false);
            }
            else
            {
                openAdministrativeMenuCommand.Execute(false);
            }
        }
    }
}
