/*
 * Backs an error popup that is shown when ModLoader raises modError. It exposes the failing mod's
 * name and folder, plus the exception message and stack trace, as bindable properties, and offers
 * an Exit action that quits the application.
 */
using System;
using UnityEngine;
using Application = UnityEngine.Application;

namespace ProjectAutomata {
    public class ErrorPopupViewModel : MonoBehaviour {
        public ModLoader modLoader;

        // State
        private ModInstance _mod;

        // View model
        public bool visible { get; private set; }
        public string modPath { get; private set; }
        public bool faultyModKnown => _mod != null;
        public string modName => _mod?.description?.name;
        public string error { get; private set; }
        public bool hasError => !string.IsNullOrEmpty(error);

        public void Exit() {
            Application.Quit();
        }

        private void Awake() {
            // The loader reference must be assigned before Awake, because the subscription is made
            // here and errors are reported while loading runs.
            modLoader.modError += OnModError;
        }

        private void OnDestroy() {
            // Unity's overloaded bool check skips the unsubscribe when the loader object is
            // already destroyed.
            if (modLoader) {
                modLoader.modError -= OnModError;
            }
        }

        private void OnModError(ModInstance mod, string path, Exception e) {
            // The mod is null for folders that failed before a ModInstance was created, which
            // leaves faultyModKnown false and modPath as the only identifier.
            _mod = mod;
            modPath = path;
            // Preload failures are reported with a null exception, which leaves no error text.
            error = e != null ? e.Message + "\n" + e.StackTrace : null;
            visible = true;
        }
    }
}
