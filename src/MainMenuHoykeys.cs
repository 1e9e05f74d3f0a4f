/*
 * Resets graphics options to their defaults when Left Alt plus D is pressed while the main menu
 * panel is shown.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class MainMenuHoykeys : MonoBehaviour
  {
    public GameOptionsUI gameOptionsUi;

    private void Update()
    {
      if ( CanHandleHotkeys() )
      {
        HandleHoykeys();
      }
    }

    private bool CanHandleHotkeys()
    {
      // False when no MainMenu exists, so the hotkey is ignored then.
      return ManagerBehaviour<MainMenu>.instance && ManagerBehaviour<MainMenu>.instance.isShown;
    }

    private void HandleHoykeys()
    {
      if ( Input.GetKey( KeyCode.LeftAlt ) && Input.GetKeyDown( KeyCode.D ) )
      {
        ResetGraphicsSettings();
      }
    }

    private void ResetGraphicsSettings()
    {
      // Without an assigned options UI, the hotkey does nothing.
      if ( gameOptionsUi == null )
      {
        return;
      }

      gameOptionsUi.SetDefault();
    }
  }
}
