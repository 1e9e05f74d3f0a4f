/*
 * Keeps at most one fullscreen panel open at a time. Its id is tracked in _openPanelId, and the
 * entries are looked up through a dictionary that Awake builds from the serialized entries.
 * Opening and closing go through SetPanelState, which switches the panel object, updates the open
 * id, raises the events and plays the configured sounds. Hotkeys are polled in Update and the
 * escape key is handled through a registered callback. The manager also reports whether the open
 * panel asks for the game to be paused.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class FullscreenPanelManager : ManagerBehaviour<FullscreenPanelManager>, IGameSpeedOverride
    {
        [Serializable]
        public class FullscreenPanelConfigEntry
        {
            /// <summary>
            /// Unique identifier of the panel.
            /// </summary>
            public string id = "Panel";
            /// <summary>
            /// The fullscreen panel.
            /// </summary>
            public RectTransform panel;
            /// <summary>
            /// The input action to use to toggle the panel.
            /// </summary>
            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton toggleInputButton;
            /// <summary>
            /// Whether to pause the game when it's open.
            /// </summary>
            public bool pauseGame;
            /// <summary>
            /// Whether the panel can be closed with the escape key.
            /// </summary>
            public bool canCloseWithEscape = true;
            /// <summary>
            /// Audio clip to play when opening panel
            /// </summary>
            [GameDataObjectProperty(typeof(AudioEvent))]
            public AudioEvent openAudioClip;
            /// <summary>
            /// Audio clip to play when closing panel
            /// </summary>
            [GameDataObjectProperty(typeof(AudioEvent))]
            public AudioEvent closeAudioClip;
        }

        #region EVENTS

        /// <summary>
        /// Handler that receives fullscreen panel events.
        /// </summary>
        public delegate void FullscreenPanelEventHandler(string id, RectTransform panel, bool pause);
        /// <summary>
        /// Triggered when a fullscreen panel is opened.
        /// </summary>
        public event FullscreenPanelEventHandler panelOpened;
        /// <summary>
        /// Triggered when a fullscreen panel is closed.
        /// </summary>
        public event FullscreenPanelEventHandler panelClosed;

        #endregion

        [SerializeField]
        private FullscreenPanelConfigEntry[] _entries;

        /// <summary>
        /// Null or empty means no panel is open; every open and close path goes through
        /// SetPanelState to change it.
        /// </summary>
        private string _openPanelId;
        /// <summary>
        /// Filled once in Awake; entries with an empty or repeated id are left out, so only
        /// registered ids can be opened.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, FullscreenPanelConfigEntry> _entriesById = new System.Collections.Generic.Dictionary<string, FullscreenPanelConfigEntry>();

        /// <summary>
        /// Open the panel with the given id, if no other panel is currently open.
        /// </summary>
        public void OpenPanel(string id, bool closeCurrentlyOpenPanel)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (!_entriesById.ContainsKey(id))
            {
                Debug.LogError($"Requested to open fullscreen panel with unregistered id '{id}'.");
                return;
            }
            // A component on the panel that implements IFullscreenPanel can veto opening; panels
            // without one can always open.
            var panel = _entriesById[id].panel.GetComponent<IFullscreenPanel>();
            if (panel != null && !panel.CanOpen())
            {
                return;
            }
            // With closeCurrentlyOpenPanel set, the open panel is closed first, even when it is
            // the same id, so close and open events both fire. Without it, the request is ignored
            // while any panel is open.
            if (closeCurrentlyOpenPanel)
            {
                ClosePanel();
            }
            else if (IsAnyPanelOpen())
            {
                return;
            }
           
            SetPanelState(id, true);
            // Edit modes are stopped only after the panel has actually been opened.
            EditMode.StopEditModes();
        }

        /// <summary>
        /// Open the panel with the given id, if no other panel is currently open.
        /// </summary>
        public void OpenPanel(string id)
        {
            // Passes true, so the panel that is open is closed and replaced rather than left in
            // place.
            OpenPanel(id, true);
        }

        /// <summary>
        /// Close any open panel.
        /// </summary>
        public void ClosePanel()
        {
            if (!IsAnyPanelOpen())
            {
                return;
            }

            SetPanelState(_openPanelId, false);
        }

        /// <summary>
        /// Returns true if currently open panel is <paramref name="id"/>
        /// </summary>
        public bool IsPanelOpen(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            // Plain string equality with the tracked id, so it is false when nothing is open.
            return _openPanelId == id;
        }

        public bool IsAnyPanelOpen()
        {
            return !string.IsNullOrEmpty(_openPanelId);
        }

        public GameObject GetPanel(string id)
        {
            // Returns null for an unknown id.
            if (_entriesById.TryGetValue(id, out FullscreenPanelConfigEntry config))
                return config.panel.gameObject;
            return null;
        }

        public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel)
        {
            speedLevel = -1;
            // The out value is -1 in every case; the method returns true only while a panel is
            // open whose entry has pauseGame set.
            return IsAnyPanelOpen() && _entriesById[_openPanelId].pauseGame;
        }

        void SetPanelState(string id, bool active)
        {
            // Callers pass only ids that are in the dictionary or are currently open, so the
            // indexer lookup finds an entry.
            var config = _entriesById[id];
            config.panel.gameObject.SetActive(active);
            if (active)
            {
                // The open id is set before the event is raised, so handlers that call IsPanelOpen
                // see the new panel as open.
                _openPanelId = id;
                OnPanelOpened(id, config.panel, config.pauseGame);

                if (config.openAudioClip)
                {
                    SoundManager.Instance.PlayOneShot(config.openAudioClip, baseVolume : GameOptions.soundUiVolume);
                }
            }
            else
            {
                // Cleared before panelClosed fires, so handlers see no panel as open.
                _openPanelId = null;
                OnPanelClosed(id, config.panel, config.pauseGame);

                if (config.closeAudioClip)
                {
                    SoundManager.Instance.PlayOneShot(config.closeAudioClip, baseVolume : GameOptions.soundUiVolume);
                }
            }
        }

        void OnPanelOpened(string id, RectTransform panel, bool pause)
        {
            panelOpened?.Invoke(id, panel, pause);
            // Opening also sends a global event; closing raises only the C# event.
            EventDispatcher.instance.DispatchEvent(new Events.FullscreenPanelOpenEvent(panel.gameObject));
        }

        private void OnPanelClosed(string id, RectTransform panel, bool pause)
        {
            panelClosed?.Invoke(id, panel, pause);
        }

        bool CanHandleHotkeys()
        {
            // Hotkeys are ignored during a tutorial, while input is locked, while text is being
            // typed into the UI, or while the main menu is shown.
            return !TutorialManager.instance.isTutorialActive
                && !InputManager.IsInputLocked
                && !Utils.IsInputtingTextToUI()
                && !(MainMenu.instance && MainMenu.instance.isShown);
        }

        void Awake()
        {
            // Empty ids are logged and skipped. A repeated id is logged and skipped, so the first
            // entry with that id wins.
            for (int i = 0; i < _entries.Length; i++)
            {
                var config = _entries[i];
                if (string.IsNullOrEmpty(config.id))
                {
                    Debug.LogError($"Empty fullscreen panel id at index {i}");
                }
                else if (_entriesById.ContainsKey(config.id))
                {
                    Debug.LogError($"Duplicated fullscreen panel id '{config.id}' at index {i}");
                }
                else
                {
                    _entriesById[config.id] = config;
                }
            }

            // The callback returns true whenever a panel is open, even when that panel's entry
            // forbids closing with escape, and returns false only when none is open.
            EscapeControl.instance.RegisterHandler(() =>
            {
                if (IsAnyPanelOpen())
                {
                    if (_entriesById[_openPanelId].canCloseWithEscape)
                    {
                        ClosePanel();
                    }
                    return true;
                }

                return false;
            }, order: 500);
        }

        void Update()
        {
            // Nothing is toggled while CanHandleHotkeys is false.
            if (!CanHandleHotkeys()) return;

            // Toggle open panel
            foreach (var config in _entries)
            {
                // Entries without an input button are skipped. A press closes the matching panel
                // if it is the open one; otherwise the one-argument OpenPanel replaces whatever
                // panel is open.
                if (config.toggleInputButton && InputManager.GetButtonDown(config.toggleInputButton))
                {
                    if (IsPanelOpen(config.id))
                    {
                        ClosePanel();
                    }
                    else
                    {
                        OpenPanel(config.id);
                    }
                }
            }
        }
    }
}
