using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// Tells listeners which network tiles were removed or changed.
	/// </summary>
	public struct TileUpdateEvent
	{
		public List<int> removedTiles;
		public List<int> changedTiles;
		public List<int> allTiles;
	}
}
