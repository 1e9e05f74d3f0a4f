/*
 * Mirrors the help manager's show and hide events into bindable popup state: the info text with
 * its parameters filled in, an optional image, and whether a context object is visible. Awake
 * subscribes to both events and OnDestroy unsubscribes from them. Close and a right mouse press
 * only ask the manager to close the info. This component hides its context and clears its image
 * only in the hide event handler.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using JetBrains.Annotations;

namespace ProjectAutomata
{
    /// <summary>
    /// ViewModel for HelpManager.
    /// </summary>
    // Contains data and UI actions for our help/popup system.
    public class HelpInfoViewModel : MonoBehaviour, IPointerDownHandler
    {
        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent openAudioEvent;

        private HelpManager helpManager;
        public string infoText { get; set; }
        public bool hasImage { get; set; }
        public Texture image { get; set; }
        public GameObject context;

        private void Awake()
        {
            helpManager = ManagerBehaviour<HelpManager>.instance;

            helpManager.onInfoShownEvent += OnHelpShow;
            helpManager.onInfoHideEvent += OnHelpHide;
        }

        private void OnDestroy()
        {
            // The implicit bool test skips unsubscribing when the manager no longer exists, such
            // as when it is destroyed first during teardown.
            if (helpManager)
            {
            helpManager.onInfoShownEvent -= OnHelpShow;
            helpManager.onInfoHideEvent -= OnHelpHide;
            }
        }

        public void Close()
        {
            ManagerBehaviour<HelpManager>.instance.CloseInfo();
        }

        public void OnHelpShow(HelpInfo info, IDictionary<string, object> arguments)
        {
            // A context that has an IDisableController is enabled through it; otherwise the whole
            // GameObject is activated. OnHelpHide makes the same choice in reverse.
            IDisableController disableController = context.GetComponent<IDisableController>();

            if (disableController != null)
            {
                disableController.SetEnabled(true);
            }
            else
            {
                context.SetActive(true);
            }

            // Placeholders in the info text are filled from the arguments, and button matches go
            // through the input manager's replacer.
            infoText = Utils.ReplaceParameters(info.info, arguments, InputManager.ButtonMatchReplacer);
            
            // Texture converts to bool by Unity's object test, so hasImage is false when the info
            // has no texture assigned.
            hasImage = info.image;
            image = info.image;

            SoundManager.Instance.PlayOneShot(openAudioEvent, default, GameOptions.soundUiVolume);
        }

        public void OnHelpHide()
        {
            IDisableController disableController = context.GetComponent<IDisableController>();

            if (disableController != null)
            {
                disableController.SetEnabled(false);
            }
            else
            {
                context.SetActive(false);
            }
            
            // Both image fields are reset so that a later info without an image does not show the
            // previous one.
            hasImage = false;
            image = null;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the right button closes the popup; a press with any other button does nothing
            // here.
            if(eventData.button == PointerEventData.InputButton.Right)
                Close();
        }
        
        /* Dismisses the currently active help info */
        [UsedImplicitly]
        public void DismissGlobal()
        {
            ManagerBehaviour<HelpManager>.instance.DismissGlobal(ManagerBehaviour<HelpManager>.instance.activeInfo);
        }
    }
}
