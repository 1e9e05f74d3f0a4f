/*
 * Plays an intro video into a screen-sized RenderTexture shown on a RawImage, then loads
 * `sceneToLoad`. The scene loads after `delay` seconds, on a mouse click, on Escape, Space or
 * Return, or at once if GameOptions.skipIntro is set. The render texture is destroyed with the
 * component.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class IntroScene : MonoBehaviour
    {
        [Header("Config")]
        public string sceneToLoad;
        public float delay;

        [Header("UI refs")]
        public VideoPlayer videoPlayer;
        public RawImage uiImage;

        RenderTexture rt;

        public void Start()
        {
            // Skipping loads the next scene before any render texture is made.
            if (GameOptions.skipIntro)
            {
                OnDone();
                return;
            }

            StartCoroutine(StartRoutine());
        }

        IEnumerator StartRoutine()
        {
            // Waits one frame before making the render texture, and sizes it from Screen.width and
            // Screen.height at that point.
            yield return null;
            rt = new RenderTexture(Screen.width, Screen.height, 0);
            videoPlayer.targetTexture = rt;
            uiImage.texture = rt;
            // The scene loads after `delay` seconds whether or not the video has finished.
            yield return new WaitForSeconds(delay);
            OnDone();

        }

        public void Update()
        {
            // Uses GetMouseButtonDown and GetKeyDown, so one press calls OnDone once. OnDone can
            // still run again on later presses if the load has not happened yet.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            {
                OnDone();
            }
        }

        void OnDone()
        {
            Application.LoadLevel(sceneToLoad);
        }

        public void OnDestroy()
        {
            Destroy(rt);
        }
    }

}
