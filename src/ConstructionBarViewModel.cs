/*
 * Drives the construction bar: a horizontally scrolling page of command view models plus the entry
 * menu it owns. Awake builds the menu from inspector values and listens for command-execute
 * events, while commands load only when OnWorldBecameReady calls Initialize. Opening or closing
 * the menu, and any command execution, set a flag. LateUpdate turns that flag into one command
 * refresh and a forced update of every child data-binding leaf per frame.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UI.DataBindings;
using UnityEngine;
using ProjectAutomata.Events;

namespace ProjectAutomata {
    public class ConstructionBarViewModel : MonoBehaviour, IWorldReadyListener {
        readonly List<ConstructionBarCommand> _allCommands = new List<ConstructionBarCommand>();
        readonly List<ConstructionBarCommandViewModel> _allCommandModels = new List<ConstructionBarCommandViewModel>();
        readonly List<ConstructionBarCommandViewModel> _commands = new List<ConstructionBarCommandViewModel>();
        int _commandIndex;
        int _maxCommandIndex;
        /// <summary>
        /// Merges update requests, so several in one frame lead to a single refresh.
        /// </summary>
        bool _forcedUpdateRequested;

        public int maxCommandCount = 8;
        public int commandBarScrollAmount = 3;
        public int maxGroupCount = 3;
        public int menuScrollAmount = 1;
        public float entryWidth = 130f;


        public List<ConstructionBarCommandViewModel> commands => _commands;

        /// <summary>
        /// True while the local player has no HQ and the scenario is not being edited.
        /// </summary>
        public bool preHqAreaVisible => !Player.localPlayer.hqBuilt && !ScenarioManager.instance.isEditing;

        public bool canScrollLeft => _commandIndex > 0;

        public bool canScrollRight => _commandIndex < _maxCommandIndex;

        public ConstructionBarMenuViewModel menu { get; private set; }

        public event System.Action<ConstructionBarMenuViewModel, bool> menuOpenedOrClosed;

        public void ScrollLeft() {
            // _commandIndex is a position in the full sorted command list, clamped between 0 and
            // _maxCommandIndex.
            _commandIndex = Mathf.Max(_commandIndex - commandBarScrollAmount, 0);
            UpdateVisibleCommands();
        }

        public void ScrollRight() {
            _commandIndex = Mathf.Min(_commandIndex + commandBarScrollAmount, _maxCommandIndex);
            UpdateVisibleCommands();
        }

        public void ForceUiUpdate() {
            // The list is borrowed from ListPool and returned after use.
            List<DataBindingLeaf> leaves = ListPool<DataBindingLeaf>.Get();
            GetComponentsInChildren(leaves);

            foreach(DataBindingLeaf leaf in leaves)
                leaf.ForceUpdate(false);

            ListPool<DataBindingLeaf>.Return(leaves);
        }

        void Initialize() {
            GameData.instance.GetAssets(_allCommands);
            _allCommands.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));
            // One view model per command, created once and kept in uiOrder.
            _allCommandModels.AddRange(_allCommands.Select(c => new ConstructionBarCommandViewModel { command = c }));
            // Computed once here, over executable commands regardless of IsVisible.
            _maxCommandIndex = GetMaxCommandIndex();
            UpdateVisibleCommands();
            // Commands registered later refresh the visible page at once.
            ConstructionBar.commandRegistered += OnConstructionBarCommandRegistered;
        }

        void OnConstructionBarCommandRegistered(ConstructionBarCommand command) {
            UpdateVisibleCommands();
        }

        /// <summary>
        /// Walks back from the end counting executable commands and returns the index of the
        /// maxCommandCount-th one, so scrolling right stops when the final page holds
        /// maxCommandCount executable commands. Example: 10 executable commands with
        /// maxCommandCount 8 return 2, while fewer than 8 return 0 and turn off right scrolling.
        /// </summary>
        int GetMaxCommandIndex() {
            int count = 0;

            for(int i = _allCommands.Count - 1; i >= 0; i--) {
                var command = _allCommands[i];

                if(command.executable) {
                    count += 1;
                    
                    if(count == maxCommandCount)
                        return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Non-executable entries are always listed and do not count toward maxCommandCount; hidden
        /// executable ones are skipped. Starts at the command at _commandIndex.
        /// </summary>
        void UpdateVisibleCommands() {
            commands.Clear();
            int count = 0;

            for(int i = _commandIndex; i < _allCommandModels.Count; i++) {
                var commandModel = _allCommandModels[i];
                if(commandModel.executable && !commandModel.command.IsVisible())
                    continue;

                commands.Add(commandModel);

                if(commandModel.executable) {
                    count += 1;

                    if(count == maxCommandCount)
                        break;
                }
            }
        }

        void Awake() {
            // Menu settings are read once here; later inspector changes do not reach the menu.
            menu = new ConstructionBarMenuViewModel(maxGroupCount, menuScrollAmount, entryWidth);
            menu.isOpenChanged += OnMenuIsOpenChanged;

            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<ConstructionBarCommandExecuteEvent>(this, OnExecute);
        }

        void OnExecute(ConstructionBarCommandExecuteEvent e) {
            _forcedUpdateRequested = true;
        }

        void OnDestroy() {
            if(menu != null)
                menu.isOpenChanged -= OnMenuIsOpenChanged;

            // Guards against the dispatcher instance no longer existing when this object is
            // destroyed.
            if(ManagerBehaviour<EventDispatcher>.instance != null)
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<ConstructionBarCommandExecuteEvent>(this);

            ConstructionBar.commandRegistered -= OnConstructionBarCommandRegistered;
        }

        void OnMenuIsOpenChanged(ConstructionBarMenuViewModel sender, bool isOpen) {
            _forcedUpdateRequested = true;
            menuOpenedOrClosed?.Invoke(sender, isOpen);
        }

        void LateUpdate() {
            if(_forcedUpdateRequested) {
                // The visible list is rebuilt first, so the forced leaf updates read the new
                // commands.
                UpdateVisibleCommands();
                ForceUiUpdate();
                _forcedUpdateRequested = false;
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame) {
            Initialize();
        }
    }
}
