/*
 * Stretches a menu group's header over the horizontal share of the bar taken by that group's
 * columns. Each LateUpdate it sums the column counts of all visible groups, each capped by its
 * entry count, and notes where the bound group starts and ends. Anchors are set only when those
 * three numbers change.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class ConstructionBarMenuHeaderSizeSetter : MonoBehaviour {
        public ConstructionBarViewModel constructionBar;
        int _minIndex;
        int _maxIndex;
        int _count;


        public ConstructionBarMenuEntryGroupViewModel group { get; set; }

        ConstructionBarMenuViewModel menu => constructionBar.menu;

        private void OnEnable() {
            // -1 never matches a computed result, so the first LateUpdate after enabling always
            // applies anchors.
            _minIndex = -1;
            _maxIndex = -1;
            _count = -1;
        }

        void LateUpdate() {
            if(group == null)
                return;

            int minIndex = 0, maxIndex = 0;
            int i = 0;

            // If the bound group is not in menu.groups, minIndex and maxIndex both stay 0.
            foreach(ConstructionBarMenuEntryGroupViewModel group in menu.groups) {
                if(group == this.group)
                    minIndex = i;

                // Example: columns of 3, 2 and 3 give the second group minIndex 3, maxIndex 5 and
                // a total of 8, so its anchors run from 0.375 to 0.625.
                i += Mathf.Min(group.entries.Count, group.layoutMaxColumnCount);

                if(group == this.group)
                    maxIndex = i;
            }

            if(_minIndex == minIndex && _maxIndex == maxIndex && _count == i)
                return;

            _minIndex = minIndex;
            _maxIndex = maxIndex;
            _count = i;

            RectTransform rt = (RectTransform)transform;
            rt.anchorMin = new Vector2((float)minIndex / i, 0f);
            rt.anchorMax = new Vector2((float)maxIndex / i, 1f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.pivot = new Vector2(0f, 0.5f);
        }
    }
}
