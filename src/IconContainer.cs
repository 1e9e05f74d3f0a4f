/*
 * Lays out a set of overlay icons in a roughly square grid centred on their shared tracked point.
 * Adding an icon subscribes to its visibility event, so any later show or hide re-runs
 * UpdateContentSize, and so does adding or removing an icon. That method keeps only icons that are
 * both visible and enabled, orders them by priority and writes each one's grid position into its
 * trackerOffset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
 
    public class IconContainer
    {
        private List<OverlayIcon> icons = new List<OverlayIcon>();


        private int spacing;

        public IconContainer(int spacing)
        {
            this.spacing = spacing;
        }

        public IReadOnlyCollection<OverlayIcon> overlayIcons => icons;

        public void AddIcon(OverlayIcon icon)
        {
            icons.Add(icon);
            // Layout runs before the listener is attached; later visibility changes re-run it
            // through IconVisibilityChanged.
            UpdateContentSize();
            
            icon.OnVisibilityChanged.AddListener(IconVisibilityChanged);
        }
        
        public void RemoveIcon(OverlayIcon icon)
        {
            // Only an icon that was in the list is unsubscribed and triggers a relayout; removing
            // an unknown icon does nothing.
            if (icons.Remove(icon))
            {
                icon.OnVisibilityChanged.RemoveListener(IconVisibilityChanged);
                UpdateContentSize();
            }
        }

        private void IconVisibilityChanged(bool isVisible)
        {
            UpdateContentSize();
        }

        private void UpdateContentSize()
        {
            List<OverlayIcon> activeIcons = icons.FindAll(i => i.isVisible && i.Enabled);

            // With no active icons the method returns early, so hidden icons keep their last
            // offsets.
            if (activeIcons.Count == 0)
            {
                return;
            }
            
            // Ascending priority: lower values fill the grid first, starting top-left.
            activeIcons.Sort((a,b) => a.priority.CompareTo(b.priority));

            // Example: 5 active icons give itemsPerRow = ceil(sqrt 5) = 3 and rows = (5 - 1) / 3 +
            // 1 = 2, so the first row holds 3 icons and the second 2.
            int itemsPerRow = Mathf.CeilToInt(Mathf.Sqrt(activeIcons.Count));
            int rows = (activeIcons.Count - 1) / itemsPerRow + 1;

            // First pass: a row's width is the sum of its icons' widths and its height is its
            // tallest icon; the grid width is the widest row and the grid height is the sum of the
            // row heights.
            float[] heights = new float[rows];
            float width = 0;
            float height = 0;
            for (int r = 0; r < rows; r++)
            {
                float rowWidth = 0;
                float rowHeight = 0;
                int itemsOnRow = 0;
                for (int t = 0; t < itemsPerRow; t++)
                {
                    var itemIndex = r * itemsPerRow + t;
                    if (itemIndex < activeIcons.Count)
                    {
                        itemsOnRow++;
                        rowWidth += activeIcons[itemIndex].originalSize.x;
                        rowHeight = Mathf.Max(rowHeight, activeIcons[itemIndex].originalSize.y);
                    }
                }

                width = Mathf.Max(width, rowWidth);
                heights[r] = rowHeight;
                
                height += rowHeight;
            }

            // Top-left corner of a grid centred on the origin, with y pointing up.
            Vector2 corner = new Vector2(-width, height) * 0.5f;
            
            for (int r = 0; r < rows; r++)
            {
                for (int t = 0; t < itemsPerRow; t++)
                {
                    var itemIndex = r * itemsPerRow + t;
                    if (itemIndex < activeIcons.Count)
                    {
                        // Each icon is centred horizontally in its own slot and vertically in its
                        // row, so shorter icons line up on the row's middle.
                        activeIcons[itemIndex].trackerOffset = new Vector3(
                            corner.x + activeIcons[itemIndex].originalSize.x  * 0.5f, 
                            corner.y - heights[r] * 0.5f, 
                            0);
                        corner.x += activeIcons[itemIndex].originalSize.x;
                    }
                }

                // Move down one row and back to the left edge.
                corner.y -= heights[r];
                corner.x = -width * 0.5f;
            }
        }
    }
}
