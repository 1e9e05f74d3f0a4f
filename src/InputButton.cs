/*
 * Defines the data assets for input bindings. Each InputButton names a category, its default keys
 * and its display text, and InputManager treats those keys as defaults that players can override.
 * A Key binds either a key code with an optional modifier or a mouse axis.
 */
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/Input/Category")]
    [SavegameGameDataObject(gameDataType = "buttonCategories")]
    public class ButtonCategory : DataCategory {}

    [CreateAssetMenu(menuName = "Rise of Industry/Input/Button")]
    [SavegameGameDataObject(gameDataType = "inputButtons")]
    public class InputButton : ScriptableObject {
        [GameDataObjectProperty(typeof(ButtonCategory))]
        public ButtonCategory category;
        [NonLocalizedField]
        public string unityButtonKey;
        public Key[] keys;
        public string displayName;
        [TextArea]
        public string description;
        public int uiOrder;
        public bool debugButton;
        /// <summary>
        /// Scales axis input and the per-second ramp of button axis values; at 1000 a held key
        /// reaches full value within one frame at any frame time above a millisecond.
        /// </summary>
        public float sensitivity = 1000;
        public override string ToString() {
            return InputManager.ToString(this);
        }
    }
    [System.Serializable]
    public struct Key {
        public KeyCode keyCode;
        public AxisType axisType;
        public ModifierKey modifier;
        public KeyCode GetKeyCode() {
            return keyCode;
        }
    }
    [System.Serializable]
    public struct ModifierKey {
        public KeyCode keyCode;
        public KeyCode GetKeyCode() {
            return keyCode;
        }
    }
}
