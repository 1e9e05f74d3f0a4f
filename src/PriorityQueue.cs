/*
 * A binary min-heap whose values carry their own priority, heap index and enqueue stamp. Enqueue
 * appends a value, stamps it and bubbles it up. Dequeue takes the root, moves the last element
 * into its place and bubbles it down. Equal priorities are ordered by enqueue stamp, so they leave
 * in arrival order. Each swap rewrites both values' index fields, which is how UpdatePriority
 * finds a value's slot without searching. Enqueue, Dequeue and Clear bump a version that makes
 * open enumerators throw, and enumeration walks the array in heap order, not priority order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace ProjectAutomata {
    [Serializable]
    [DebuggerDisplay("Count = {Count}")]
    public class PriorityQueue<TValue, TPriority> : IEnumerable<TValue>
        where TValue : IPriorityQueueValue<TPriority> {
        /// <summary>
        /// Only the first _count slots form the heap; Dequeue and Clear leave later slots as they
        /// were.
        /// </summary>
        private TValue[] _elements;
        private readonly IComparer<TPriority> _comparer;
        private int _count;
        private int _version;
        /// <summary>
        /// Source of enqueue stamps for tie-breaking; Clear restarts it at 0.
        /// </summary>
        private int _numberOfValuesEverEnqueued = 0;

        private const int DefaultCapacity = 4;

        /// <summary>
        /// A capacity of 0 is allowed; the first Enqueue then grows the array to DefaultCapacity.
        /// </summary>
        public PriorityQueue(int capacity, IComparer<TPriority> comparer) {
            if(capacity < 0) {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }

            if(comparer == null) {
                throw new ArgumentNullException(nameof(comparer));
            }

            _comparer = comparer;
            _elements = new TValue[capacity];
        }

        public PriorityQueue(IComparer<TPriority> comparer)
            : this(DefaultCapacity, comparer) {
        }

        public PriorityQueue(int capacity)
            : this(capacity, Comparer<TPriority>.Default) {
        }

        public PriorityQueue()
            : this(DefaultCapacity, Comparer<TPriority>.Default) {
        }

        public struct Enumerator : IEnumerator<TValue> {
            private readonly PriorityQueue<TValue, TPriority> _priorityQueue;
            private readonly int _version;
            private int _index;
            private TValue _current;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal Enumerator(PriorityQueue<TValue, TPriority> priorityQueue) {
                this._priorityQueue = priorityQueue;
                // Captures the version so MoveNext and Reset throw once the queue has changed.
                this._version = _priorityQueue._version;
                this._index = 0;
                this._current = default(TValue);
            }

            public TValue Current {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get {
                    // Throws before the first MoveNext and after the end, where MoveNext leaves
                    // _index at _count + 1.
                    if(_index == 0 || _index > _priorityQueue._count) {
                        throw new InvalidOperationException();
                    }

                    return _current;
                }
            }

            object IEnumerator.Current {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get {
                    return Current;
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool MoveNext() {
                CheckVersionAndThrow();
                if(_index < _priorityQueue._count) {
                    _current = _priorityQueue._elements[_index++];
                    return true;
                }

                _index = _priorityQueue._count + 1;
                _current = default(TValue);
                return false;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Reset() {
                CheckVersionAndThrow();
                _index = 0;
                _current = default(TValue);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Dispose() {
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void CheckVersionAndThrow() {
                if(_version != _priorityQueue._version) {
                    throw new InvalidOperationException();
                }
            }
        }

        public IComparer<TPriority> Comparer {
            get {
                return _comparer;
            }
        }

        public int Capacity {
            get { return _elements.Length; }
        }

        public int Count {
            get { return _count; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Enqueue(TValue value) {
            if(_count == _elements.Length) {
                // Doubles when full, so 4 becomes 8 and then 16; an empty array jumps to 4.
                var capacity = _count > 0 ? _count << 1 : DefaultCapacity;
                Array.Resize(ref _elements, capacity);
            }

            var index = _count++;
            // The slot index is stored on the value before insertion so BubbleUp and Exchange can
            // track it.
            value.index = index;

            value.enqueueIndex = _numberOfValuesEverEnqueued++;
            _elements[index] = value;

            BubbleUp(ref value);

            _version++;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TValue Peek() {
            return _elements[0];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TValue Dequeue() {
            if(_count == 0) {
                throw new InvalidOperationException();
            }

            TValue value = _elements[0];

            // With one element left, --_count gives 0 and the root is moved onto itself;
            // BubbleDown stops at once because its first child index, 1, is not below 0.
            var lastValue = _elements[--_count];
            lastValue.index = 0;
            _elements[0] = lastValue;
            BubbleDown(ref lastValue);

            _version++;
            return value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdatePriority(TValue element) {
            // element.index has to still be the value's current slot; writing the value back keeps
            // a changed value in the array.
            _elements[element.index] = element;
            // The parent of slot 5 is (5 - 1) >> 1 = 2. The root is compared with itself, which
            // gives 0 and takes the BubbleDown branch.
            var parent = _elements[element.index > 0 ? (element.index - 1) >> 1 : 0];
            if(ComparePriority(element, parent) < 0) {
                BubbleUp(ref element);
            } else {
                BubbleDown(ref element);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear() {
            // Only the logical size resets; the array and its references are kept.
            _count = 0;
            _numberOfValuesEverEnqueued = 0;
            _version++;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(TValue value) {
            // Linear scan using default equality on the values, not on their priorities.
            EqualityComparer<TValue> comparer = EqualityComparer<TValue>.Default;
            for(int i = 0; i < _count; i++) {
                if(comparer.Equals(value, _elements[i])) {
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void BubbleUp(ref TValue element) {
            var index = element.index;
            while(true) {
                if(index == 0)
                    break;
                // The parent slot is (index - 1) / 2, so slot 6 has parent 2 and slot 1 has parent
                // 0.
                var parentIndex = (index - 1) >> 1;

                if(Compare(index, parentIndex) >= 0)
                    break;

                Exchange(index, parentIndex);
                index = parentIndex;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PriorityQueue<TValue, TPriority>.Enumerator GetEnumerator() {
            return new PriorityQueue<TValue, TPriority>.Enumerator(this);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator() {
            return GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void BubbleDown(ref TValue element) {
            var index = element.index;
            while(true) {
                // The children of slot i are 2i + 1 and 2i + 2, so slot 1 has children 3 and 4; a
                // slot with no first child is a leaf.
                var firstChild = (index << 1) + 1;
                if(firstChild >= _count)
                    break;

                var secondChild = firstChild + 1;
                // The second child is picked only when it exists and ranks strictly before the
                // first; otherwise the first child is used.
                var smallerChild = secondChild >= _count || Compare(secondChild, firstChild) >= 0 ? firstChild : secondChild;

                // Stops once the smaller child does not rank before the element, which keeps every
                // parent at or before its children.
                if(Compare(smallerChild, index) >= 0)
                    break;

                Exchange(index, smallerChild);
                index = smallerChild;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Exchange(int index, int otherIndex) {
            var value = _elements[index];
            var otherValue = _elements[otherIndex];

            // Both index fields are updated along with the move, so each value records its own
            // slot.
            value.index = otherIndex;
            otherValue.index = index;

            _elements[index] = otherValue;
            _elements[otherIndex] = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int Compare(TPriority priority, TPriority otherPriority) {
            return _comparer.Compare(priority, otherPriority);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int Compare(int index, int otherIndex) {
            TValue a = _elements[index];
            TValue b = _elements[otherIndex];
            return ComparePriority(a, b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int ComparePriority(TValue left, TValue right) {
            // Priority decides first, through the comparer passed to the constructor or the
            // default one.
            var compareInternal = Compare(left.priority, right.priority);
            if(compareInternal != 0) {
                return compareInternal;
            }

            // Ties go to the smaller stamp: two values with priority 5 and stamps 3 and 7 leave in
            // that order, 3 first.
            return left.enqueueIndex.CompareTo(right.enqueueIndex);
        }
    }
}
