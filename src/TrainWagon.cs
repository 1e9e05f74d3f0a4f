/*
 * Wagon that places itself a given distance behind a point on a waypoint path. ParallelFixedUpdate
 * only computes a position and rotation into public fields and does not touch the transform.
 * SyncUpdate later copies those fields onto the transform, which keeps the path walk separate from
 * the transform writes. Horizontal anchor distances are measured once in Awake.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class TrainWagon : MonoBehaviour
	{
		private static readonly Vector3 _zero = Vector3.zero;
		private static readonly Quaternion _identity = Quaternion.identity;

		public Transform anchorFront;
		public Transform anchorBack;
		public Vector3 position;
		public Quaternion rotation;
		private Transform _transform;
		private float _frontAnchorToCenterDistance;
		private float _backAnchorToCenterDistance;

		public float frontAnchorToCenterDistance => _frontAnchorToCenterDistance;
		public float backAnchorToCenterDistance => _backAnchorToCenterDistance;

		private void Awake()
		{
			_transform = transform;
			// Both distances are horizontal, from the wagon's position to each anchor, and ignore
			// height.
			_backAnchorToCenterDistance = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(anchorBack.position.x, anchorBack.position.z));
			_frontAnchorToCenterDistance = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(anchorFront.position.x, anchorFront.position.z));
		}

		public void ParallelFixedUpdate(WaypointPath waypointPath, int waypointIndex, float waypointProgress, float walkBack)
		{
			// If walkBack is not positive, or the walk runs past the start of the path, no segment
			// is read and these zero and identity defaults are used.
			Vector3 previous = Vector3.zero;
			Vector3 current = _zero;
			Quaternion rotationA = Quaternion.identity;
			Quaternion rotationB = _identity;
			// Example: a segment of length 10 at progress 0.5 with walkBack 3 leaves 5 - 3 = 2, so
			// progress becomes 0.2 on the same segment. With walkBack 8, the 5 units are used up
			// and the walk moves to the previous segment at progress 1 with 3 left.
			while (waypointIndex >= 0 && walkBack > 0.0f)
			{
				float unused;
				var length = waypointPath.GetSegmentLength(waypointIndex);
				var distFromCurrentSegment = waypointProgress * length;
				if (distFromCurrentSegment >= walkBack)
				{
					distFromCurrentSegment -= walkBack;
					waypointProgress = distFromCurrentSegment / length;
					waypointPath.ReadSegmentInfo(waypointIndex, out previous, out current, out rotationA, out rotationB, out unused);
					break;
				}
				--waypointIndex;
				walkBack -= distFromCurrentSegment;
				waypointProgress = 1;
			}
			// Quaternion components are blended linearly by the same progress as the position,
			// with no normalisation step.
			rotation.x = rotationA.x + waypointProgress * (rotationB.x - rotationA.x);
			rotation.y = rotationA.y + waypointProgress * (rotationB.y - rotationA.y);
			rotation.z = rotationA.z + waypointProgress * (rotationB.z - rotationA.z);
			rotation.w = rotationA.w + waypointProgress * (rotationB.w - rotationA.w);

			position.x = previous.x + waypointProgress * (current.x - previous.x);
			position.y = previous.y + waypointProgress * (current.y - previous.y);
			position.z = previous.z + waypointProgress * (current.z - previous.z);
		}

		public void SyncUpdate()
		{
			_transform.position = position;
			_transform.rotation = rotation;
		}

		/// <summary>
		/// Instantiates a copy of the prefab's game object and returns the wagon component of that
		/// copy.
		/// </summary>
		public static TrainWagon Create(TrainWagon prefab)
		{
			var wagon = Instantiate(prefab.gameObject);
			return wagon.GetComponent<TrainWagon>();
		}
	}
}
