/*
 * Serializable pollution settings: an intensity and a falloff, both floats.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public struct PollutionIntensity
	{
		public float intensity;

		public float falloff;
	}
}
