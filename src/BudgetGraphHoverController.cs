/*
 * Each frame this tracks the pointer over a graph area, moves a handle and a vertical line to it,
 * and asks every graph which line lies under the pointer. It raises OnLineHovered only when the
 * hovered line id or its nearest point changes. The last id and point are kept between frames for
 * that comparison.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class BudgetGraphHoverController : MonoBehaviour
    {
        public UIGraph[] graphs;

        public RectTransform _verticalLine;
        public RectTransform _handle;
        public SVGImporter.SVGImage _colorCircle;

        public OnLineHoveredEvent OnLineHovered;

        private RectTransform _rectTransfrom;
        string _hoveredLine = string.Empty;
        Vector2 closestPoint = Vector2.zero;

        private void Awake()
        {
            _rectTransfrom = GetComponent<RectTransform>();
        }

        void Update()
        {
            Vector2 point;
            Vector2 cPoint = Vector2.zero;
            Vector3 worldPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransfrom, InputManager.pointerPosition, null, out point);
            RectTransformUtility.ScreenPointToWorldPointInRectangle(_rectTransfrom, InputManager.pointerPosition, null, out worldPoint);

            // Tracking continues while a line id is still held. Moving off the rectangle therefore
            // still runs one more pass, which clears the hover and reports an empty id.
            if (_rectTransfrom.rect.Contains(point) || !string.IsNullOrEmpty(_hoveredLine))
            {
                _handle.localPosition = point;
                _verticalLine.localPosition = new Vector2(point.x, _verticalLine.localPosition.y);

                string hovered = string.Empty;
                Color c;

                // When several graphs report a hit, the last one in the array wins, setting the
                // id, the circle colour and the point.
                foreach (var graph in graphs)
                {
                    Vector2 closest;
                    var hLine = graph.HoverLine(point, out closest, out c);

                    if (!string.IsNullOrEmpty(hLine))
                    {
                        hovered = hLine;
                        _colorCircle.color = c;
                        cPoint = closest;
                    }
                }

                // Both the id and the point are compared, so the event also fires when the pointer
                // slides along the same line. Listeners get an empty id and a zero point when
                // nothing is hovered.
                if (_hoveredLine != hovered || closestPoint != cPoint)
                {
                    _hoveredLine = hovered;
                    closestPoint = cPoint;

                    OnLineHovered.Invoke(_hoveredLine, closestPoint);
                }
            }
        }

        [Serializable]
        public class OnLineHoveredEvent : UnityEvent<string, Vector2>
        { }
    }
}
