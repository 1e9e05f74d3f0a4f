/*
 * Appends the demolishables for an actor on a tile to a caller-supplied list, with an optional
 * HashSet lookup that defaults to null.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IDemolishableProvider
	{
		void GetDemolishables(IActor actor, int tile, List<IDemolishable> demolishables, HashSet<IDemolishable> lookup = null);
	}
}
