/*
 * Wraps a private HashSet<T> so that a concrete subclass can be saved by the savegame system,
 * forwarding the ISet and ICollection members to the inner set. Serialize writes the element count
 * and then each element through SerializeElement. Deserialize reads the count and calls
 * DeserializeElement that many times, adding each element it reports as read, so both abstract
 * methods must agree on the byte layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ProjectAutomata {
    [SavegameSpecialSerialized]
	public abstract class SavegameHashSet<T> : ISavegameSerializable, ISet<T> {
		// Complete list of member variables. Automatically initialised.
		private HashSet<T> _internalHashSet;

		/// <summary>
		/// HashSet copies the collection's elements and drops duplicates, so later changes to the
		/// source collection do not reach this set.
		/// </summary>
		protected SavegameHashSet (IEnumerable<T> collection) {
			_internalHashSet = new HashSet<T> (collection);
		}

		protected SavegameHashSet () {
			_internalHashSet = new HashSet<T>();
		}

		/// <summary>
		/// Exposes the inner set itself, so changes made through it are saved with this wrapper.
		/// </summary>
		public HashSet<T> hashSet {
			get {
				return _internalHashSet;
			}
		}

		public int RemoveWhere(Predicate<T> match) {
			return _internalHashSet.RemoveWhere (match);
		}

		#region IEnumerable<T> implementation

		IEnumerator IEnumerable.GetEnumerator() {
			return (IEnumerator) GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator() {
			return (IEnumerator<T>)_internalHashSet.GetEnumerator ();
		}

		public HashSet<T>.Enumerator GetEnumerator() {
			return _internalHashSet.GetEnumerator ();
		}

		#endregion

		#region ICollection<T> implementation

		// Explicit interface implementation to avoid ambiguity between 'Add(T)' and 'bool Add(T)'
		void ICollection<T>.Add (T item) {
			_internalHashSet.Add (item);
		}

		public void Clear () {
			_internalHashSet.Clear ();
		}

		public bool Contains (T item) {
			return _internalHashSet.Contains (item);
		}

		public void CopyTo (T[] array, int arrayIndex) {
			_internalHashSet.CopyTo (array, arrayIndex);
		}

		public bool Remove (T item) {
			return _internalHashSet.Remove (item);
		}

		public int Count {
			get {
				return _internalHashSet.Count;
			}
		}

		public bool IsReadOnly {
            get {
				return ((ICollection<T>)_internalHashSet).IsReadOnly;
			}
		}

		#endregion

		#region ISet<T> implementation

		/// <summary>
		/// Returns false and leaves the set unchanged when the item is already present.
		/// </summary>
		public bool Add (T item) {
			return _internalHashSet.Add (item);
		}

		public void ExceptWith (IEnumerable<T> other) {
			_internalHashSet.ExceptWith (other);
		}

		public void IntersectWith (IEnumerable<T> other) {
			_internalHashSet.IntersectWith (other);
		}

		public bool IsProperSubsetOf (IEnumerable<T> other) {
			return _internalHashSet.IsProperSubsetOf (other);
		}

		public bool IsProperSupersetOf (IEnumerable<T> other) {
			return _internalHashSet.IsProperSupersetOf (other);
		}

		public bool IsSubsetOf (IEnumerable<T> other) {
			return _internalHashSet.IsSubsetOf (other);
		}

		public bool IsSupersetOf (IEnumerable<T> other) {
			return _internalHashSet.IsSupersetOf (other);
		}

		public bool Overlaps (IEnumerable<T> other) {
			return _internalHashSet.Overlaps (other);
		}

		public bool SetEquals (IEnumerable<T> other) {
			return _internalHashSet.SetEquals (other);
		}

		public void SymmetricExceptWith (IEnumerable<T> other) {
			_internalHashSet.SymmetricExceptWith (other);
		}

		public void UnionWith (IEnumerable<T> other) {
			_internalHashSet.UnionWith (other);
		}


		#endregion

		#region ISavegameSerializable implementation        

        public virtual void Serialize(BinaryWriter writer) {
			// The count goes first as a 4-byte Int32. For example, a set of three elements writes
			// 3, then the three elements in enumeration order.
			writer.Write (_internalHashSet.Count);
			foreach (T element in _internalHashSet)
				SerializeElement(writer, element);
		}

        public virtual void Deserialize(BinaryReader reader) {
			// Elements join whatever the set already holds. Unlike the dictionary version, a
			// duplicate is ignored by HashSet.Add rather than throwing.
			int count = reader.ReadInt32 ();
			for (int i = 0; i < count; ++i) {
				T element;
				// A false result skips the element but still counts toward the loop, so
				// DeserializeElement must read that element's bytes regardless.
				if (DeserializeElement(reader, out element))
					_internalHashSet.Add (element);
			}
		}

		#endregion

		//abstract methods
		public abstract void SerializeElement (BinaryWriter writer, T element);
		public abstract bool DeserializeElement (BinaryReader reader, out T element);
	}
}
