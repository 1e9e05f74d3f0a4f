/*
 * Runs construction-bar commands from hotkeys and closes the bar's menu when a chosen mouse button
 * is clicked outside the UI. Each frame, Update first returns if an edit mode, input lock, open
 * main menu, tutorial or text entry is active. It then handles mouse closing and fires at most one
 * command.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class ConstructionBarHotkeys : MonoBehaviour {
        readonly List<ConstructionBarCommand> _commands = new List<ConstructionBarCommand>();
        public ConstructionBarViewModel constructionBar;
        public int closeWithMouseButton = 1;
        bool _draggedLastFrame;


        void Awake() {
            GameData.instance.GetAssets(_commands);
            // Sorted by uiOrder, so when several enabled commands share a pressed button, the one
            // with the lowest uiOrder runs.
            _commands.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));
        }

        void Update() {
            if(!CanHandleHotkeys())
                return;

            ManageMouseClosing();

            foreach(ConstructionBarCommand cmd in _commands) {
                if(cmd.executable && cmd.IsEnabled()) {
                    // Only commands with a hotkey button set are checked for a press this frame.
                    if(cmd.hotkeyButton && InputManager.GetButtonDown(cmd.hotkeyButton)) {
                        cmd.Execute(true);
                        // Stops after the first match, so one press never triggers several
                        // commands.
                        break;
                    }
                }
            }
        }

        void ManageMouseClosing() {
            // A negative button index turns off click-to-close, and clicks over UI are ignored.
            if(closeWithMouseButton < 0 || Utils.IsPointerOverUI())
                return;

            // A press resets the drag flag, and a release closes the menu only if the pointer did
            // not move while the button was held, so dragging leaves the menu open.
            if(Input.GetMouseButtonDown(closeWithMouseButton))
                _draggedLastFrame = false;
            else if(Input.GetMouseButtonUp(closeWithMouseButton)) {
                if(!_draggedLastFrame)
                    constructionBar.menu.Close();
                _draggedLastFrame = false;
            }

            if(Input.GetMouseButton(closeWithMouseButton) && InputManager.pointerMoved)
                _draggedLastFrame = true;
        }

        bool CanHandleHotkeys() =>
            !EditMode.IsAnyEditModeCurrentlyActive(null) &&
            !InputManager.instance.isInputLocked &&
            (!MainMenu.instance || !MainMenu.instance.isActive) &&
            !TutorialManager.instance.isTutorialActive &&
            !Utils.IsInputtingTextToUI();
    }
}
