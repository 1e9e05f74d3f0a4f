/*
 * Serializable lock entry: a tile index plus byte-sized layer and quadrants values.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public struct LockInfo
	{
		public int tile;

		public byte layer;

		public byte quadrants;
	}
}
