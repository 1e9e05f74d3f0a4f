using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	public static partial class Utils
	{
		/// <summary>
		/// Makes the array hold at least size elements: a null array is created, a shorter one
		/// grows and keeps its elements; a longer one is left as it is.
		/// </summary>
		public static void InitializeOrResize<T>(ref T[] array, int size)
		{
			if (array == null)
				array = new T[size];
			else if (array.Length < size)
				Array.Resize(ref array, size);
		}

		/// <summary>
		/// Removes every element that matches by moving the last element into its place, so the
		/// order of the rest is not kept. Returns how many were removed.
		/// </summary>
		public static int RemoveAllUnsorted<T>(this List<T> list, Predicate<T> match)
		{
			int removed = 0;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				if (!match(list[i]))
					continue;
				list[i] = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				removed++;
			}
			return removed;
		}

		/// <summary>
		/// Removes the element at index by moving the last element into its place.
		/// </summary>
		public static void RemoveAtUnsorted<T>(this List<T> list, int index)
		{
			list[index] = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}

		/// <summary>
		/// Removes a random element from the list and returns it.
		/// </summary>
		public static T RandomItemAndRemove<T>(this IList<T> list)
		{
			int index = UnityEngine.Random.Range(0, list.Count);
			T item = list[index];
			list.RemoveAt(index);
			return item;
		}

		/// <summary>
		/// The element with the smallest key; the first of them on a tie.
		/// </summary>
		public static T FindMin<T>(this IEnumerable<T> items, Func<T, float> key)
		{
			T best = default(T);
			float bestKey = float.PositiveInfinity;
			foreach (T item in items)
			{
				float k = key(item);
				if (k < bestKey)
				{
					best = item;
					bestKey = k;
				}
			}
			return best;
		}

		public static void DestroyAll<T>(this IEnumerable<T> objects) where T : UnityEngine.Object
		{
			foreach (T obj in objects)
				UnityEngine.Object.Destroy(obj);
		}

		/// <summary>
		/// Groups the elements by key, each key with its elements in their order.
		/// </summary>
		public static Dictionary<K, List<V>> ToMultiValueDictionary<K, V>(this IEnumerable<V> values, Func<V, K> keySelector)
		{
			Dictionary<K, List<V>> result = new Dictionary<K, List<V>>();
			foreach (V value in values)
				result.GetSafe(keySelector(value)).Add(value);
			return result;
		}
	}
}
