/*
 * Handles the quicksave and quickload keys, except during the tutorial or in demo builds. Each
 * frame in which input is not locked, the save key starts the Quicksave coroutine. That coroutine
 * writes one fixed-name save with the same animation, input lock and frame waits as the autosave.
 * The load key stages that save as the world source and starts the game through the main menu.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using Newtonsoft.Json;

namespace ProjectAutomata {
    public class QuicksaveManager : ManagerBehaviour<QuicksaveManager> {
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton quickSaveButton;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton quickLoadButton;

        public Animator uiAnimation;
        public float uiAnimationSaveDelay;
        public float uiAnimationDisableDelay;

        public string animationName = "autosave-animation";

        public void Update() {
            if(!CanQuickSaveOrLoad()) return;
            // Once the coroutine has locked input, this check ignores both keys until it unlocks.
            if(InputManager.IsInputLocked) return;

            if(InputManager.GetButtonDown(quickSaveButton)) {
                StartCoroutine(Quicksave());
            }

            if(InputManager.GetButtonDown(quickLoadButton)) {
                Quickload();
            }
        }

        private bool CanQuickSaveOrLoad() {
            return !TutorialManager.instance.isTutorialActive 
                && !GameVersion.Get().demo;
        }

        private void Quickload() {
            // If no quicksave exists, the load key does nothing.
            if(!SavegameStorage.SavegameExists("Quicksave")) return;

            WorldStartupParameters.Stage(new WorldStartupParameters.WorldSourceLoad(SavegameStorage.GetSavegamePath("Quicksave")));
            MainMenu.instance.StartGame();
        }

        private IEnumerator Quicksave() {
            uiAnimation.gameObject.SetActive(true);
            uiAnimation.Play(animationName, -1, 0);
            yield return new WaitForSecondsRealtime(uiAnimationSaveDelay);

            // Every quicksave uses the one name that Quickload looks for.
            string saveName = $"Quicksave";

            // lock input so the UI is static while we create the savegame and screenshot
            InputManager.instance.LockInput();

            // create savegame
            try {
                SavegameStorage.SaveSavegame(saveName, SavegameManager.instance.CreateSavegame(), SavegameHeader.Create(saveName));
            } catch (Exception e) {
                Debug.LogError($"Quicksave failed! See exception: ");
                Debug.LogException(e);
            }

            // don't unlock input too early
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            // This unlock runs whether or not the save threw, because the exception is caught
            // above.
            InputManager.instance.UnlockInput();

            yield return new WaitForSecondsRealtime(uiAnimationDisableDelay);
            uiAnimation.gameObject.SetActive(false);
        }
    }
}
