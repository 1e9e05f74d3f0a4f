/*
 * Polls each frame for terraforming-related hotkeys. When one is allowed, it opens the
 * terraforming construction-bar menu and starts the matching mode: resource-node building, or the
 * terraforming edit mode set to flatten or offset. Hotkeys are ignored while input is locked, the
 * main menu or a tutorial is active, text is being typed, or the menu command is disabled.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildModeHotkeys : MonoBehaviour
    {
        [GameDataObjectProperty(typeof(ConstructionBarCommand))]
        public ConstructionBarCommand openTerraformingMenuCommand;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton flattenHotkeyButton;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton raiseLowerHotkeyButton;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton buildResourceeHotkeyButton;
        [GameDataObjectProperty(typeof(ResourceNodeConstructable))]
        public ResourceNodeConstructable resourceToBuild;

        public void Update()
        {
            if (!CanHandleHotkeys())
                return;

            HandleTerraformingHotkeys();
        }

        private void HandleTerraformingHotkeys()
        {
            if (!openTerraformingMenuCommand.IsEnabled())
                return;

            // The resource hotkey is checked before the terraforming difficulty flag, so it still
            // works when terraforming is off. The early return stops any other hotkey from firing
            // in the same frame.
            if (buildResourceeHotkeyButton && resourceToBuild && InputManager.GetButtonDown(buildResourceeHotkeyButton))
            {
                OpenTerraformingMenu();
                BuildResourceNodeBuildMode.instance.PrepareMode(resourceToBuild);
                BuildResourceNodeBuildMode.instance.StartMode();
                return;
            }

            if (!ManagerBehaviour<GameParametersManager>.instance.difficulty.terraforming)
                return;  // no point in taking these if terraforming is disabled

            // Because of the else-if, at most one terraforming mode starts per frame; flatten wins
            // if both buttons are pressed.
            if (flattenHotkeyButton && InputManager.GetButtonDown(flattenHotkeyButton))
            {
                OpenTerraformingMenu();
                TerraformingEditMode.instance.mode = TerraformingMode.FLATTEN;
                TerraformingEditMode.instance.StartMode();
            }
            else if (raiseLowerHotkeyButton && InputManager.GetButtonDown(raiseLowerHotkeyButton))
            {
                OpenTerraformingMenu();
                TerraformingEditMode.instance.mode = TerraformingMode.OFFSET;
                TerraformingEditMode.instance.StartMode();
            }
        }

        private bool CanHandleHotkeys()
        {
            // TutorialManager and MainMenu may be absent, so both are null-checked here.
            return !InputManager.instance.isInputLocked &&                      // input is not locked
                   (!ManagerBehaviour<MainMenu>.instance || !ManagerBehaviour<MainMenu>.instance.isActive) &&    // player is not in main menu
                   (!ManagerBehaviour<TutorialManager>.instance || !ManagerBehaviour<TutorialManager>.instance.isTutorialActive) &&    // not in tutorial
                   !Utils.IsInputtingTextToUI();                                // not inputting text
        }
        
        private void OpenTerraformingMenu()
        {
            // Execute is skipped when the command is already active, so an open menu is left as it
            // is.
            if (openTerraformingMenuCommand.IsActive())
                return;

            openTerraformingMenuCommand.Execute(true);
        }
    }
}
