/*
 * Exposes one method that shows the main menu, for wiring to UI events.
 */
namespace ProjectAutomata {
    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.UI;

    public class MainMenuOpener : MonoBehaviour
    {
        public void OpenMainMenu()
        {
            ManagerBehaviour<MainMenu>.instance.Show();
        }
    }
}
