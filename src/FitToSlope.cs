/*
 * Tilts, lifts and stretches an object so that it lies along a one-axis slope between its own tile
 * and the neighbouring tiles at +x and +y. It reads terrain heights when a network visualization
 * calls it or when "Refit" is run from the context menu. The scale it starts from is captured on
 * the first refit, so later refits rebuild from that scale and do not compound.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class FitToSlope : MonoBehaviour
    {
        public float offset = 0.01f;

        private bool hasBaseScale;
        private Vector3 baseScale;

        /// <summary>
        /// The layer argument is ignored; this overload only forwards to the parameterless refit.
        /// </summary>
        public void OnNetworkVisualizationInit(ConnectivityNetworkLayer layer)
        {
            OnNetworkVisualizationInit();
        }

        [ContextMenu("Refit")]
        public void OnNetworkVisualizationInit()
        {
            int tile = Tile.GetIndex(transform.position);
            int x = 0, y = 0;
            float centerHeight = 0, xHeight = 0, yHeight = 0, xyHeight = 0;
            Tile.GetCoordinates(tile, out x, out y);
            centerHeight = World.Height.GetHeightFloatTile(tile);
            // On the last column or row there is no +x or +y neighbour, so the centre height
            // stands in and that direction reads as flat. This also keeps `tile + 1` and `tile +
            // World.Size` inside the grid.
            xHeight = x != World.Size - 1 ? World.Height.GetHeightFloatTile(tile + 1) : centerHeight;
            yHeight = y != World.Size - 1 ? World.Height.GetHeightFloatTile(tile + World.Size) : centerHeight;
            xyHeight = (y != World.Size - 1 && x != World.Size - 1) ? World.Height.GetHeightFloatTile(tile + World.Size + 1) : yHeight;

            Vector3 euler = transform.rotation.eulerAngles;
            Vector3 position = transform.localPosition;
            // The first call stores the authored scale. Each later call restarts from it, so
            // running "Refit" repeatedly gives the same result.
            if (!hasBaseScale)
            {
                baseScale = transform.localScale;
                hasBaseScale = true;
            }
            Vector3 scale = baseScale;
            // Only a slope along exactly one axis is fitted. If both neighbours differ from the
            // centre, neither branch runs and the object stays unrotated. For example, centre 1,
            // +x 1 and +y 0 give euler.x = atan(1) = 45°, and scale.z grows by sqrt(1 + 1) ≈
            // 1.414, so the object spans the hypotenuse.
            if (centerHeight == xHeight && centerHeight != yHeight)
            {
                euler.x = Mathf.Atan(centerHeight - yHeight) * Mathf.Rad2Deg;
                // Half a height level is added so that the tilted object sits at the mid-height of
                // the ramp, not at the top tile.
                position.y += 0.5f * World.Height.levelHeight;
                scale.z *= Mathf.Sqrt(1 + Mathf.Pow(centerHeight - yHeight, 2));
            }
            if (centerHeight == yHeight && centerHeight != xHeight)
            {
                euler.z = Mathf.Atan(xHeight - centerHeight) * Mathf.Rad2Deg;
                position.y += 0.5f * World.Height.levelHeight;
                scale.x *= Mathf.Sqrt(1 + Mathf.Pow(xHeight - centerHeight, 2));
            }
            transform.rotation = Quaternion.Euler(euler);
            transform.localPosition = position;
            transform.localScale = scale;

            // This runs after the rotation is applied, so the offset is measured along the tilted
            // up axis and lifts the object off the slope surface.
            transform.position = transform.position + transform.up * offset;
        }
    }
}
