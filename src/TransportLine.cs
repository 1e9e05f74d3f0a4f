using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	/**
	 * Transport line is the visual definition of one path that we want to show to or from a building
	 * It applies a offset to each point on the path (= a point for each tile + extra points for the start
	 * and end of the path). On these points it applies a offset towards the incoming / outgoing side of the
	 * roads that are being used for transport
	 */
	public class TransportLine : MonoBehaviour
	{
		public LineRenderer line;

		public float heightOffset;
		public float offset { get; private set; }

		public Color outgoingColor;
		public Color incommingColor;
		public List<int> path { get; private set; }

		private Building _origin;
		private Building _dest;

        private List<Vector3> _appendPath;
        private List<Vector3> _prependPath;

        private bool canBuild { get { return path != null && _prependPath != null && _appendPath != null; } }

		private bool _isIncoming;
		private bool _isForward = false;
		private Vector3 _pointOffset = Vector3.zero;

		public void Reset(List<int> path, float offset, List<Vector3> appendPath, List<Vector3> prependPath, bool incoming, bool pathIsForward)
		{
			if (line == null)
			{
				return;
			}

			line.positionCount = 0;
			this.path = path;
			this.offset = offset;

			_pointOffset = new Vector3(offset, heightOffset, offset);

            _appendPath = appendPath;
            _prependPath = prependPath;
			_isIncoming = incoming;
			_isForward = pathIsForward;

			Color color = incoming ? incommingColor : outgoingColor;
			line.startColor = color;
			line.endColor = color;

			if (canBuild)
			{
				BuildLine();
			}
            else
            {
                line.positionCount = 0;
                line.SetPositions(new Vector3[0]);
            }
		}

		public void BuildLine()
		{
            // The final order is prepend, then path tiles, then append; NeedsRebuild checks
            // against this same total length.
            Vector3[] builtPath = new Vector3[path.Count + _appendPath.Count + _prependPath.Count];

            // start path with a possible prend, comes from a possible leave path
            // generally every transport from a shipping point will have this,
            // every transport to shipping point will not have this
            for (int i = 0; i < _prependPath.Count; i++)
            {
                builtPath[i] = _prependPath[i];
			}

			// path to icon is a serie of tiles
			for (int i = 0; i < path.Count; i++)
			{
				builtPath[_prependPath.Count + i] = TileToPosition(path[i]);
			}

			for (int i = 0; i < _appendPath.Count; i++)
            {
                builtPath[_prependPath.Count + path.Count + i] = _appendPath[i];
			}

			ApplyOffset(builtPath);
			line.positionCount = builtPath.Length;
			// The points are reversed whenever the direction flag disagrees with the path
			// direction, so the animated texture always flows the way the goods travel.
			line.SetPositions(_isIncoming == _isForward ? builtPath : builtPath.Reverse().ToArray());
		}

		/**
		 * This will loop over each point and see how its position is compared to the next and previous point
		 * It will use this information to apply the correct offset taht differs based on if its an
		 * incoming or outgoing line
		 */
        private void ApplyOffset(Vector3[] positions)
		{
            List<Vector3> posOffset = ListPool<Vector3>.Get();
            for (int i = 0; i < positions.Length; i++)
			{
				var pos = positions[i];
				// At the two ends, prev or next is clamped to the point itself, which gives a zero
				// direction there.
				var prev = positions[Mathf.Max(0, i - 1)];
				var next = positions[Mathf.Min(positions.Length - 1, i + 1)];

                var p1 = (pos - prev).normalized;
                var p2 = (next - pos).normalized;

                // Moves the point sideways, perpendicular to the incoming segment, to the side
                // chosen by direction, and raises it by heightOffset.
                posOffset.Add(!_isForward ? new Vector3(p1.z * offset, heightOffset, -p1.x * offset) : new Vector3(-p1.z * offset, heightOffset, p1.x * offset));

                // if prev and pos are perpendicular and prev and next are also perpendicular,
                // we need to manually perpendicularize the prev and pos
				if (p1.x != p2.x && p1.z != p2.z || Mathf.Approximately(p1.magnitude, 0))
				{
                    // At a corner, or at the first point where p1 is zero, the perpendicular of
                    // the outgoing segment is added too, so the line turns on the correct side.
                    posOffset[posOffset.Count-1] += offset * (!_isForward ? new Vector3(p2.z, 0, -p2.x) : new Vector3(-p2.z, 0, p2.x));
				}
			}

			for (int i = 0; i < positions.Length; i++)
			{
				positions[i] += posOffset[i];
			}
		}

        public bool NeedsRebuild()
        {
            // A different point count means the path or the extra segments changed since the line
            // was built.
            return !canBuild || line.positionCount != path.Count + _prependPath.Count + _appendPath.Count;
        }

		private Vector3 TileToPosition(int tile)
		{
			// roads are not placed directly on the floor (the grid)
			// so we need to manually sample the height on the position
			return PathHelper.RaycastHeight(World.Pos(tile), ConnectivityNetworks.Road);
		}
	}
}
