/*
 * Holds localized title, message and option strings for three keybinding dialogs: resetting to
 * defaults, duplicate keys and applying bindings; the class is marked LocalizedType and created
 * through the asset menu.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [LocalizedType]
    [CreateAssetMenu(menuName = "Rise of Industry/Localization/Properties/Keybindings Localizations")]
    public class KeybindingsLocalizations : ScriptableObject
    {
        public string resetToDefaultTitle;
        public string resetToDefaultMessage;
        public string resetToDefaultOption;

        public string duplicateKeyTitle;
        public string duplicateKeyMessage;
        public string duplicateKeyOption;

        public string keybindingAppyTitle;
        public string keybindingAppyMessage;
        public string keybindingAppyOption;
    }
}
