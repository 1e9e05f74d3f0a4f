/*
 * Maps Escape in the menu scene to one step back: close an open dialog, else return the main or
 * game-screen navigator to its start tab, else ask to exit.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class MainMenuEscHandler : MonoBehaviour
  {
    [SerializeField]
    private NavigationMenuUI mainMenuNavigator;
    [SerializeField]
    private NavigationMenuUI gameScreenNavigator;

    private void Update()
    {
      // In game, this handler ignores Escape entirely.
      if ( ManagerBehaviour<MainMenu>.instance.isIngame )
      {
        // When in game, ESC is handled by other parts of the game
        return;
      }

      // Let the modal dialog handle cancel action
      if ( Input.GetKeyDown( KeyCode.Escape ) )
      {
        if ( ManagerBehaviour<MainMenu>.instance.dialog.gameObject.activeSelf )
        {
          ManagerBehaviour<MainMenu>.instance.dialog.Close();
        }
        else if ( mainMenuNavigator.currentlySelected != mainMenuNavigator.selectedOnEnable )
        {
          mainMenuNavigator.Select( mainMenuNavigator.selectedOnEnable );
        }
        else if ( gameScreenNavigator.currentlySelected != gameScreenNavigator.selectedOnEnable )
        {
          gameScreenNavigator.Select( gameScreenNavigator.selectedOnEnable );
        }
        else
        {
          // Reached only when nothing else is open, so Escape on the start screen opens the exit
          // confirmation.
          ManagerBehaviour<MainMenu>.instance.Exit();
        }
      }
    }
  }
}
