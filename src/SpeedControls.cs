/*
 * Owns the game speed level, where -1 means paused and 0 upward indexes speedLevels. It applies
 * each change to Time.timeScale, the sound snapshot, a UI sound and listeners. SetLevel, SetPause
 * and TogglePause all end in SetLevel. SetLevel clamps the level, dispatches a SpeedChangeEvent,
 * optionally plays a clip, loads a snapshot, updates the time scale and raises onLevelChangeEvent.
 * Each frame, Update first asks the registered overrides in order whether they force a level; it
 * reads the pause and speed buttons only when none does. Becoming ready registers the overrides,
 * pauses a new game and reapplies a loaded game's level.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class SpeedControls : ManagerBehaviour<SpeedControls>, IGameSpeedOverride, IWorldReadyListener
    {
        /// <summary>
        /// Pause sits below the speed indices, so valid levels run from -1 to levelCount - 1.
        /// </summary>
        public const int PAUSE_SPEED_LEVEL = -1;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton pauseButton;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton[] speedButtons;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton turboSpeed;

        public float[] speedLevels = new[] {1f};
        public float editorOnlySuperSpeed = 20f;

        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent playOnPause;

        [GameDataObjectProperty(typeof(AudioEvent))]
        public System.Collections.Generic.List<AudioEvent> playOnLevelChange;

        [Header("DEBUG")]
        [SavegameSerialized] public int level;
        [SavegameSerialized] public int levelBeforePause;

        public delegate void OnLevelChange(int level);

        public event OnLevelChange onLevelChangeEvent;

        public int levelCount => speedLevels.Length;

        public bool isPaused => level == PAUSE_SPEED_LEVEL;

        public void SetLevel(int level, bool playAudio)
        {
            // Requesting the current level does nothing: no event, sound, snapshot or listener
            // call follows.
            if (level == this.level) return;
            
            var newLevel = Mathf.Clamp(level, PAUSE_SPEED_LEVEL, levelCount - 1);
            var oldLevel = this.level;
            this.level = newLevel;
            // The event is dispatched before audio and time scale change; its userChanged flag
            // carries playAudio.
            EventDispatcher.instance.DispatchEvent(new SpeedChangeEvent(oldLevel, newLevel, playAudio));

            // PlaySpeedChangeClip reads this.level, which is already updated, so it plays the clip
            // for the new level.
            if (playAudio) PlaySpeedChangeClip();

            // speedSnapshots is indexed by level + 1, so pause uses entry 0 and level 0 uses entry
            // 1.
            SoundManager.Instance.LoadSnapshot(SoundManager.Instance.speedSnapshots[level + 1]);

            UpdateTimeScale();

            // Listeners receive the clamped level after Time.timeScale has been applied.
            onLevelChangeEvent?.Invoke(newLevel);
        }

        public void SetLevel(int level)
        {
            SetLevel(level, true);
        }

        public void SetPause(bool playAudio)
        {
            SetLevel(PAUSE_SPEED_LEVEL, playAudio);
        }

        public void SetPause()
        {
            SetPause(true);
        }

        public void TogglePause(bool playAudio)
        {
            if (level == PAUSE_SPEED_LEVEL)
            {
                // SetPause does not record levelBeforePause, so unpausing here returns to
                // whichever level was last stored by this method or loaded from a save.
                SetLevel(levelBeforePause, playAudio);
            }
            else
            {
                levelBeforePause = level;
                SetLevel(PAUSE_SPEED_LEVEL, playAudio);
            }
        }

        public void TogglePause()
        {
            TogglePause(true);
        }

        public void UpdateTimeScale()
        {
            // Pause stops scaled time; otherwise the level indexes speedLevels, so with {1, 2, 4}
            // level 2 runs at 4x.
            Time.timeScale = level != PAUSE_SPEED_LEVEL ? speedLevels[level] : 0;
        }

        private void PlaySpeedChangeClip()
        {
            AudioEvent clip = null;
            if (level == PAUSE_SPEED_LEVEL)
                clip = playOnPause;
            else if (level >= 0 && level < playOnLevelChange.Count)
                clip = playOnLevelChange[level];

            // No clip plays for a level beyond playOnLevelChange or when the chosen entry is
            // missing.
            if (!clip) return;

            var volume = GameOptions.soundUiVolume;
            SoundManager.Instance.PlayOneShot(clip, baseVolume: volume);
        }

        /// <summary>
        /// The order of entries matters, because Update applies the first override that claims the
        /// level.
        /// </summary>
        private System.Collections.Generic.List<IGameSpeedOverride> _speedOverrides = new System.Collections.Generic.List<IGameSpeedOverride>();
        
        private void RegisterOverrides()
        {
            _speedOverrides.Add(TutorialManager.instance);
            _speedOverrides.Add(ScenarioManager.instance);
            _speedOverrides.Add(State.instance);
            _speedOverrides.Add(FullscreenPanelManager.instance);
            // This object is registered last; its own check covers the main menu and typing into
            // UI.
            _speedOverrides.Add(this);
        }

        private void Update()
        {
            foreach (var speedOverride in _speedOverrides)
            {
                // If an override returns the current level, SetLevel does nothing, but the early
                // return still blocks player input for this frame.
                if (speedOverride.OverrideSpeedLevel(level, out var speedLevel))
                {
                    SetLevel(speedLevel, playAudio: false);
                    return;
                }
            }

            // Speed input is ignored until a local player exists and has built its HQ.
            if (!Player.localPlayer || !Player.localPlayer.hqBuilt) return;

            if (InputManager.GetButtonDown(pauseButton))
            {
                TogglePause();
            }

            // Button index i selects level i, and only the first pressed button is applied in a
            // frame.
            for (var i = 0; i < speedButtons.Length; i++)
            {
                var button = speedButtons[i];
                if (InputManager.GetButtonDown(button))
                {
                    SetLevel(i);
                    return;
                }
            }
        }

        public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel)
        {
            speedLevel = currentSpeedLevel;
            // Keeps the current level and returns true while the main menu is shown or text is
            // being typed, which freezes the speed and blocks speed hotkeys.
            return MainMenu.instance && MainMenu.instance.isShown || Utils.IsInputtingTextToUI();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Before this runs the override list is empty, so Update goes straight to input
            // handling.
            RegisterOverrides();
            
            // A new game starts paused without a sound. A loaded game keeps its saved level and
            // only reapplies Time.timeScale, which the save does not store.
            if (!isLoadedFromSavegame)
                SetPause(playAudio: false);
            else
                UpdateTimeScale();
        }
    }
}
