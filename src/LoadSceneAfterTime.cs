/*
 * Loads `sceneName` after `time` seconds. Holding a mouse button, when `skipOnClick` is set, or
 * pressing any key in `skipKeys` loads it at once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
    public class LoadSceneAfterTime : MonoBehaviour
    {
        public string sceneName;
        public float time;

        public KeyCode[] skipKeys = new KeyCode[] { KeyCode.Space, KeyCode.Escape };
        public bool skipOnClick = true;

        public void Start()
        {
            // Invoke finds the method by its name string, so renaming LoadScene stops the timer
            // from loading anything.
            Invoke("LoadScene", time);
        }

        private void Update()
        {
            if (skipOnClick)
            {
                // GetMouseButton is true on every frame a button is held, unlike the GetKeyDown
                // check below.
                if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
                {
                    // Cancels the pending timed call first, so the scene is not loaded a second
                    // time when the timer ends.
                    CancelInvoke("LoadScene");
                    LoadScene();
                }
            }
            foreach (KeyCode code in skipKeys)
            {
                if (Input.GetKeyDown(code))
                {
                    CancelInvoke("LoadScene");
                    LoadScene();
                }
            }
        }

        private void LoadScene()
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }
    }

}
