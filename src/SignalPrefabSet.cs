/*
 * Picks one of four prefabs by signal state and instantiates it at the tile's world position,
 * shifted by a per-direction offset and rotated by a per-direction Euler angle. Both arrays are
 * indexed by the facing direction's byte value, so they need an entry for every direction passed
 * in. When the object is selected in the editor, each offset is drawn as a sphere with an arrow
 * that shows its rotation.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class SignalPrefabSet : MonoBehaviour
	{
		public GameObject allPassSignalPrefab;
		public GameObject oneWayPassSignalPrefab;
		public GameObject oneWayPassInvertedSignalPrefab;
		public GameObject noPassSignalPrefab;
		public Vector3[] deltaPositions;
		public Vector3[] rotations;

		public virtual GameObject CreateSignalRepresentation(int tile, Direction facing, SignalState signalState)
		{
			GameObject prefab = null;
			switch (signalState)
			{
				case SignalState.NO_PASS:
					prefab = noPassSignalPrefab;
					break;
				case SignalState.ALL_PASS:
					prefab = allPassSignalPrefab;
					break;
				case SignalState.ONE_WAY:
					prefab = oneWayPassSignalPrefab;
					break;
				case SignalState.ONE_WAY_REVERSED:
					prefab = oneWayPassInvertedSignalPrefab;
					break;
			}
			GameObject instance = GameObject.Instantiate(prefab);
			Vector3 pos = World.Pos(tile);
			pos += deltaPositions[(byte)facing];
			instance.transform.position = pos;
			instance.transform.eulerAngles = rotations[(byte)facing];
			// The name joins the tile index, facing and state so that each instance can be told
			// apart in the hierarchy.
			instance.transform.name = "Signal " + tile + " - " + facing + " - " + signalState;
			return instance;
		}

		public void OnDrawGizmosSelected()
		{
			for (int i = 0; i < deltaPositions.Length; ++i)
			{
				// Colours are indexed like deltaPositions, so Tile.DirectionDebugColors and
				// rotations must be at least as long as deltaPositions.
				Gizmos.color = Tile.DirectionDebugColors[i];
				Vector3 pos = deltaPositions[i] + transform.position;
				Gizmos.DrawSphere(pos, 0.1f);
				Quaternion rot = Quaternion.Euler(rotations[i]);
				GizmosEx.Arrow(pos + Vector3.up, rot * Vector3.forward, 0.25f, 20);
			}
		}
	}
}
