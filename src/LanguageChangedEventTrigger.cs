using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    // Invokes a Unity event after the language has changed.
    public class LanguageChangedEventTrigger : MonoBehaviour
    {
        // We only need this wrapper to have a generic that can be serialized by Unity :(
        [System.Serializable]
        public class LanguageChangedEvent : UnityEvent<Language>
        {
        }

        public LanguageChangedEvent onLanguageChanged;

        /*********************************** MonoBehaviour members *********************************/

        private void Awake()
        {
            // Subscribing in Awake also creates the I18n singleton if it doesn't exist yet.
            I18n.instance.lateLanguageChanged += OnLateLanguageChanged;
        }

        private void OnDestroy()
        {
            // During shutdown the instance is null, and the getter doesn't create a new one then.
            if (I18n.instance)
            {
                I18n.instance.lateLanguageChanged -= OnLateLanguageChanged;
            }
        }

        private void OnLateLanguageChanged(Language language)
        {
            onLanguageChanged.Invoke(language);
        }
    }
}
