/*
 * Sizes itself to its first child's preferred size, clamped per axis by widthMinMax or
 * heightMinMax, plus padding. It drives that child's anchors and position and gives it the clamped
 * size, offset by the left or top padding.
 */
using UnityEngine.EventSystems;
 
 namespace UnityEngine.UI
{
    public class FlexibleViewport : LayoutGroup
    {

        public Vector2 widthMinMax = new Vector2(0, float.PositiveInfinity);
        public Vector2 heightMinMax = new Vector2(0, float.PositiveInfinity);

        public override void CalculateLayoutInputHorizontal()
        {
            // Refreshes rectChildren, and the vertical input, which is computed afterwards, relies
            // on that list.
            base.CalculateLayoutInputHorizontal();
            CalculateLayoutInputAlongAxis(0, widthMinMax, padding.horizontal);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalculateLayoutInputAlongAxis(1, heightMinMax, padding.vertical);
        }

        private void CalculateLayoutInputAlongAxis(int axis, Vector2 minMax, int padding)
        {
            // Only the first child counts, and indexing throws ArgumentOutOfRangeException if
            // there is no child.
            var size = LayoutUtility.GetPreferredSize(rectChildren[0], axis);
            
            // The clamp comes first and the padding is added after: a preferred width of 500,
            // widthMinMax (0, 300) and horizontal padding 20 give 320.
            size = padding + Mathf.Clamp(size, minMax.x, minMax.y);

            SetLayoutInputForAxis(size, size, -1, axis);
        }

        public override void SetLayoutHorizontal()
        {
            SetLayoutAlongAxis(0, padding.left);
        }

        public override void SetLayoutVertical()
        {
            SetLayoutAlongAxis(1, padding.top);
        }

        private void SetLayoutAlongAxis(int axis, float offset)
        {
            var content = rectChildren[0];
            var tracker = DrivenTransformProperties.AnchoredPosition |
                          DrivenTransformProperties.AnchoredPositionX |
                          DrivenTransformProperties.AnchoredPositionY |
                          
                          DrivenTransformProperties.Anchors |
                          DrivenTransformProperties.AnchorMin |
                          DrivenTransformProperties.AnchorMax;
            
            m_Tracker.Add(this, content, tracker);

            content.anchorMax = content.anchorMin = Vector2.zero;
            var minMax = axis == 0 ? widthMinMax : heightMinMax;
            var size = LayoutUtility.GetPreferredSize(content, axis);
            // The child gets the clamped size without padding, so the padding only adds a border
            // around it.
            size = Mathf.Clamp(size, minMax.x, minMax.y);
            
            SetChildAlongAxis(content, axis, offset, size);
        }
    }
}
