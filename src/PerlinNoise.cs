/*
 * Sums octaves of Mathf.PerlinNoise, doubling the frequency and multiplying the amplitude by
 * persistance each time, then divides by the total amplitude so the result stays within the range
 * of a single sample.
 */
using UnityEngine;

namespace ProjectAutomata{
public class PerlinNoise{
	public Vector2 offset = Vector2.zero;

	public float Sample(float x, float y, int octaves, float persistance) {
		float sum = 0f;
		float frequency = 1;
		float amplitude = 1;
		float amplitudesSum = 0;

		for (int i = 0; i < octaves; i++) {
			sum += (Mathf.PerlinNoise((x + offset.x) * frequency,(y + offset.y) * frequency) * amplitude);
			amplitudesSum+=amplitude;
			amplitude *= persistance;
			frequency *= 2;
		}

		return sum / amplitudesSum;
	}
}
}
