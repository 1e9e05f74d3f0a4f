using System;
using System.Collections;
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// A list kept in the order of its comparer: Add inserts after the equal entries already
	/// there. Sort re-orders it when the comparer's answers have changed.
	/// </summary>
	public class SortedList<T> : IEnumerable<T>
	{
		private readonly List<T> _items = new List<T>();
		private readonly IComparer<T> _comparer;

		public SortedList(IComparer<T> comparer)
		{
			_comparer = comparer;
		}

		public SortedList(Comparison<T> comparison) : this(Comparer<T>.Create(comparison))
		{
		}

		public int Count => _items.Count;

		public T this[int index] => _items[index];

		public void Add(T item)
		{
			int index = _items.Count;
			while (index > 0 && _comparer.Compare(_items[index - 1], item) > 0)
				index--;
			_items.Insert(index, item);
		}

		public bool Remove(T item)
		{
			return _items.Remove(item);
		}

		public void RemoveAt(int index)
		{
			_items.RemoveAt(index);
		}

		public int IndexOf(T item)
		{
			return _items.IndexOf(item);
		}

		public void Sort()
		{
			_items.Sort(_comparer);
		}

		public List<T>.Enumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
