/*
 * Lays out children as a grid of fixed-size cells, filled row by row and at most maxColumnCount
 * wide. Its preferred size is the exact grid size plus padding, with the height clamped to
 * heightMinMax while the width is left unclamped. During the horizontal set pass it only claims
 * and sizes the children, and both coordinates are placed in the vertical pass, which Unity's
 * layout order runs afterwards.
 */
using System;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class FlexibleGridLayout : LayoutGroup
    {
        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the old field names.
        /// </summary>
        [SerializeField, Serialization.FormerlySerializedAs("m_CellSize")]
        private Vector2 _cellSize = new Vector2(100, 100);
        [SerializeField, Serialization.FormerlySerializedAs("m_Spacing")]
        private Vector2 _spacing = Vector2.zero;
        [Serialization.FormerlySerializedAs("maxColumnCount"), SerializeField]
        private int _maxColumnCount = 3;
        [Serialization.FormerlySerializedAs("heightMinMax"), SerializeField]
        private Vector2 _heightMinMax = new Vector2(0, float.PositiveInfinity);
        
        private int columnCount
        {
            // Fewer children than the maximum shrink the grid; for example, 2 children with
            // maxColumnCount 3 give 2 columns.
            get { return Mathf.Min(rectChildren.Count, maxColumnCount); }
        }

        private int rowCount
        {
            // The small epsilon stops float error from adding an empty row: 6 children in 3
            // columns give 1.999 and so 2 rows, while 7 give 2.332 and so 3 rows.
            get { return Mathf.CeilToInt(rectChildren.Count / (float)columnCount - 0.001f); }
        }

        public Vector2 cellSize
        {
            get { return _cellSize; }
            set { SetProperty(ref _cellSize, value); }
        }

        public float cellWidth
        {
            get { return _cellSize.x; }
            set
            {
                // Approximately skips a rebuild when the width barely changes.
                if (!Mathf.Approximately(_cellSize.x, value))
                {
                    _cellSize.x = value;
                    SetDirty();
                }
            }
        }

        public float cellHeight
        {
            get { return _cellSize.y; }
            set
            {
                if (!Mathf.Approximately(_cellSize.y, value))
                {
                    _cellSize.y = value;
                    SetDirty();
                }
            }
        }

        public Vector2 spacing
        {
            get { return _spacing; }
            set { SetProperty(ref _spacing, value); }
        }
        
        public int maxColumnCount
        {
            get { return _maxColumnCount; }
            set { SetProperty(ref _maxColumnCount, value); }
        }
        
        public Vector2 heightMinMax
        {
            get => _heightMinMax;
            set => SetProperty(ref _heightMinMax, value);
        }

        public override void CalculateLayoutInputHorizontal()
        {
            // The base call refreshes rectChildren, which columnCount reads.
            base.CalculateLayoutInputHorizontal();

            // Spacing sits only between columns: padding 10, cells 100, spacing 5 and 3 columns
            // give 10 + 315 - 5 = 320. Min and preferred are equal, and flexible is -1.
            var finalWidth = padding.horizontal + (cellSize.x + spacing.x) * columnCount - spacing.x;

            SetLayoutInputForAxis(finalWidth, finalWidth, -1, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            var finalHeight = padding.vertical + (cellSize.y + spacing.y) * rowCount - spacing.y;

            // Only the height is clamped, so a grid that is too tall is reported at
            // heightMinMax.y.
            finalHeight = Mathf.Clamp(finalHeight, heightMinMax.x, heightMinMax.y);

            SetLayoutInputForAxis(finalHeight, finalHeight, -1, 1);
        }

        public override void SetLayoutHorizontal()
        {
            SetCellsAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            SetCellsAlongAxis(1);
        }

        private void SetCellsAlongAxis(int axis)
        {
            if (axis == 0)
            {
                // Only layout cells, everything temporary for the Vertical axis is saved by the layout system and will be restored after this function call
                foreach (var rectTransform in rectChildren)
                {
                    // Adding the elements to the tracker stops the user from modifiying their positions via the editor.
                    var tracker = DrivenTransformProperties.AnchoredPosition |
                                  DrivenTransformProperties.AnchoredPositionX |
                                  DrivenTransformProperties.AnchoredPositionY |
                                  DrivenTransformProperties.Pivot |
                                  
                                  DrivenTransformProperties.Anchors |
                                  DrivenTransformProperties.AnchorMin |
                                  DrivenTransformProperties.AnchorMax |
                                  
                                  DrivenTransformProperties.SizeDelta |
                                  DrivenTransformProperties.Scale;

                    m_Tracker.Add(this, rectTransform, tracker);

                    // Equal anchor corners mean the cell keeps the fixed sizeDelta instead of
                    // stretching with the parent.
                    rectTransform.anchorMin = Vector2.up;
                    rectTransform.anchorMax = Vector2.up;
                    
                    rectTransform.sizeDelta = this.cellSize;
                }
                // Returns before placement, because positions are set only in the vertical pass
                // below.
                return;
            }

            // Clamped to at least 1 so the size and the modulo below never use zero columns.
            var columnCount = Mathf.Max(this.columnCount, 1);
            var rowCount = Mathf.Max(this.rowCount, 1);

            var size = new Vector2(columnCount * cellSize.x + (columnCount-1) * spacing.x, rowCount * cellSize.y + (rowCount-1) * spacing.y);

            // GetStartOffset aligns the whole grid inside the rect according to childAlignment.
            var startOffset = new Vector2(GetStartOffset(0, size.x), GetStartOffset(1, size.y));

            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform rect = rectChildren[i];

                // Children go in row-major order, so with 3 columns child 4 lands in column 1, row
                // 1.
                var column = i % columnCount;
                var row = i / columnCount;

                SetChildAlongAxis(rect, 0, startOffset.x + (cellSize.x + spacing.x) * column, cellSize.x);
                SetChildAlongAxis(rect, 1, startOffset.y + (cellSize.y + spacing.y) * row, cellSize.y);
            }
        }

    }
}
