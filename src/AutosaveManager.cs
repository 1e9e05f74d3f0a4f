/*
 * Runs periodic autosaves, rotating through numbered save slots, except during the tutorial or in
 * demo builds. Update adds up unscaled time. Once the configured interval is reached, it starts
 * the Autosave coroutine, moves to the next slot and resets the timer. The coroutine plays a UI
 * animation, waits, locks input, writes the savegame, waits a few frames, unlocks input and hides
 * the animation again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Newtonsoft.Json;

namespace ProjectAutomata {
    public class AutosaveManager : ManagerBehaviour<AutosaveManager> {
        [Header("Debug")]
        public float timePassedSinceLastAutosave;
        public Animator uiAnimation;
        public float uiAnimationSaveDelay;
        public float uiAnimationDisableDelay;

        public int autosaveSlotId = 1;
        public string animationName = "autosave-animation";

        public void Update() {
            if(!CanAutoSave()) return;
            // Unscaled time keeps the interval counting in real seconds even when the game's time
            // scale changes, such as while paused.
            timePassedSinceLastAutosave += Time.unscaledDeltaTime;
            if(timePassedSinceLastAutosave >= GameOptions.autosaveInterval) {
                try {
                    StartCoroutine(Autosave());
                } catch (Exception e) {
                    Debug.LogException(e);
                }

                // only x slots, going back from 1 to x
                autosaveSlotId++;
                // With autosaveSlots at 3, the id goes 1, 2, 3 and then wraps back to 1.
                if(autosaveSlotId > GameOptions.autosaveSlots) {
                    autosaveSlotId = 1;
                }
                timePassedSinceLastAutosave = 0;
            }
        }

        private bool CanAutoSave() {
            return !TutorialManager.instance.isTutorialActive 
                && !GameVersion.Get().demo;
        }

        private IEnumerator Autosave() {
            uiAnimation.gameObject.SetActive(true);
            uiAnimation.Play(animationName, -1, 0);
            yield return new WaitForSecondsRealtime(uiAnimationSaveDelay);

            string saveName = $"Autosave {autosaveSlotId}";

            // lock input so the UI is static while we create the savegame and screenshot
            InputManager.instance.LockInput();

            // create savegame
            try {
                // Any exception from building or writing the savegame is caught and logged, so the
                // coroutine still reaches the unlock below and input does not stay locked.
                SavegameStorage.SaveSavegame(saveName, SavegameManager.instance.CreateSavegame(), SavegameHeader.Create(saveName));
            } catch (Exception e) {
                Debug.LogError($"Savegame exception on autosave!");
                Debug.LogException(e);
            }

            // don't unlock input too early
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            InputManager.instance.UnlockInput();

            yield return new WaitForSecondsRealtime(uiAnimationDisableDelay);
            uiAnimation.gameObject.SetActive(false);
        }
    }
}
