/*
 * Gives the quadrant mask of a position within its tile from the signs of its offsets dx and dz to
 * the tile's coordinates, using the Quadrant bit values. A point on an axis gets both quadrants on
 * that side: dx 0 with dz below 0 gives 3 (SouthWest | SouthEast), and dx 0 with dz 0 gives 0.
 */
using System;
using UnityEngine;

namespace ProjectAutomata;

public class LockingQuadrantProvider
{
	[Flags]
	public enum Quadrant : byte
	{
		None = 0,
		SouthWest = 1,
		SouthEast = 2,
		NorthWest = 4,
		NorthEast = 8
	}

	public byte GetQuadrantsFlat(Vector3 pos)
	{
		Int2 coordinates = Tile.GetCoordinates(pos);
		float dx = pos.x - (float)coordinates.x;
		float dz = pos.z - (float)coordinates.y;
		if ((double)dx < 0.0 && (double)dz > 0.0)
		{
			return 4;
		}
		if ((double)dx > 0.0 && (double)dz > 0.0)
		{
			return 8;
		}
		if ((double)dx < 0.0 && (double)dz < 0.0)
		{
			return 1;
		}
		if ((double)dx > 0.0 && (double)dz < 0.0)
		{
			return 2;
		}
		if ((double)dx == 0.0 && (double)dz < 0.0)
		{
			return 3;
		}
		if ((double)dx == 0.0 && (double)dz > 0.0)
		{
			return 12;
		}
		if ((double)dx < 0.0 && (double)dz == 0.0)
		{
			return 5;
		}
		if ((double)dx > 0.0 && (double)dz == 0.0)
		{
			return 10;
		}
		return 0;
	}
}
