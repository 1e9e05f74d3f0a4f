/*
 * Places a decorative world object on a tile, with placement settings that are read from the
 * prefab.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class WorldDetail : MonoBehaviour
	{
		[Header("Placement rules")]
		public bool onlyInWater;

		public int minWaterDepth;

		public bool randomRotation;

		public float placeProbability = 0.05f;

		public static WorldDetail Create(WorldDetail prefab, int x, int y)
		{
			GameObject obj = Object.Instantiate(prefab.gameObject);
			obj.transform.position = World.Pos(x, y);
			// The integer Random.Range excludes its upper bound, so the rotation is a whole number
			// of degrees from 0 to 358.
			obj.transform.rotation = ((!prefab.randomRotation) ? Quaternion.identity : Quaternion.Euler(new Vector3(0f, Random.Range(0, 359), 0f)));
			// New details are grouped under the "WorldDetails" scene folder.
			obj.transform.parent = SceneFolders.GetFolder("WorldDetails", null);
			return obj.GetComponent<WorldDetail>();
		}
	}
}
