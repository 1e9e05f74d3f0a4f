/*
 * Polls the keyboard while a binding is in progress and turns a key press, optionally with one
 * held modifier, into a Key for the callback given to StartBinding. StartBinding raises the start
 * event and registers an escape handler. Update must be called every frame to poll. Cancel ends
 * the session, clears the callback and undoes both steps.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// A semantic class which abstracts keybinding logic away from the input management (and the UI).
    /// </summary>
    public class Keybinder : IKeybinder
    {
        private Action<Key> onBind;
        private bool isListening = false;

        public event Action OnStartListeningEvent;
        public event Action OnStopListeningEvent;

        public void StartBinding(Action<Key> onBind, InputButton button = null)
        {
            isListening = true;
            this.onBind = onBind;
            OnStartListeningEvent?.Invoke();
            if (ManagerBehaviour<EscapeControl>.instance != null)
                ManagerBehaviour<EscapeControl>.instance.RegisterHandler(OnEscape, 501);
        }

        private bool OnEscape()
        {
            Cancel();
            return true;
        }

        public void Update()
        {
            if (isListening)
            {
                // FirstOrDefault yields KeyCode.None when no key matches; with several keys, the
                // lowest enum value wins.
                var codeDownThisFrame = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().FirstOrDefault(Input.GetKeyDown);
                
                // A key held apart from the one just pressed becomes the modifier, so holding
                // LeftControl and then pressing S gives keyCode S with modifier LeftControl.
                var code = Enum.GetValues(typeof(KeyCode))
                    .Cast<KeyCode>()
                    .FirstOrDefault(c => codeDownThisFrame != c && Input.GetKey(c));
                var codeUp = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().FirstOrDefault(Input.GetKeyUp);
                if (code == KeyCode.Escape)
                    OnEscape();
                if (IsValidKeyCode(code) && IsValidKeyCode(codeDownThisFrame))
                {
                    // OnEscape above may already have cancelled and cleared onBind in this same
                    // frame, hence the null checks.
                    if (onBind != null)
                        onBind(new Key {keyCode = codeDownThisFrame, modifier = {keyCode = code}});
                    Cancel();
                } 
                else if (IsValidKeyCode(codeUp))
                {
                    // A key pressed with nothing else held binds only on release, which lets a
                    // modifier key itself be bound without waiting for a second key.
                    if (onBind != null)
                        onBind(new Key {keyCode = codeUp});
                    Cancel();
                }
            }
        }

        private bool IsValidKeyCode(KeyCode code)
        {
            // Mouse0 is excluded so a left click is never captured as a binding.
            return code != KeyCode.None && code != KeyCode.Mouse0;
        }

        public bool IsListening()
        {
            return isListening;
        }

        public void Cancel()
        {
            // The guard makes repeated calls harmless and keeps the stop event from firing twice.
            if (!isListening)
                return;
            
            isListening = false;
            onBind = null;
            OnStopListeningEvent?.Invoke();
            if (ManagerBehaviour<EscapeControl>.instance != null)
                ManagerBehaviour<EscapeControl>.instance.UnRegisterHandler(OnEscape);
        }
    }
}
