using System.Collections;
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// A read-only view of a list without copying it; the default value is an empty list and
	/// converts to false.
	/// </summary>
	public struct ReadOnlyList<T> : IEnumerable<T>
	{
		private readonly List<T> _list;

		public ReadOnlyList(List<T> list)
		{
			_list = list;
		}

		public bool hasList
		{
			get { return _list != null; }
		}

		public int count
		{
			get { return _list == null ? 0 : _list.Count; }
		}

		public T this[int index]
		{
			get { return _list[index]; }
		}

		public bool Contains(T item)
		{
			return _list != null && _list.Contains(item);
		}

		public int IndexOf(T item)
		{
			return _list == null ? -1 : _list.IndexOf(item);
		}

		public static implicit operator bool(ReadOnlyList<T> list)
		{
			return list.hasList;
		}

		public List<T>.Enumerator GetEnumerator()
		{
			return (_list ?? new List<T>()).GetEnumerator();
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
