/*
 * Two-dimensional spatial collection over a world of worldSize, with insert, remove, clear and a
 * lookup at integer coordinates. SearchObjects fills a result list within a radius, optionally
 * filtered, and caps results by maxAmount, where the default of -1 sets no cap.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ISpatialCollection2D<T>
	{
		int worldSize { get; }

		void Insert(T obj);

		void Remove(T obj);

		/// <summary>
		/// Returns a single T and also accepts an optional result list.
		/// </summary>
		T Get(int posX, int posY, List<T> result = null);

		void Clear();

		bool SearchObjects(int posX, int posY, float radius, List<T> result, Func<T, bool> filter = null, int maxAmount = -1);
	}
}
