using System;

namespace ProjectAutomata
{
	/// <summary>
	/// A serializable three-float vector, e.g. a colour stored in a savegame.
	/// </summary>
	[Serializable]
	public struct Vector3S
	{
		public float x;
		public float y;
		public float z;

		public Vector3S(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}
}
