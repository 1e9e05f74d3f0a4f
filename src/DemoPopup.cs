using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
    /// <summary>
    /// DemoPopup is the UI (related) code of the demo. For now this is a seperate manager,
    /// since it's easier.
    /// </summary>
    public class DemoPopup : MonoBehaviour
    {
        /// <summary>
        /// The singleton of DemoPopup.
        /// </summary>
        public static DemoPopup instance;

        public GameObject popupObject;

        /// <summary>
        /// The most recently woken instance becomes the singleton; DemoManager shows its popup once
        /// the demo time is up.
        /// </summary>
        public void Awake()
        {
            instance = this;
        }

        public void OpenMainMenu()
        {
            DemoManager.instance.OpenMainMenu();
        }
    }
}
