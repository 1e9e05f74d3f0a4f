/*
 * Area built from hotspot tiles; Contains tests a tile against one hotspot, and Dispose releases
 * the area.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IPlacementArea
	{
		List<int> hotspots { get; }

		bool Contains(int tile, int hotspot);

		void Dispose();
	}
}
