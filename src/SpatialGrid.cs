/*
 * Stores each object at the tile index that tileOf returns when it is inserted, and keeps that
 * tile per object, so removal and every query use the stored tile rather than calling tileOf
 * again. Moving an object therefore means inserting it again. Get filters the one cell that holds
 * a tile. SearchObjects scans the cells overlapping the radius's bounding square and returns the
 * matches sorted nearest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
	/// <summary>
	/// ISpatialCollection2D over the tile grid: objects are kept in square cells of
	/// World.REGION_SIZE tiles, at the tile that tileOf gives when they are inserted.
	/// </summary>
	public class SpatialGrid<T> : ISpatialCollection2D<T>
	{
		private readonly Func<T, int> _tileOf;
		private readonly Action<int> _onRemoved;
		/// <summary>
		/// Also acts as the membership set: an object with no entry here is treated as not in the
		/// grid.
		/// </summary>
		private readonly Dictionary<T, int> _tiles = new Dictionary<T, int>();
		private readonly List<T>[] _cells;
		private readonly int _cellsPerAxis;

		public int worldSize { get; }

		public SpatialGrid(int worldSize, Func<T, int> tileOf, Action<int> onRemoved = null)
		{
			this.worldSize = worldSize;
			_tileOf = tileOf;
			_onRemoved = onRemoved;
			// Rounds up so that a partial last cell still exists; for instance, a width of 100
			// with cells 32 tiles wide gives (100 + 31) / 32 = 4 cells per axis.
			_cellsPerAxis = (worldSize + World.REGION_SIZE - 1) / World.REGION_SIZE;
			_cells = new List<T>[_cellsPerAxis * _cellsPerAxis];
			for (int i = 0; i < _cells.Length; i++)
				_cells[i] = new List<T>();
		}

		private List<T> Cell(int x, int y)
		{
			// Expects coordinates inside the world, because nothing here checks the bounds.
			return _cells[x / World.REGION_SIZE + y / World.REGION_SIZE * _cellsPerAxis];
		}

		public void Insert(T obj)
		{
			// Clears any earlier entry first, which also fires _onRemoved for the old tile before
			// the object is stored again.
			Remove(obj);
			int tile = _tileOf(obj);
			_tiles[obj] = tile;
			Tile.GetCoordinates(tile, out var x, out var y);
			Cell(x, y).Add(obj);
		}

		public void Remove(T obj)
		{
			if (!_tiles.TryGetValue(obj, out var tile))
				return;
			_tiles.Remove(obj);
			Tile.GetCoordinates(tile, out var x, out var y);
			Cell(x, y).Remove(obj);
			_onRemoved?.Invoke(tile);
		}

		public T Get(int posX, int posY, List<T> result = null)
		{
			if (!Tile.IsValid(posX, posY))
				return default(T);
			int tile = Tile.GetIndex(posX, posY);
			// One cell spans many tiles, so objects are matched on their stored tile.
			var found = Cell(posX, posY).Where(o => _tiles[o] == tile).ToList();
			result?.AddRange(found);
			// Every object on the tile goes into result, the first one found is returned, and
			// default is returned when the tile is empty.
			return found.FirstOrDefault();
		}

		public void Clear()
		{
			_tiles.Clear();
			foreach (var cell in _cells)
				cell.Clear();
		}

		/// <summary>
		/// Adds the matches nearest first and tells whether any was found.
		/// </summary>
		public bool SearchObjects(int posX, int posY, float radius, List<T> result, Func<T, bool> filter = null, int maxAmount = -1)
		{
			int r = (int)Math.Ceiling(radius);
			int minX = Math.Max(0, posX - r) / World.REGION_SIZE, maxX = Math.Min(worldSize - 1, posX + r) / World.REGION_SIZE;
			int minY = Math.Max(0, posY - r) / World.REGION_SIZE, maxY = Math.Min(worldSize - 1, posY + r) / World.REGION_SIZE;
			var found = new List<KeyValuePair<float, T>>();
			for (int cy = minY; cy <= maxY; cy++)
				for (int cx = minX; cx <= maxX; cx++)
					foreach (var obj in _cells[cx + cy * _cellsPerAxis])
					{
						Tile.GetCoordinates(_tiles[obj], out var x, out var y);
						// Distance in tiles from the object's stored tile to the query point.
						float distance = (float)Math.Sqrt(Tile.DistanceSq(x, y, posX, posY));
						if (distance <= radius && (filter == null || filter(obj)))
							found.Add(new KeyValuePair<float, T>(distance, obj));
					}
			var nearest = found.OrderBy(p => p.Key).Select(p => p.Value);
			result.AddRange(maxAmount < 0 ? nearest : nearest.Take(maxAmount));
			// Counts every match, so the answer is true even when maxAmount capped or emptied what
			// was added to result.
			return found.Count > 0;
		}
	}

	/// <summary>
	/// Tile-index forms of the ISpatialCollection2D queries.
	/// </summary>
	public static class SpatialCollectionExtensions
	{
		public static T Get<T>(this ISpatialCollection2D<T> collection, int tile)
		{
			Tile.GetCoordinates(tile, out var x, out var y);
			return collection.Get(x, y);
		}

		public static bool SearchObjects<T>(this ISpatialCollection2D<T> collection, int tile, float radius, List<T> result, Func<T, bool> filter = null, int maxAmount = -1)
		{
			Tile.GetCoordinates(tile, out var x, out var y);
			return collection.SearchObjects(x, y, radius, result, filter, maxAmount);
		}

		public static bool Any<T>(this ISpatialCollection2D<T> collection, int tile, float radius, Func<T, bool> filter = null)
		{
			// Caps the search at one result in a throwaway list, since only whether a match exists
			// is returned.
			return collection.SearchObjects(tile, radius, new List<T>(1), filter, 1);
		}
	}
}
