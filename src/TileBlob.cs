/*
 * Holds a connected set of tiles that share one label. Contour tiles are recorded in lists keyed
 * by the label of the neighbouring tile, and a flag notes whether the blob touches the map edge.
 * Because contour entries are lists, a tile added twice counts twice. GetContourTiles returns null
 * for a label that has no contour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	public class TileBlob<TLabel> {
		private readonly ICollection<int> _tiles = new HashSet<int>();
		private readonly IDictionary<TLabel, ICollection<int>> _contour = new Dictionary<TLabel, ICollection<int>>();
	
		public TileBlob(TLabel label) {
			this.label = label;
		}
	
		public TLabel label { get; private set; }
		public ICollection<int> tiles { get { return _tiles; } }
		public IDictionary<TLabel, ICollection<int>> contour { get { return _contour; } }
		public bool touchesWorldBoundaries { get; set; }
	
		public void AddContourTile(TLabel contourLabel, int contourTile) {
			if (!_contour.TryGetValue(contourLabel, out var tileGroup)) {
				tileGroup = new List<int>();
				_contour[contourLabel] = tileGroup;
			}
	
			tileGroup.Add(contourTile);
		}
	
		public ICollection<int> GetContourTiles(TLabel label) {
			return _contour.TryGetValue(label, out var tiles) ? tiles : null;
		}
	}
}
