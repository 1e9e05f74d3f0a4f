/*
 * Shows the hover object and hides the normal one while the pointer is over this element, and
 * swaps them back on exit; both handlers do nothing while the component is disabled.
 */
namespace ProjectAutomata {
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class HoverToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject normal;
        public GameObject hover;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!enabled) return;
            hover.SetActive(true);
            normal.SetActive(false);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!enabled) return;
            hover.SetActive(false);
            normal.SetActive(true);
        }

        private void OnEnable()
        {
            // The handler never reads the event data, so null is enough; each enable starts in the
            // normal state.
            OnPointerExit(null);
        }

        private void OnDisable()
        {
            OnPointerExit(null);
        }

        private void Update() { }
    }
}
