/*
 * Marks the terrain tiles under this object as cut out while it is enabled. OnEnable turns one
 * tile, or a sizeX by sizeY grid of points in the object's local space, into tile indices and
 * passes them to World.Visuals.AddCutouts. OnDisable hands that same list to RemoveCutouts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class CutoutTerrain : MonoBehaviour
	{
		List<int> cutouts;

		[Tooltip("The offset from the own position to the center of the cutting tile")]
		public Vector2 offset;
		[Tooltip("The size of the area in tiles that is cutted.")]
		public int sizeX = 1;
		[Tooltip("The size of the area in tiles that is cutted.")]
		public int sizeY = 1;

		// Use this for initialization
		void OnEnable ()
		{
			// An object at the world origin, or one with a non-positive size, registers nothing
			// and leaves cutouts null, so OnDisable skips removal.
			if(transform.position == Vector3.zero)
				return;

			if(sizeX <= 0 || sizeY <= 0)
				return;
				
			cutouts = new List<int>();

			int cutout = Tile.GetIndex(transform.position +
				transform.rotation * new Vector3(offset.x, 0, offset.y));

			if (sizeX == 1 && sizeY == 1) {
				cutouts.Add (cutout);
			} else {
				for (int y = 0; y < sizeY; ++y) {
					for (int x = 0; x < sizeX; ++x) {
						cutouts.Add (Tile.GetIndex(transform.TransformPoint(new Vector3
								(x*0.99f + offset.x, 0, y*0.99f + offset.y))));
					}
				}
			}

			if(cutouts.Count > 0){
				World.Visuals.AddCutouts(cutouts);
			}
		}

		void OnDisable ()
		{
			if(cutouts != null && cutouts.Count > 0 &&
				World.instance != null && World.Visuals != null)
			{
				World.Visuals.RemoveCutouts(cutouts);
			}
			cutouts = null;
		}
	}
}
