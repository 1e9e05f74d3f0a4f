/*
 * Keeps entries grouped by GameDate in a list of nodes sorted by date, so insertion and range
 * queries use binary search. Each node owns a pooled entry list. With an aggregator, a node holds
 * one entry that each new Add folds into; otherwise entries are appended. Every mutation bumps
 * _version, which invalidates live enumerators. For saving, nodes are flattened into parallel date
 * and entry lists and rebuilt by replaying Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
	[DebuggerDisplay("Count = {count}")]
	public class TimeTree<TEntry> : IEnumerable<KeyValuePair<GameDate, TEntry>>
	{
		#region Subtypes

		public delegate TEntry TimeTreeValueAggregator(TEntry total, TEntry newEntry);

		/// <summary>
		/// Walks nodes in date order and each node's entries in insertion order, and throws
		/// InvalidOperationException if the tree changed after the enumerator was created.
		/// </summary>
		public struct Enumerator : IEnumerator<KeyValuePair<GameDate, TEntry>>
		{
			private readonly TimeTree<TEntry> _tree;
			private readonly int _version;
			private int _nodeIndex;
			private int _entryIndex;

			public Enumerator(TimeTree<TEntry> tree, int version) : this()
			{
				_tree = tree;
				_version = version;
				_nodeIndex = 0;
				// Starting at -1 lets the first MoveNext land on entry 0 of node 0.
				_entryIndex = -1;
			}

			public KeyValuePair<GameDate, TEntry> Current { get; private set; }

			object IEnumerator.Current => Current;

			public bool MoveNext()
			{
				if (_version != _tree._version)
					throw new InvalidOperationException();

				if (_tree._nodes.Count == 0)
					return false;

				// Past the end of the current node's entries, it moves to the next node's first
				// entry, or finishes after the last node.
				if (++_entryIndex >= _tree._nodes[_nodeIndex].entries.Count)
				{
					if (++_nodeIndex >= _tree._nodes.Count)
						return false;

					_entryIndex = 0;
				}

				var node = _tree._nodes[_nodeIndex];
				var date = node.gameDate;
				var entry = node.entries[_entryIndex];

				Current = new KeyValuePair<GameDate, TEntry>(date, entry);
				return true;
			}

			public void Reset()
			{
				_nodeIndex = 0;
				_entryIndex = -1;
			}

			public void Dispose() { }
		}

		private struct TreeNode : IComparable<TreeNode>
		{
			public GameDate gameDate;
			public List<TEntry> entries;

			public int CompareTo(TreeNode other) => gameDate.CompareTo(other.gameDate);
		}

		#endregion

		#region Constants

		/// <summary>
		/// Number of lists added to the pool each time it is grown.
		/// </summary>
		private const int PREALLOCATED_COLLECTION_AMOUNT = 100;
		private const int ENTRY_COLLECTION_CAPACITY = 10;

		#endregion

		#region Fields

		private readonly List<TreeNode> _nodes = new List<TreeNode>();
		/// <summary>
		/// Pool of per-date entry lists: new lists start with capacity 10, the second callback
		/// clears a list, and the third grows the pool by 100 lists when told it was empty.
		/// </summary>
		private ObjectPool<List<TEntry>> _listPool;
		private int _version;
		[SavegameSerialized] protected List<GameDate> _gameDatesSerialized;
		[SavegameSerialized] protected List<TEntry> _entriesSerialized;

		#endregion

		#region Constructors

		public TimeTree(TimeTreeValueAggregator aggregator) : this() => this.aggregator = aggregator;

		public TimeTree()
		{
			_listPool = new ObjectPool<List<TEntry>>(
				() => new List<TEntry>(ENTRY_COLLECTION_CAPACITY),
				l => l.Clear(),
				(l, poolWasEmpty) =>
				{
					if (poolWasEmpty)
						GrowPool();
				});

			GrowPool();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Counts stored entries, not dates; with an aggregator it equals the number of dates.
		/// </summary>
		public int count { get; private set; }

		public GameDate startingDate => _nodes.Count <= 0 ? GameDate.MIN_DATE : _nodes[0].gameDate;

		public GameDate endDate => _nodes.Count <= 0 ? GameDate.MIN_DATE : _nodes[_nodes.Count - 1].gameDate;

		public TimeTreeValueAggregator aggregator { get; }

		#endregion

		#region Public Methods

		public void Add(GameDate gameDate, TEntry entry)
		{
			var treeNode = new TreeNode { gameDate = gameDate };
			// A negative result is the complement of the insertion point, which keeps _nodes
			// sorted; a new date takes a list from the pool.
			int index = _nodes.BinarySearch(treeNode);
			if (index < 0)
			{
				treeNode.entries = _listPool.Get();
				index = ~index;
				_nodes.Insert(index, treeNode);
			}

			var node = _nodes[index];
			var list = node.entries;

			// With an aggregator, the single entry at index 0 is replaced by aggregator(old, new),
			// and count stays the same.
			if (aggregator != null && list.Count > 0)
				list[0] = aggregator(list[0], entry);
			else
			{
				list.Add(entry);
				count++;
			}

			_version++;
		}

		public void RemoveRange(GameDate fromDate, GameDate toDate)
		{
			GetFromToIndices(fromDate, toDate, out var from, out var to);

			// Iterates from the end so RemoveAt does not shift indices still to be visited; each
			// node's list goes back to the pool.
			for (int i = to; i >= from; i--)
			{
				var list = _nodes[i].entries;
				count -= list.Count;
				_listPool.Return(list);
				_nodes.RemoveAt(i);
			}

			_version++;
		}

		public void Clear()
		{
			for (int i = 0; i < _nodes.Count; i++)
				_listPool.Return(_nodes[i].entries);

			_nodes.Clear();
			count = 0;
			_version++;
		}

		public List<TEntry> GetInRange(GameDate fromDate, GameDate toDate, List<TEntry> preAlloc = null)
		{
			ListPool<TEntry>.GetIfNull(ref preAlloc);

			GetFromToIndices(fromDate, toDate, out var from, out var to);
			// Example: with dates d1, d3 and d5, the range d2..d4 gives from 1 and to 1, so only
			// d3's entries are copied. If no date lies in range, to is below from and nothing is
			// added. Entries are appended to preAlloc without clearing it first.
			for (int i = from; i <= to; i++)
			{
				var list = _nodes[i].entries;
				for (int j = 0; j < list.Count; j++)
					preAlloc.Add(list[j]);
			}

			return preAlloc;
		}

		public List<TEntry> GetAll(List<TEntry> preAlloc = null)
		{
			// An empty tree gives MIN_DATE for both bounds, which resolves to from 0 and to -1, so
			// nothing is added.
			return GetInRange(startingDate, endDate, preAlloc);
		}

		public Enumerator GetEnumerator() => new Enumerator(this, _version);
		IEnumerator<KeyValuePair<GameDate, TEntry>> IEnumerable<KeyValuePair<GameDate, TEntry>>.GetEnumerator() => GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		#endregion

		#region Private Methods

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void GetFromToIndices(GameDate fromDate, GameDate toDate, out int fromIndex, out int toIndex)
		{
			var from = new TreeNode { gameDate = fromDate };
			var to = new TreeNode { gameDate = toDate };
			// fromIndex becomes the first node on or after fromDate, and toIndex the last node on
			// or before toDate.
			fromIndex = _nodes.BinarySearch(from);
			if (fromIndex < 0) fromIndex = ~fromIndex;

			toIndex = _nodes.BinarySearch(to);
			if (toIndex < 0) toIndex = ~toIndex - 1;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void GrowPool()
		{
			_listPool.Prewarm(PREALLOCATED_COLLECTION_AMOUNT);
		}

		#endregion

		#region Savegame
		public void OnSavegameSerialize()
		{
			_gameDatesSerialized = new List<GameDate>(_nodes.Count);
			// Capacity is the node count; with several entries per date, the lists grow past it.
			_entriesSerialized = new List<TEntry>(_nodes.Count);

			foreach (var node in _nodes)
			{
				var date = node.gameDate;
				foreach (var entry in node.entries)
				{
					_gameDatesSerialized.Add(date);
					_entriesSerialized.Add(entry);
				}
			}
		}

		public void OnSavegameDeserialize()
		{
			for (int i = 0; i < _gameDatesSerialized.Count; i++)
			{
				GameDate date = _gameDatesSerialized[i];
				TEntry entry = _entriesSerialized[i];
				// Replaying Add rebuilds the nodes, pooled lists and count, and bumps the version.
				Add(date, entry);
			}

			// The flat lists are released once the tree is rebuilt.
			_gameDatesSerialized = null;
			_entriesSerialized = null;
		}
		#endregion
	}
}
