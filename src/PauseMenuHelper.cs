/*
 * Pauses the game while the pause menu object is active: enabling it saves the time scale and sets
 * it to 0, and disabling it, including by Escape, restores the saved value.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
    public class PauseMenuHelper : MonoBehaviour
    {
        public static PauseMenuHelper instance
        {
            get
            {
                if (_instance == null)
                {
                    // Searches at most every other frame while no instance is registered; the
                    // first search can happen at frame 1, since -1 is not below frame 0 minus 1.
                    if (lastSearchCheckFrameCount < Time.frameCount - 1)
                    {
                        _instance = FindObjectOfType<PauseMenuHelper>();
                        lastSearchCheckFrameCount = Time.frameCount;
                    }
                }
                return _instance;
            }
        }

        public static PauseMenuHelper _instance;
        private static int lastSearchCheckFrameCount = -1;

        private float beforeOpenened = 1f;

        public void OnEnable()
        {
            beforeOpenened = Time.timeScale;
            Time.timeScale = 0.0f;
        }

        public void Awake()
        {
            _instance = this;
        }

        public void OnDisable()
        {
            Time.timeScale = beforeOpenened;
        }

        public static void OpenPauseMenu()
        {
            instance.gameObject.SetActive(true);
        }

        public void ExitToDesktop()
        {
            if (!Application.isEditor)
            {
                // Outside the editor the running process is killed outright; in the editor the
                // call does nothing.
                Process.GetCurrentProcess().Kill();
            }
        }

        public void ExitToMainMenu()
        {
            SceneManager.LoadScene("MainMenu");
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                gameObject.SetActive(false);
            }
        }
    }
}
