/*
 * Turns a press into repeated clicks. While the pointer is held, Update fires onClick at a
 * shrinking interval. A short press that fired nothing is resolved on release as onClick, or as
 * onModifiedClick when Shift is held. OnPointerDown resets the repeat state, Update counts
 * invokes, and OnPointerUp checks that count. While a tutorial is active and
 * forceNormalButtonBevahiourInTutorial is set, all of this is skipped and only OnPointerClick
 * fires onClick.
 */
namespace ProjectAutomata {
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class HoldDownButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [Header("Configuration")]
        public bool forceNormalButtonBevahiourInTutorial = true;
        public float initialTimeout = 1.0f;
        public float timeoutDecreaseSteps = 0.05f;
        public float minTimeout = 0.5f;

        private bool isShiftDown
        {
            get
            {
                return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            }
        }
        private bool forceNormalButtonBevahiour
        {
            get
            {
                // A missing TutorialManager instance counts as no active tutorial.
                return forceNormalButtonBevahiourInTutorial && (ManagerBehaviour<TutorialManager>.instance?.isTutorialActive ?? false);
            }
        }

        public Button.ButtonClickedEvent onClick;
        public Button.ButtonClickedEvent onModifiedClick;

        [Header("DEBUG")]
        [SerializeField] private int invokes;
        [SerializeField] private float timeout;
        [SerializeField] private float timePassedSinceInvoke;
        [SerializeField] private bool isDown;

        public void Update()
        {
            if (forceNormalButtonBevahiour)
                return;

            if (!isDown)
                return;

            // Unscaled time keeps the repeat running at normal speed when the game's time scale is
            // changed or set to zero.
            timePassedSinceInvoke += Time.unscaledDeltaTime;
            if (timePassedSinceInvoke >= timeout)
            {
                // The interval shrinks before each repeat. With the defaults 1.0, 0.05 and 0.5,
                // the first repeat comes after 1.0 s and the next after 0.95 s, and from the
                // eleventh on the repeats come every 0.5 s.
                timeout = Mathf.Clamp(timeout - timeoutDecreaseSteps, minTimeout, initialTimeout);
                onClick.Invoke();
                timePassedSinceInvoke = 0.0f;
                invokes += 1;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (forceNormalButtonBevahiour)
                return;

            isDown = true;
            timePassedSinceInvoke = 0.0f;
            timeout = initialTimeout;
            invokes = 0;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (forceNormalButtonBevahiour)
                return;

            // invokes == 0 means the press ended before the first repeat, so it counts as a single
            // click; a held press that already repeated fires nothing more on release.
            if (isDown && invokes == 0)
            {
                if (isShiftDown)
                    onModifiedClick.Invoke();
                else
                    onClick.Invoke();
            }

            isDown = false;
            timePassedSinceInvoke = 0.0f;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!forceNormalButtonBevahiour)
                return;

            onClick.Invoke();
        }

        private void OnDisable()
        {
            isDown = false;
            timePassedSinceInvoke = 0.0f;
        }
    }
}
