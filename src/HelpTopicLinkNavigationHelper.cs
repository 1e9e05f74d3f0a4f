/*
 * Sits on a help content element and scrolls the enclosing ScrollRect so that element comes into
 * view when a link to it is followed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class HelpTopicLinkNavigationHelper : MonoBehaviour
    {
        public HelpTopicContentViewModel target { get; set; }

        private ScrollRect _scrollRect;

        private void Awake()
        {
            this._scrollRect = this.GetComponentInParent<ScrollRect>();
        }

        public bool IsLinkTarget(HelpTopicLink link)
        {
            // Compares the content entries by reference, not by their text.
            return link.target == target;
        }

        public void NavigateTo()
        {
            // Layout is forced first so the element's position and size are current.
            Canvas.ForceUpdateCanvases();

            var rect = (RectTransform)this.transform;
            var scrollTarget = (Vector2)rect.localPosition;
            // Example: a localPosition y of -500, rect y of -20 and height of 40 give -480, which
            // is negated to 480 for the content's anchored y.
            scrollTarget += new Vector2(0, rect.rect.y + rect.rect.height);
            scrollTarget *= -1f;

            this._scrollRect.content.anchoredPosition = scrollTarget;
        }
    }
}
