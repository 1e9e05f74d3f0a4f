/*
 * Drives one language button: a click raises onLanguageSelected with the button's language, and
 * the isSelected flag switches between the normal-state and selected-state objects.
 * LanguageSelectionViewModel collects these buttons and sets isSelected.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class LanguageSelectionButtonViewModel : MonoBehaviour
    {
        private Button _button;
        private bool _isSelected;

        [GameDataObjectProperty(typeof(Language))]
        public Language language;

        [FormerlySerializedAs("_normalStateEnabledUi")]
        public Transform normalStateEnabledUi;
        [FormerlySerializedAs("_selectedStateEnabledUi")]
        public Transform selectedStateEnabledUi;

        public LanguageSelectedUnityEvent onLanguageSelected;

        public bool isSelected
        {
            get => _isSelected;

            // Only a real change refreshes the objects, which is why Awake calls UpdatedUi once
            // itself.
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    UpdatedUi();
                }
            }
        }

        private void UpdatedUi()
        {
            // Either object may be left unassigned; a missing one is skipped.
            if (normalStateEnabledUi)
            {
                normalStateEnabledUi.gameObject.SetActive(!isSelected);
            }

            if (selectedStateEnabledUi)
            {
                selectedStateEnabledUi.gameObject.SetActive(isSelected);
            }
        }

        private void Awake()
        {
            _button = GetComponent<Button>();
            if (!_button)
            {
                Debug.LogErrorFormat("No UGUI button found on {0}!", name);
                // Without a Button the listener is never added and the initial UpdatedUi call is
                // skipped too.
                return;
            }

            _button.onClick.AddListener(() =>
            {
                // A button with no language assigned ignores clicks.
                if (!language)
                {
                    return;
                }

                onLanguageSelected.Invoke(language);
            });

            UpdatedUi();
        }

        [System.Serializable]
        public class LanguageSelectedUnityEvent : UnityEvent<Language>
        {
        }
    }
}
