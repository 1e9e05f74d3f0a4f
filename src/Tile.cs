/*
 * Converts between tile indices, grid coordinates and world positions, and measures distances
 * between tiles. Directions are handled as numbers 0 to 7 that index the step tables dirX and
 * dirY, and connectivity stores them as bits of a byte. Every conversion reads World.Size or
 * World.RegionCount at call time, and Move by index relies on dir8 having been filled for the
 * current size. Index-based helpers do no bounds checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Helpers for the square tile grid: a tile index is x + y * World.Size, y grows to the North,
	/// and direction numbers follow <see cref="Direction"/> (0 to 3 straight, 4 to 7 diagonal).
	/// </summary>
	public static class Tile
	{
		// Index offsets per direction; World.PrepareWorld fills them for the current size.
		public static int[] dir4;
		/// <summary>
		/// Read by Move(index, dir), which adds the index offset for a direction.
		/// </summary>
		public static int[] dir8;
		public static int[] dir8CW;
		public static int[] dir8CCW;

		/// <summary>
		/// Straight steps come first: 0 is (0, -1), 1 is (1, 0), 2 is (0, 1) and 3 is (-1, 0). The
		/// diagonals are stored as opposite pairs, 4 with 5 and 6 with 7, which InvertDirection
		/// relies on.
		/// </summary>
		public static readonly int[] dirX = { 0, 1, 0, -1, 1, -1, -1, 1 };
		public static readonly int[] dirY = { -1, 0, 1, 0, -1, 1, -1, 1 };
		/// <summary>
		/// Static fields initialise in textual order, so dirX and dirY are already filled when this
		/// runs.
		/// </summary>
		public static readonly Int2[] dir8I = Enumerable.Range(0, 8).Select(i => new Int2(dirX[i], dirY[i])).ToArray();
		public static readonly Int2[] dir4I = dir8I.Take(4).ToArray();
		public static readonly Direction[] directions = Enumerable.Range(0, 8).Select(i => (Direction)i).ToArray();
		public static readonly Color[] DirectionDebugColors = { Color.blue, Color.red, Color.green, Color.yellow, Color.cyan, Color.magenta, Color.white, Color.black };

		public static int GetIndex(int x, int y)
		{
			// There is no range check: an x of World.Size on row y gives the same index as (0, y +
			// 1).
			return x + y * World.Size;
		}

		public static int GetIndex(Int2 c)
		{
			return GetIndex(c.x, c.y);
		}

		public static int GetIndex(Vector2Int c)
		{
			return GetIndex(c.x, c.y);
		}

		// Tile centres lie on whole world coordinates (see World.Pos).
		public static int GetIndex(Vector3 position)
		{
			return GetIndex(GetCoordinates(position));
		}

		public static void GetCoordinates(int index, out int x, out int y)
		{
			x = index % World.Size;
			y = index / World.Size;
		}

		public static Int2 GetCoordinates(int index)
		{
			return new Int2(index % World.Size, index / World.Size);
		}

		public static Int2 GetCoordinates(Vector3 position)
		{
			// The height is ignored; x and z are rounded to the nearest whole tile.
			return new Int2(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z));
		}

		public static Vector2Int GetCoordinatesVector(int index)
		{
			return new Vector2Int(index % World.Size, index / World.Size);
		}

		public static string GetCoordinateString(int index)
		{
			GetCoordinates(index, out var x, out var y);
			return "(" + x + ", " + y + ")";
		}

		public static Vector3 GetPosition(int x, int y)
		{
			return new Vector3(x, 0f, y);
		}

		public static Vector3 GetPosition(int index)
		{
			GetCoordinates(index, out var x, out var y);
			return GetPosition(x, y);
		}

		/// <summary>
		/// Same as GetPosition, because tile centres lie on whole coordinates.
		/// </summary>
		public static Vector3 GetPositionTileCenter(int index)
		{
			return GetPosition(index);
		}

		public static bool IsValid(int index)
		{
			return index >= 0 && index < World.SizeIndex;
		}

		public static bool IsValid(int x, int y)
		{
			return x >= 0 && y >= 0 && x < World.Size && y < World.Size;
		}

		public static bool IsValid(Int2 c)
		{
			return IsValid(c.x, c.y);
		}

		public static bool IsBorder(int index)
		{
			return GetBorderDir(index) != Direction.Invalid;
		}

		public static bool IsValidAndNotBorder(int index)
		{
			return IsValid(index) && !IsBorder(index);
		}

		public static Direction GetBorderDir(int index)
		{
			GetCoordinates(index, out var x, out var y);
			// A corner tile touches two borders and gets the one with the lower direction number.
			foreach (var d in directions.Take(4))
				if (DistanceToBorder(x, y, d) == 0)
					return d;
			return Direction.Invalid;
		}

		public static int DistanceToBorder(int x, int y, Direction border)
		{
			switch (border)
			{
				case Direction.South: return y;
				case Direction.North: return World.Size - 1 - y;
				case Direction.West: return x;
				case Direction.East: return World.Size - 1 - x;
				// Diagonal directions have no single border.
				default: throw new ArgumentOutOfRangeException(nameof(border));
			}
		}

		public static int DistanceToBorder(int index, Direction border)
		{
			GetCoordinates(index, out var x, out var y);
			return DistanceToBorder(x, y, border);
		}

		/// <summary>
		/// A tile on the given edge, at least margin tiles away from both corners.
		/// </summary>
		public static int GetRandomTileOnBorder(Direction border, bool deterministic, int margin)
		{
			// With the Unity random, the upper bound is exclusive: a size of 64 with a margin of 5
			// gives 5 to 58.
			int along = deterministic ? World.instance.deterministicRandom.Next(margin, World.Size - margin) : UnityEngine.Random.Range(margin, World.Size - margin);
			// North and East borders lie on the last row or column, while South and West lie on 0.
			int across = border == Direction.North || border == Direction.East ? World.Size - 1 : 0;
			// North and South borders run along x, so the random value becomes x there and y on
			// the other two borders.
			return border == Direction.North || border == Direction.South ? GetIndex(along, across) : GetIndex(across, along);
		}

		public static void Move(ref int x, ref int y, int dir)
		{
			x += dirX[dir];
			y += dirY[dir];
		}

		public static int Move(int x, int y, int dir)
		{
			Move(ref x, ref y, dir);
			return GetIndex(x, y);
		}

		public static int Move(int index, int dir)
		{
			// There is no edge check: stepping east from the last column lands on the first column
			// of the next row.
			return index + dir8[dir];
		}

		public static int Move(int index, Direction dir)
		{
			return Move(index, (int)dir);
		}

		/// <summary>
		/// Turns a step a quarter turn counter-clockwise.
		/// </summary>
		public static void Rotate(ref int dx, ref int dy)
		{
			// For example, (1, 0) becomes (0, 1) and (0, 1) becomes (-1, 0).
			int t = dx;
			dx = -dy;
			dy = t;
		}

		/// <summary>
		/// The direction whose step has the signs of (dx, dy); Invalid for (0, 0).
		/// </summary>
		public static byte GetDirectionNonAdjacent(int fromX, int fromY, int toX, int toY)
		{
			// Only the signs count, so distant tiles work: a difference of (3, -7) gives (1, -1),
			// direction 4.
			int dx = Math.Sign(toX - fromX);
			int dy = Math.Sign(toY - fromY);
			for (byte i = 0; i < 8; i++)
				if (dirX[i] == dx && dirY[i] == dy)
					return i;
			return (byte)Direction.Invalid;
		}

		public static byte GetDirectionNonAdjacent(int from, int to)
		{
			GetCoordinates(from, out var fx, out var fy);
			GetCoordinates(to, out var tx, out var ty);
			return GetDirectionNonAdjacent(fx, fy, tx, ty);
		}

		public static byte GetDirection(int fromX, int fromY, int toX, int toY)
		{
			// Identical to GetDirectionNonAdjacent, so tiles that are not neighbours give a
			// direction too.
			return GetDirectionNonAdjacent(fromX, fromY, toX, toY);
		}

		public static byte GetDirection(int from, int to)
		{
			return GetDirectionNonAdjacent(from, to);
		}

		/// <summary>
		/// The straight direction closest to the rotation's forward vector.
		/// </summary>
		public static byte GetDirection(Quaternion rotation)
		{
			// Scores each straight step by its dot product with forward on the ground plane. Ties,
			// and a forward vector pointing straight up or down, keep the lower index, which is 0.
			var forward = rotation * Vector3.forward;
			byte best = 0;
			for (byte i = 1; i < 4; i++)
				if (dirX[i] * forward.x + dirY[i] * forward.z > dirX[best] * forward.x + dirY[best] * forward.z)
					best = i;
			return best;
		}

		/// <summary>
		/// The rotation whose forward vector points along the direction; North is the identity.
		/// </summary>
		public static Quaternion GetRotation(byte dir)
		{
			if (dir >= 8)
				return Quaternion.identity;
			// Atan2(dx, dy) gives the yaw from +z toward +x: direction 1 (1, 0) gives 90 degrees,
			// and direction 0 (0, -1) gives 180.
			return Quaternion.Euler(0f, Mathf.Atan2(dirX[dir], dirY[dir]) * Mathf.Rad2Deg, 0f);
		}

		public static Quaternion GetRotation(Direction dir)
		{
			return GetRotation((byte)dir);
		}

		public static byte InvertDirection(byte dir)
		{
			// Straight directions add two, so 0 pairs with 2 and 1 with 3. Diagonals flip the low
			// bit, so 4 pairs with 5 and 6 with 7.
			return (byte)(dir < 4 ? (dir + 2) % 4 : dir ^ 1);
		}

		public static Direction InvertDirection(Direction dir)
		{
			return (Direction)InvertDirection((byte)dir);
		}

		/// <summary>
		/// The directions a quarter turn to the left and to the right of dir.
		/// </summary>
		public static void GetAdjacentDirs(Direction dir, out Direction left, out Direction right)
		{
			int dx = dirX[(int)dir], dy = dirY[(int)dir];
			// Uses the same turn as Rotate. For diagonal 4, the step (1, -1) gives left (1, 1),
			// which is 7, and right (-1, -1), which is 6.
			left = (Direction)GetDirectionNonAdjacent(0, 0, -dy, dx);
			right = (Direction)GetDirectionNonAdjacent(0, 0, dy, -dx);
		}

		/// <summary>
		/// The valid straight neighbours of a tile.
		/// </summary>
		public static List<int> GetAdjacent(int index)
		{
			GetCoordinates(index, out var x, out var y);
			var result = new List<int>(4);
			for (int i = 0; i < 4; i++)
				if (IsValid(x + dirX[i], y + dirY[i]))
					result.Add(GetIndex(x + dirX[i], y + dirY[i]));
			return result;
		}

		public static bool IsAdjacent(int a, int b)
		{
			GetCoordinates(a, out var ax, out var ay);
			GetCoordinates(b, out var bx, out var by);
			// Counts all eight neighbours, diagonals included, and excludes the tile itself.
			return a != b && Mathf.Abs(ax - bx) <= 1 && Mathf.Abs(ay - by) <= 1;
		}

		public static int DistanceSq(int x1, int y1, int x2, int y2)
		{
			return (x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2);
		}

		public static int DistanceSq(int a, int b)
		{
			GetCoordinates(a, out var ax, out var ay);
			GetCoordinates(b, out var bx, out var by);
			return DistanceSq(ax, ay, bx, by);
		}

		public static float Distance(int x1, int y1, int x2, int y2)
		{
			return Mathf.Sqrt(DistanceSq(x1, y1, x2, y2));
		}

		public static float Distance(int a, int b)
		{
			return Mathf.Sqrt(DistanceSq(a, b));
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			// Both positions are rounded to tiles first, so the result is a whole-tile distance.
			return Distance(GetIndex(a), GetIndex(b));
		}

		public static int ManhattanDistance(int a, int b)
		{
			GetCoordinates(a, out var ax, out var ay);
			GetCoordinates(b, out var bx, out var by);
			return Mathf.Abs(ax - bx) + Mathf.Abs(ay - by);
		}

		/// <summary>
		/// The larger of the two axis distances, which is the length of a straight span.
		/// </summary>
		public static int AxisDistance(int a, int b)
		{
			GetCoordinates(a, out var ax, out var ay);
			GetCoordinates(b, out var bx, out var by);
			return Mathf.Max(Mathf.Abs(ax - bx), Mathf.Abs(ay - by));
		}

		public static float DistanceStraight(int a, int b)
		{
			return AxisDistance(a, b);
		}

		// Connectivity is a bit mask with bit i set for a link in direction i.
		public static byte GetConnectivity(byte dir)
		{
			// Direction 3 sets bit 3, giving 8. All eight directions fit in one byte.
			return (byte)(1 << dir);
		}

		public static byte GetConnectivity(Direction dir)
		{
			return GetConnectivity((byte)dir);
		}

		public static byte GetConnectivity(int from, int to)
		{
			return GetConnectivity(GetDirection(from, to));
		}

		public static byte ConnectivitySetDir(byte connectivity, byte dir)
		{
			return (byte)(connectivity | GetConnectivity(dir));
		}

		public static byte ConnectivitySetDir(byte connectivity, Direction dir)
		{
			return ConnectivitySetDir(connectivity, (byte)dir);
		}

		public static void GetDirsFromConnectivity(byte connectivity, List<Direction> dirs)
		{
			for (int i = 0; i < 8; i++)
				if ((connectivity & (1 << i)) != 0)
					dirs.Add((Direction)i);
		}

		public static Direction[] GetDirsFromConnectivity(byte connectivity)
		{
			var dirs = new List<Direction>();
			GetDirsFromConnectivity(connectivity, dirs);
			return dirs.ToArray();
		}

		public static int GetDirCountFromConnectivity(byte connectivity)
		{
			// Counts the set bits among the eight direction bits.
			return GetDirsFromConnectivity(connectivity).Length;
		}

		public static byte GetConnectivityFromDirs(IEnumerable<Direction> dirs)
		{
			byte connectivity = 0;
			foreach (var d in dirs)
				connectivity = ConnectivitySetDir(connectivity, d);
			return connectivity;
		}

		public static byte GetConnectivityFromDirs(params Direction[] dirs)
		{
			// The cast selects the IEnumerable overload. Passing the array as it is would match
			// this params overload again and recurse.
			return GetConnectivityFromDirs((IEnumerable<Direction>)dirs);
		}

		// Regions are World.REGION_SIZE tiles wide; a region index is rx + ry * World.RegionCount.
		public static int GetRegionIndex(int rx, int ry)
		{
			return rx + ry * World.RegionCount;
		}

		public static void GetRegionCoordinates(int regionIndex, out int rx, out int ry)
		{
			rx = regionIndex % World.RegionCount;
			ry = regionIndex / World.RegionCount;
		}

		public static void GetRegionForTile(int x, int y, out int rx, out int ry)
		{
			// Integer division, so each region covers World.REGION_SIZE consecutive non-negative
			// coordinates.
			rx = x / World.REGION_SIZE;
			ry = y / World.REGION_SIZE;
		}
	}
}
