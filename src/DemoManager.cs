/*
 * In demo mode, waits until the main menu reports that play has started, then lets demoTime
 * seconds of real time pass and shows the demo popup. The popup's button calls back into
 * OpenMainMenu to load the menu scene. Outside demo mode the component removes itself as soon as
 * it wakes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
    /// <summary>
    /// DemoManager serves to manage what happens when the game enters demo mode.
    /// </summary>
    public class DemoManager : ManagerBehaviour<DemoManager>
    {
        [Header("Configuration")]
        public bool isDemoMode;
        public float demoTime;
        [GameDataObjectProperty(typeof(Building))]
        public Building[] enabledBuildings;
        public string mainMenuScene;

        public void Awake()
        {
            if (!isDemoMode)
            {
                // Only this component is destroyed, not its GameObject. The return keeps the timer
                // coroutine from starting.
                Destroy(this);
                return;
            }
            StartCoroutine(DemoWait(demoTime));
        }

        private IEnumerator DemoWait(float time)
        {
            while (!ManagerBehaviour<MainMenu>.instance.isIngame)
            {
                // Checks once per frame until the game is running.
                yield return new WaitForEndOfFrame();
            }
            // Real-time seconds ignore Time.timeScale. For example, a demoTime of 600 ends the
            // demo ten minutes after play starts, even if the game was sped up or paused.
            yield return new WaitForSecondsRealtime(time);
            DemoPopup.instance.popupObject.SetActive(true);
        }

        /// <summary>
        /// This Method is used in DemoPopup's GUI.
        /// </summary>
        public void OpenMainMenu()
        {
            SceneManager.LoadScene(mainMenuScene);
        }
    }
}
