/*
 * Keeps, in input order, each object whose unlock appears in no object's overrides array; every
 * pair is checked, so cost grows with the square of the count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
	public static class TechTreeHelper
	{
		public static List<T> ExcludeOverridden<T>(IEnumerable<T> objs,
			Func<T, TechTreeGenericUnlock> selector,
			List<T> preAlloc = null)
		{
			// Results go into the caller's list, or a pooled list when none is given.
			ListPool<T>.GetIfNull(ref preAlloc);

			foreach (var obj in objs)
			{
				var unlock = selector(obj);

				var isOverridden = false;
				foreach (var otherObj in objs)
				{
					var otherUnlock = selector(otherObj);
					if (otherUnlock.overrides != null && otherUnlock.overrides.Contains(unlock))
					{
						isOverridden = true;
						break;
					}
				}

				if (!isOverridden)
				{
					preAlloc.Add(obj);
				}
			}

			return preAlloc;
		}

	}

}
