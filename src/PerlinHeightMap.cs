/*
 * Produces single-octave height values per tile from Mathf.PerlinNoise. Init must run first to
 * pick the noise origin and the map center.
 */
using System;
using UnityEngine;

namespace ProjectAutomata{
[Serializable]
public class PerlinHeightMap {
	[Tooltip("The higher, the bigger are the terrain features (zoom)")]
	public float distance = 15;

	[Tooltip("Specify an offset to the noise generated (map pan)")]
	public Vector2 offset;
	[Tooltip("Set this to not 0 to specify an overridden seed. Leave it at 0 for random seed.")]
	public int seed;

	float ox, oy;
	float dx, dy;

	float[] data;

	public void Init() {
		UnityEngine.Random.State originalState = UnityEngine.Random.state;

		// A nonzero seed reseeds UnityEngine.Random only for these two draws, and the prior state
		// is restored afterwards. With seed 0 the draws come from the shared state and advance it.
		if(seed != 0){
			UnityEngine.Random.InitState(seed);
		}	

		ox = UnityEngine.Random.Range(0f, 100000f) + offset.x;
		oy = UnityEngine.Random.Range(0f, 100000f) + offset.y;
		dx = World.Size / 2;
		dy = World.Size / 2;

		if(seed != 0){
			UnityEngine.Random.state = originalState;
		}	
	}

	public float Get (int index) {
		// Tile indices are row-major, so with World.Size 256, index 513 maps to x 1, y 2.
		return Get(index % World.Size, index / World.Size);
	}
	public float Get (int x, int y) {
		return Mathf.PerlinNoise(ox + ((x - dx) / 100f) * distance,
								 oy + ((y - dy) / 100f) * distance);
	}
}
}
