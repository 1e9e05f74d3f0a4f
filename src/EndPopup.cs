/*
 * Shows a popup after timeToWait real-time seconds and pauses the game while it is up. Start hides
 * the CanvasGroup and starts the clock, Update opens it when time runs out, and ContinuePlaying
 * hides it, restores the time scale and restarts the clock so it appears again later.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class EndPopup : MonoBehaviour
    {
        CanvasGroup _canvasGroup;
        float _started;

        public int timeToWait;
        float _prevTimeScale;

        void Start()
        {
            _canvasGroup = GetComponentInParent<CanvasGroup>();
            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
            _started = Time.realtimeSinceStartup;
        }

        void Update()
        {
            // Real time keeps counting while timeScale is 0; with timeToWait 600 and a start at
            // 10, the popup opens on the first frame after 610.
            if (_started + timeToWait < Time.realtimeSinceStartup)
            {
                Open();
                enabled = false;
            }
        }

        void Open()
        {
            _canvasGroup.alpha = 1;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;
            _prevTimeScale = Time.timeScale;
            Time.timeScale = 0;
            EscapeControl.instance.gameObject.SetActive(false);
        }

        void Hide()
        {
            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;
            Time.timeScale = _prevTimeScale;
            EscapeControl.instance.gameObject.SetActive(true);
        }

        public void OpenForums()
        {
            Application.OpenURL("http://www.game-community.example/forums");
        }

        public void ContinuePlaying()
        {
            Hide();
            _started = Time.realtimeSinceStartup;
            enabled = true;
        }
    }
}
