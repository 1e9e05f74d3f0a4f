/*
 * Collects the child language buttons in Awake, listens to their clicks and preselects
 * defaultLanguage; ConfirmSelection then loads the chosen language, records that a choice was made
 * and closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class LanguageSelectionViewModel : MonoBehaviour
    {
        public LanguageSelectionPopup languagePopup;

        [GameDataObjectProperty(typeof(Language))]
        public Language defaultLanguage;

        private List<LanguageSelectionButtonViewModel> _buttons;

        public Language language { get; private set; }

        public void SelectLanguage(Language language)
        {
            // A null language is ignored, so a null default leaves every button unselected and
            // ConfirmSelection then does nothing.
            if (!language)
            {
                return;
            }

            this.language = language;
            foreach (var button in _buttons)
            {
                // Every button whose language matches is marked selected and all others are
                // cleared.
                button.isSelected = button.language == this.language;
            }
        }

        public void ConfirmSelection()
        {
            if (!language)
            {
                return;
            }

            I18n.LoadLanguage(language, false);
            languagePopup.RememberLanguageWasSelected();
            languagePopup.ClosePopup();
        }

        private void Awake()
        {
            _buttons = new List<LanguageSelectionButtonViewModel>();
            GetComponentsInChildren(_buttons);

            foreach (var button in _buttons)
            {
                button.onLanguageSelected.AddListener(SelectLanguage);
            }

            SelectLanguage(defaultLanguage);
        }
    }
}
