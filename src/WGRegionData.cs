/*
 * Describes one region: its centre, all its tiles, and separate land and water subsets.
 * AddLandTile and AddWaterTile also add to tiles, but AddTile and RemoveTile change only tiles, so
 * the land and water sets can still hold tiles the region has lost. borders stays null until
 * GenerateBorders runs.
 */
using System.Collections.Generic;

namespace ProjectAutomata {
	public class WGRegionData {
		public WGRegionData(Int2 center) {
			this.center = center;
		}

		public Int2 center { get; private set; }
		public HashSet<int> tiles { get; } = new HashSet<int>();
		public int tileCount => tiles.Count;
		public HashSet<int> landTiles { get; } = new HashSet<int>();
		public int landTileCount => landTiles.Count;
		public HashSet<int> waterTiles { get; } = new HashSet<int>();
		public int waterTileCount => waterTiles.Count;
		public List<RegionBorder> borders { get; private set; }

		public void AddTile(int tile) {
			tiles.Add(tile);
		}

		/// <summary>
		/// landTiles and waterTiles are left unchanged, so landTileCount may still include a tile
		/// removed here.
		/// </summary>
		public void RemoveTile(int tile) {
			tiles.Remove(tile);
		}

		public void AddLandTile(int tile) {
			AddTile(tile);
			landTiles.Add(tile);
		}

		public void AddWaterTile(int tile) {
			AddTile(tile);
			waterTiles.Add(tile);
		}

		public bool Contains(int tile) {
			return tiles.Contains(tile);
		}

		public void Clear() {
			center = Int2.zero;
			tiles.Clear();
			landTiles.Clear();
			waterTiles.Clear();
			borders.Clear();
		}

		public void GenerateBorders(float borderThickness = 0.5f) {
			borders = new List<RegionBorder>(RegionBorderGenerator.GenerateBordersForRegion(this, borderThickness));
		}
	}
}
