/*
 * Draws a region border as a flat line loop over the terrain. Initialize converts the border's
 * vertex indices into world positions at tile corners, shifts them by half the line width and
 * hands them to the LineRenderer. UpdateHeights later recomputes only the vertical position of
 * each vertex, so Initialize must run first to set the border and the position count.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class RegionBorderRenderer : MonoBehaviour
    {
        [SerializeField]
        private LineRenderer renderer = null;

        private RegionBorder border;
        [SerializeField]
        private float heightOffset;

        public void Initialize (RegionBorder border) {
            this.border = border;

            // One position is created per border vertex, in enumeration order, and UpdateHeights
            // relies on that order to match positions to vertices.
            var vertexPositions = new Vector3[border.vertexCount];
            int vi = 0;
            foreach (var v in border) {
                vertexPositions [vi++] = GetVertexPosition (v);
            }

            //move the outline inwards by half the line width
            vertexPositions = InsetPositions (vertexPositions, renderer.widthMultiplier/2f);

            // With no corner vertices the corners stay sharp, matching the grid outline.
            renderer.numCornerVertices = 0;
            renderer.positionCount = vertexPositions.Length;
            renderer.SetPositions (vertexPositions);
        }

        public void SetColor(Color color) {
            renderer.startColor = color;
            renderer.endColor = color;
        }

        public void UpdateHeights() {
            var vertexPositions = new Vector3[renderer.positionCount];
            renderer.GetPositions (vertexPositions);

            int vi = 0;
            // The x and z values already on the renderer, including the inset, are kept; only y is
            // replaced.
            foreach (var v in border) {
                var pos = vertexPositions [vi];
                int x, y;
                GetCoordinates (v, out x, out y);
                pos.y = GetHeight (x, y)+heightOffset;
                vertexPositions [vi] = pos;
                vi++;
            }

            renderer.SetPositions (vertexPositions);
        }

        private Vector3 GetVertexPosition(int vertex) {
            int x, y;
            GetCoordinates (vertex, out x, out y);
            // Vertex indices name tile corners, so they are shifted by half a tile to sit between
            // tile centres.
            return new Vector3 (x - .5f, GetHeight (x, y)+heightOffset, y - .5f);
        }

        private float GetHeight(int x, int z) {
            // The line follows the terrain but never drops below half a height level above the
            // water, plus a small lift.
            float height = 0.02f + Mathf.Max (World.Height.GetHeightFloat (x, z), World.Water.waterLevel + World.Height.levelHeight / 2f);
            return height;
        }

        private void GetCoordinates(int vertex, out int x, out int y) {
            // Example: with World.Size 64, vertex 130 decomposes to x = 130 % 65 = 0 and y = 2.
            x = vertex % (World.Size + 1);
            y = vertex / (World.Size + 1);
        }

        private Vector3[] InsetPositions(Vector3[] positions, float amount) {
            //offsets each vertex along the axis-aligned normal of its neighbouring edges
            Vector3[] modified = new Vector3[positions.Length];
            for (int i = 0; i < positions.Length; i++) {
                // The wraparound reads Length - 2 and 1, which assumes a closed loop whose first
                // and last positions coincide.
                Vector3 prev = (i <= 0) ? positions [positions.Length - 2] : positions [i - 1];
                Vector3 next = (i >= positions.Length - 1) ? positions [1] : positions [i + 1];
                Vector3 edge = next - prev;
                // Rotating the neighbour chord by 90 degrees in the XZ plane and reducing each
                // axis to its sign moves a corner diagonally by the amount on both axes. For
                // example, prev (0,0,0) and next (2,0,0) give the normal (0,0,-1).
                Vector3 normal = new Vector3(edge.z, 0f, -edge.x);
                if(!Mathf.Approximately(normal.x, 0f)) {
                    normal.x = Mathf.Sign(normal.x);
                }
                if(!Mathf.Approximately(normal.z, 0f)) {
                    normal.z = Mathf.Sign(normal.z);
                }
                modified [i] = positions [i] + normal * amount;
            }
            return modified;
        }
    }

}
