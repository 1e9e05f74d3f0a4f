/*
 * Wraps a private Dictionary<K,V> so that a concrete, non-generic subclass can be saved by the
 * savegame system. All IDictionary and ICollection members forward to the inner dictionary.
 * Serialize writes the entry count and then each pair through the subclass's SerializeKeyValue.
 * Deserialize reads that count and calls DeserializeKeyValue the same number of times, so the two
 * abstract methods must read exactly what the other writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ProjectAutomata {
	// This class is needed because the savegame system is not able to serialize/deserialize generic members
	// Just inherit a dictionary with specific pairs of types, implement the Serialize/Deserialize methods and you're done!
	// Example: class MyDictionary : SavegameDictionary<int, float> {...} and use it...
	[SavegameSpecialSerialized]
	public abstract class SavegameDictionary<K, V> : IDictionary<K, V>, ISavegameSerializable {
		// Complete list of member variables. Automatically initialised.
		private Dictionary<K, V> _internalDictionary;

		protected SavegameDictionary () {
			_internalDictionary = new Dictionary<K, V> ();
		}

		/// <summary>
		/// Returns the inner instance itself, so changes made through it show up in this wrapper
		/// and in the next save.
		/// </summary>
		public Dictionary<K, V> dictionary {
			get {
				return _internalDictionary;
			}
		}

		#region IEnumerable<KeyValuePair<K,V>> implementation

		/// <summary>
		/// Boxes the struct enumerator returned by the public GetEnumerator.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator () {
			return (IEnumerator)GetEnumerator ();
		}

		IEnumerator<KeyValuePair<K, V>> IEnumerable<KeyValuePair<K, V>>.GetEnumerator () {
			return (IEnumerator<KeyValuePair<K, V>>)_internalDictionary.GetEnumerator ();
		}

		public Dictionary<K, V>.Enumerator GetEnumerator () {
			return _internalDictionary.GetEnumerator ();
		}

		#endregion

		#region ICollection<KeyValuePair<K,V>> implementation

		public void Add (KeyValuePair<K, V> item) {
			((ICollection<KeyValuePair<K, V>>)_internalDictionary).Add (item);
		}

		public void Clear () {
			_internalDictionary.Clear ();
		}

		public bool Contains (KeyValuePair<K, V> item) {
			return ((ICollection<KeyValuePair<K, V>>)_internalDictionary).Contains (item);
		}

		public void CopyTo (KeyValuePair<K, V>[] array, int arrayIndex) {
			((ICollection<KeyValuePair<K, V>>)_internalDictionary).CopyTo (array, arrayIndex);
		}

		public bool Remove (KeyValuePair<K, V> item) {
			return ((ICollection<KeyValuePair<K, V>>)_internalDictionary).Remove (item);
		}

		public int Count {
			get {
				return _internalDictionary.Count;
			}
		}

		public bool IsReadOnly {
			get {
				return ((ICollection<KeyValuePair<K, V>>)_internalDictionary).IsReadOnly;
			}
		}

		#endregion

		#region IDictionary<K,V> implementation

		public void Add (K key, V value) {
			_internalDictionary.Add (key, value);
		}

		public bool ContainsKey (K key) {
			return _internalDictionary.ContainsKey (key);
		}

		public bool Remove (K key) {
			return _internalDictionary.Remove (key);
		}

		public bool TryGetValue (K key, out V value) {
			return _internalDictionary.TryGetValue (key, out value);
		}

		public V this[K key] {
			get {
				return _internalDictionary[key];
			}
			set {
				_internalDictionary[key] = value;
			}
		}

		public ICollection<K> Keys {
			get {
				return _internalDictionary.Keys;
			}
		}

		public ICollection<V> Values {
			get {
				return _internalDictionary.Values;
			}
		}

		#endregion

		#region ISavegameSerializable implementation

        public virtual void Serialize (BinaryWriter writer) {
			// The count goes first as a 4-byte Int32. For example, two entries give the count 2,
			// followed by two pairs in the dictionary's enumeration order.
			writer.Write (_internalDictionary.Count);
			foreach (KeyValuePair<K, V> kvp in _internalDictionary)
				SerializeKeyValue (writer, kvp);
		}

        public virtual void Deserialize (BinaryReader reader) {
			// Entries are added to whatever the dictionary already holds, and a key that is
			// already present makes Add throw.
			int count = reader.ReadInt32 ();
			for (int i = 0; i < count; ++i) {
				KeyValuePair<K, V> kvp;
				// A false result skips the entry but still counts it, so DeserializeKeyValue must
				// consume that entry's bytes either way to keep the stream aligned.
				if (DeserializeKeyValue (reader, out kvp))
					_internalDictionary.Add (kvp.Key, kvp.Value);
			}
		}

		#endregion

		//abstract methods
		protected abstract void SerializeKeyValue (BinaryWriter writer, KeyValuePair<K, V> kvp);
		protected abstract bool DeserializeKeyValue (BinaryReader reader, out KeyValuePair<K, V> kvp);
	}
}
