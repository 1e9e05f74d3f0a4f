/*
 * Keeps a per-frame state table for every InputButton asset and answers button and axis queries
 * from it. Awake copies each asset's keys into an InputEntry, indexes the buttons by asset name
 * and then applies the player's saved overrides through InputSerializer. Update polls the
 * keyboard, mouse and legacy axes into each entry's ButtonState, and the static queries read that
 * state. InputSerializer writes to a JSON file only the bindings that differ from the asset
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using IO = System.IO;

namespace ProjectAutomata {
    public class InputManager : MonoBehaviour {
        static InputManager _instance;
        static bool _hasInstance;
        InputSerializer serializer = new InputSerializer();
        InputFormatter formatter = new InputFormatter();
        Dictionary<string, InputButton> buttonNameMap;
        Dictionary<InputButton, InputEntry> inputMap;

        /// <summary>
        /// Creates a persistent GameObject on first access. Adding the component runs Awake at
        /// once, which sets _instance, so the first call already returns the new manager.
        /// </summary>
        public static InputManager instance {
            get {
                if (!_hasInstance) {
                    var obj = new GameObject(nameof(InputManager), typeof(InputManager));
                    DontDestroyOnLoad(obj);
                }
                return _instance;
            }
        }
        /// <summary>
        /// Written in LateUpdate, so during Update it still holds the previous frame's pointer
        /// position.
        /// </summary>
        Vector3 _lastPointerPosition;
        Vector3 _pointerDelta;
        bool _pointerMovedLastFrame;
        /// <summary>
        /// Current keys of one button, which may differ from the asset's keys, plus the state
        /// Update refreshes each frame.
        /// </summary>
        public class InputEntry {
            public Key[] keys;
            public ButtonState state;
        }
        void Awake() {
            _instance = this;
            _hasInstance = true;
            inputMap = new Dictionary<InputButton, InputEntry>();
            GetButtons().ForEach(AddInputEntry);
            // Keyed by asset name, which is how saved overrides and {button:...} tokens find a
            // button; ToDictionary throws if two assets share a name.
            buttonNameMap = inputMap.Keys.ToDictionary(b => b.name);
            serializer.Initialize();
            // A failed load is logged and Awake goes on, so entries not yet overridden keep their
            // asset keys.
            try {
                serializer.LoadFromDisk(buttonNameMap, inputMap);
            } catch (Exception ex) {
                Debug.LogError("Could not load keybindings");
                Debug.LogException(ex);
            }
        }
        void Update() {
            // Previous minus current position, e.g. moving from x 100 to x 110 gives a delta x of
            // -10.
            _pointerDelta = _lastPointerPosition - pointerPosition;
            _pointerMovedLastFrame = Vector3.Distance(_lastPointerPosition, pointerPosition) > 0;

            var dt = Time.unscaledDeltaTime;
            foreach (var kv in inputMap) {
                var entry = kv.Value;
                // Buttons without a Unity axis name are driven by their own keys; the others copy
                // Unity's legacy input state.
                if (string.IsNullOrEmpty(kv.Key.unityButtonKey)) {
                    entry.state.upThisFrame = false;
                    // Down fires only on the frame the first key goes down while the button was
                    // up; holding keeps isDown true without repeating downThisFrame.
                    entry.state.downThisFrame = !entry.state.isDown && IsAnyKeyDown(entry.keys);


                    // The button is released only once none of its keys is held, and upThisFrame
                    // is then true for that single frame.
                    if (entry.state.downThisFrame) {
                        entry.state.isDown = true;
                    } else if (entry.state.isDown && !IsAnyKeyDown(entry.keys)) {
                        entry.state.isDown = false;
                        entry.state.upThisFrame = true;
                    }
                    // Runs after isDown is updated, so button axis values use this frame's press
                    // state. The smoothed pass reads buttonAxis from the previous frame before it
                    // is overwritten below.
                    GetAxisSum(kv, false, out var axis, out var buttonAxis);
                    GetAxisSum(kv, true, out var axisRaw, out var buttonAxisRaw);
                    entry.state.axis = axis;
                    entry.state.axisRaw = axisRaw;
                    entry.state.buttonAxis = buttonAxis;
                    entry.state.buttonAxisRaw = buttonAxisRaw;
                } else {
                    entry.state.downThisFrame = Input.GetButtonDown(kv.Key.unityButtonKey);
                    entry.state.isDown = Input.GetButton(kv.Key.unityButtonKey);
                    entry.state.upThisFrame = Input.GetButtonUp(kv.Key.unityButtonKey);
                    entry.state.axis = Input.GetAxis(kv.Key.unityButtonKey);
                    entry.state.axisRaw = Input.GetAxisRaw(kv.Key.unityButtonKey);
                    entry.state.buttonAxis = 0;
                }
            }
        }
        void LateUpdate() {
            _lastPointerPosition = pointerPosition;
        }
        bool IsAnyKeyDown(Key[] keys) {
            foreach (var key in keys) {
                if (IsDown(key))
                    return true;
            }
            return false;
        }
        bool IsValid(Key key) {
            return (key.keyCode != KeyCode.None || key.axisType != AxisType.None);
        }
        bool IsValid(ModifierKey key) {
            return key.keyCode != KeyCode.None;
        }
        bool HasAxis(Key key) {
            return key.axisType != AxisType.None;
        }
        /// <summary>
        /// A key without a valid modifier is also down while a modifier is held, so pressing Ctrl+1
        /// also sets a plain 1 binding.
        /// </summary>
        bool IsDown(Key key) {
            var modOk = !IsValid(key.modifier) || IsDown(key.modifier.GetKeyCode());
            return modOk && IsDown(key.GetKeyCode());
        }
        /// <summary>
        /// Falls back to the counterpart from InputEquivalent, e.g. a LeftShift binding is also
        /// down while only RightShift is held.
        /// </summary>
        bool IsDown(KeyCode keyCode) {
            if (Input.GetKey(keyCode))
                return true;
            return InputEquivalent.equivalent.TryGetValue(keyCode, out keyCode) && Input.GetKey(keyCode);
        }
        /// <summary>
        /// Reads Unity's legacy mouse axes by their built-in names; an AxisType without a case here
        /// throws.
        /// </summary>
        float GetAxis(Key key, bool raw) {
            switch (key.axisType) {
                case AxisType.None:
                    return 0.0f;
                case AxisType.MouseX: return raw ? Input.GetAxisRaw("Mouse X") : Input.GetAxis("Mouse X");
                case AxisType.MouseY: return raw ? Input.GetAxisRaw("Mouse Y") : Input.GetAxis("Mouse Y");
                case AxisType.ScrollWheel: return raw ? Input.GetAxisRaw("Mouse ScrollWheel") : Input.GetAxis("Mouse ScrollWheel");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Adds every axis key scaled by sensitivity and takes the largest value among the plain
        /// keys, then clamps both results to -1..1. In the smoothed pass, a held key with
        /// sensitivity 5 and 0.02 s frames rises 0.1 per frame and reaches 1 after ten frames;
        /// releasing it drops the value straight to 0.
        /// </summary>
        void GetAxisSum(KeyValuePair<InputButton, InputEntry> pair, bool raw, out float axisSum, out float buttonAxisSum) {
            axisSum = 0;
            buttonAxisSum = 0;
            foreach (var key in pair.Value.keys) {
                if (HasAxis(key)) {
                    axisSum += GetAxis(key, raw) * pair.Key.sensitivity;
                } else {
                    if (raw) {
                        buttonAxisSum = Mathf.Max(buttonAxisSum, pair.Value.state.isDown ? 1 : 0);
                    } else {
                        //allow sensitivity-based small gradations from 0-1 to 1: this allows for sensitivity value logic
                        buttonAxisSum = Mathf.Max(buttonAxisSum, pair.Value.state.isDown ? Mathf.Clamp01(pair.Value.state.buttonAxis + Time.unscaledDeltaTime * pair.Key.sensitivity) : 0);
                    }
                }
            }
            axisSum = Mathf.Clamp(axisSum, -1, 1);
            buttonAxisSum = Mathf.Clamp(buttonAxisSum, -1, 1);
        }
        /// <summary>
        /// Nesting count: each LockInput needs its own UnlockInput before input counts as unlocked
        /// again, and ForceUnlock clears all of them at once.
        /// </summary>
        int lockCounter;
        public static bool IsInputLocked => instance.isInputLocked;
        public bool isInputLocked => lockCounter > 0;
        public void LockInput() {
            lockCounter++;
        }
        public void UnlockInput() {
            lockCounter--;
        }
        public void ForceUnlock() {
            lockCounter = 0;
        }
        /// <summary>
        /// Errors from the serializer are logged rather than thrown, so a failed save leaves the
        /// in-memory bindings in place.
        /// </summary>
        public void SaveOverridesToDisk() {
            try {
                serializer.SaveOverridesToDisk(inputMap);
            } catch (Exception ex) {
                Debug.LogError("Could not save keybindings to file");
                Debug.LogException(ex);
            }
        }

        void AddInputEntry(InputButton button) {
            inputMap.Add(button, new InputEntry { keys = button.keys?.CopyArray() ?? new Key[0] });
        }
        List<InputButton> GetButtons() {
            return GameData.instance.GetAssets<InputButton>();
        }
        /// <summary>
        /// Rebuilds every entry from the asset keys, dropping overrides and press state.
        /// buttonNameMap is not rebuilt, and the file changes only when SaveOverridesToDisk runs.
        /// </summary>
        public void SetDefaultKeys() {
            inputMap.Clear();
            GetButtons().ForEach(AddInputEntry);
        }
        public InputButton GetInputButton(string name) {
            buttonNameMap.TryGetValue(name, out var button);
            return button;
        }
        public string Format(string val) {
            return formatter.Format(val);
        }
        /// <summary>
        /// Returns the array held by the entry itself, or null for an unknown button.
        /// </summary>
        public Key[] GetKeys(InputButton button) {
            if (instance.inputMap.TryGetValue(button, out var entry)) {
                return entry.keys;
            }
            return null;
        }
        /// <summary>
        /// A missing button or an index past the end gives default(Key).
        /// </summary>
        public Key GetKey(InputButton button, int index) {
            if (instance.inputMap.TryGetValue(button, out var entry)) {
                if (index < entry.keys.Length) {
                    return entry.keys[index];
                }
            }
            return default;
        }

        /// <summary>
        /// Replaces the entry's array and ignores unknown buttons; nothing is saved until
        /// SaveOverridesToDisk.
        /// </summary>
        public void SetKeys(InputButton button, IEnumerable<Key> keys) {
            if (instance.inputMap.TryGetValue(button, out var entry)) {
                entry.keys = keys.ToArray();
            }
        }
        public static bool HasKey(InputButton button) {
            return instance.inputMap.TryGetValue(button, out var val) && val.keys.Any(instance.IsValid);
        }
        /// <summary>
        /// Shows only the first valid key, e.g. keys [None, Ctrl+1, F2] print as Ctrl + 1. A button
        /// with no valid key prints No Valid Key, and one outside the map prints Missing Button.
        /// </summary>
        public static string ToString(InputButton button) {
            if (!button) return "Null";
            if (instance.inputMap.TryGetValue(button, out var entry)) {
                Key? validKey = null;
                foreach (var key in entry.keys) {
                    if (instance.IsValid(key)) {
                        validKey = key;
                        break;
                    }
                }
                if (validKey.HasValue)
                    return ToString(validKey.Value);

                return "No Valid Key";
            }
            return "Missing Button";
        }
        /// <summary>
        /// An axis key prints only the axis name and ignores its modifier. Otherwise a valid
        /// modifier is prefixed, e.g. LeftControl with Alpha1 gives Ctrl + 1.
        /// </summary>
        public static string ToString(Key key) {
            if (key.axisType != AxisType.None)
                return instance.formatter.Format(key.axisType);
            var str = string.Empty;
            str += !instance.IsValid(key.modifier) ? string.Empty : $"{instance.formatter.Format(key.modifier.keyCode)} + ";
            str += instance.formatter.Format(key.keyCode);
            return str;
        }
        /// <summary>
        /// Takes a whole braced match such as {button:Pause}, strips the braces and looks up the
        /// text after the seven-character button: prefix. Any other content, or an unknown name,
        /// returns the match unchanged.
        /// </summary>
        public static string ButtonMatchReplacer(Match match) {
            var matchStr = match.Value;
            var str = matchStr.Substring(1, matchStr.Length - 2);
            if (str.StartsWith("button:")) {
                var button = instance.GetInputButton(str.Substring(7));
                if (button) {
                    return ToString(button);
                }

            }
            return matchStr;
        }

        /// <summary>
        /// Compares against the current bindings, not the asset defaults.
        /// </summary>
        public IEnumerable<InputButton> IsAssigned(Key key) {
            // Struct equality compares key code, axis and modifier together, so Ctrl+1 and plain 1
            // count as different keys. The query is lazy and reflects inputMap at the time it is
            // enumerated.
            return inputMap.Where(kv => kv.Value.keys.Contains(key)).Select(kv => kv.Key);
        }

        /// <summary>
        /// State was set in this frame's Update; a null or unmapped button reads as not pressed.
        /// </summary>
        public static bool GetButton(InputButton button) {
            if (button == null) {
                return false;
            }
            return instance.inputMap.TryGetValue(button, out var val) && val.state.isDown;
        }
        public static bool GetButtonDown(InputButton button) {
            if (button == null) {
                return false;
            }
            return instance.inputMap.TryGetValue(button, out var val) && val.state.downThisFrame;
        }
        public static bool GetButtonUp(InputButton button) {
            if (button == null) {
                return false;
            }
            return instance.inputMap.TryGetValue(button, out var val) && val.state.upThisFrame;
        }

        /// <summary>
        /// Names of InputButton assets take precedence; any other name goes to Unity's legacy
        /// Input.
        /// </summary>
        public static bool GetButton(string key) {
            if (string.IsNullOrEmpty(key))
                return false;
            if (instance.buttonNameMap.TryGetValue(key, out var button)) {
                return GetButton(button);
            }
            return Input.GetButton(key);
        }
        public static bool GetButtonDown(string key) {
            if (string.IsNullOrEmpty(key))
                return false;
            if (instance.buttonNameMap.TryGetValue(key, out var button)) {
                return GetButtonDown(button);
            }
            return Input.GetButtonDown(key);
        }
        /// <summary>
        /// Returns true on the frame the button is released.
        /// </summary>
        public static bool GetButtonDownUp(string key) {
            if (string.IsNullOrEmpty(key))
                return false;
            if (instance.buttonNameMap.TryGetValue(key, out var button)) {
                return GetButtonUp(button);
            }
            return Input.GetButtonUp(key);
        }

        /// <summary>
        /// Adds the axis and button-axis parts and clamps them, e.g. a scroll axisRaw of 0.7 plus a
        /// held key's 1 gives 1.
        /// </summary>
        public static float GetAxisRaw(InputButton button) {
            if (button == null)
                return 0;
            if (instance.inputMap.TryGetValue(button, out var val)) {
                return Mathf.Clamp(val.state.axisRaw+val.state.buttonAxisRaw, -1, 1);
            }
            return 0;
        }
        public static float GetAxis(InputButton button) {
            if (button == null)
                return 0;
            if (instance.inputMap.TryGetValue(button, out var val)) {
                return Mathf.Clamp(val.state.axis + val.state.buttonAxis, -1, 1);
            }
            return 0;
        }
        /// <summary>
        /// Positive minus negative, e.g. both held gives 1 - 1 = 0 and only negative held gives -1.
        /// </summary>
        public static float GetAxisRaw(InputButton positive, InputButton negative) {
            return Mathf.Clamp(GetAxisRaw(positive) - GetAxisRaw(negative), -1, 1);
        }
        /// <summary>
        /// A null or empty name, or one not matching an asset, is passed on to Unity's
        /// Input.GetAxis.
        /// </summary>
        public static float GetAxis(string key) {
            if (!string.IsNullOrEmpty(key)) {
                if (instance.buttonNameMap.TryGetValue(key, out var button)) {
                    return GetAxis(button);
                }
            }
            return Input.GetAxis(key);
        }
        public static float GetAxisRaw(string key) {
            if (!string.IsNullOrEmpty(key)) {
                if (instance.buttonNameMap.TryGetValue(key, out var button)) {
                    return GetAxisRaw(button);
                }
            }
            return Input.GetAxisRaw(key);
        }

        public static Vector3 pointerPosition => Input.mousePosition;
        public static Vector3 pointerDelta => instance._pointerDelta;
        public static bool pointerMoved => instance._pointerMovedLastFrame;
        public static bool pointerPresent => Input.mousePresent;
    }
    /// <summary>
    /// Stores per-button keys as JSON keyed by asset name. Initialize must run first, since it sets
    /// the file path both other methods use.
    /// </summary>
    public class InputSerializer {
        [Serializable]
        class InputEntryModel {
            public Key[] keys;
        }
        const string KeybindingsPath = "/RiseOfIndustry/";
        const string KeybindingsFileName = "Keybindings";
        string keybindingsPath;
        string keybindingsFilePath;
        public void Initialize() {
            if (keybindingsPath == null) {
                // The folder sits under the user's application-data directory and is created if
                // absent; the null checks let Initialize run more than once.
                keybindingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + KeybindingsPath;
            }

            if (!IO.Directory.Exists(keybindingsPath)) {
                IO.Directory.CreateDirectory(keybindingsPath);
            }
            if (keybindingsFilePath == null) {
                keybindingsFilePath = IO.Path.Combine(keybindingsPath, "Keybindings.json");
            }
        }
        public void SaveOverridesToDisk(Dictionary<InputButton, InputManager.InputEntry> inputMap) {
            var serializableMap = new Dictionary<string, InputEntryModel>();
            foreach (var kv in inputMap) {
                // Only buttons whose current keys differ from the asset keys are written, so
                // unchanged bindings keep following the asset defaults.
                if (!kv.Key.keys.SequenceEqual(kv.Value.keys)) {
                    serializableMap.Add(kv.Key.name, new InputEntryModel { keys = kv.Value.keys });
                }
            }
            // File.Create truncates an existing file, so buttons reset to defaults drop out of it
            // on the next save.
            using (var fs = IO.File.Create(keybindingsFilePath)) {
                using (var sw = new IO.StreamWriter(fs)) {
                    using (var jw = new Newtonsoft.Json.JsonTextWriter(sw)) {
                        var serializer = new Newtonsoft.Json.JsonSerializer();
                        serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                        serializer.Serialize(jw, serializableMap);
                    }
                }
            }
        }
        public void LoadFromDisk(Dictionary<string, InputButton> buttonNameMap, Dictionary<InputButton, InputManager.InputEntry> inputMap) {
            // With no file, every button keeps its asset keys.
            if (!IO.File.Exists(keybindingsFilePath)) return;
            using (var fs = IO.File.OpenRead(keybindingsFilePath)) {
                using (var sw = new IO.StreamReader(fs)) {
                    using (var jr = new Newtonsoft.Json.JsonTextReader(sw)) {
                        var serializer = new Newtonsoft.Json.JsonSerializer();
                        var serializableMap = serializer.Deserialize<Dictionary<string, InputEntryModel>>(jr);
                        foreach (var entry in serializableMap) {
                            // Names no longer matching an asset are skipped; the loaded array
                            // replaces the entry's keys as a whole.
                            if (buttonNameMap.TryGetValue(entry.Key, out var button)) {
                                inputMap[button].keys = entry.Value.keys;
                            }
                        }
                    }
                }
            }
        }
    }
}
