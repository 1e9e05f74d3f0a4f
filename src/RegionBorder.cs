/*
 * Holds a border as an ordered chain of vertex indices and can grow by absorbing another chain
 * that shares an end vertex. The merge joins the shared vertex so that it appears only once in the
 * result, and enumeration follows the chain from first to last.
 */
using System.Collections;
using System.Collections.Generic;

namespace ProjectAutomata {
    [System.Serializable]
    public class RegionBorder : IEnumerable<int> {
        /// <summary>
        /// A linked list makes adding vertices at either end cheap, which both merge directions
        /// rely on.
        /// </summary>
        private readonly LinkedList<int> _vertices = new LinkedList<int> ();

        public RegionBorder() { }

        public RegionBorder(int from, int to) {
            _vertices.AddLast (from);
            _vertices.AddLast (to);
        }

        public RegionBorder(IEnumerable<int> vertices) {
            foreach (var v in vertices) {
                _vertices.AddLast (v);
            }
        }

        public IEnumerable<int> vertices {
            get { return _vertices; }
        }

        public int vertexCount {
            get { return _vertices.Count; }
        }

        /// <summary>
        /// The first and last properties need at least one vertex to be present.
        /// </summary>
        public int first {
            get { return _vertices.First.Value; }
        }

        public int last {
            get { return _vertices.Last.Value; }
        }

        /// <summary>
        /// Merges another border with this one, if possible.
        /// </summary>
        /// <returns>True if the borders were merged</returns>
        public bool MergeWith(RegionBorder otherBorder)
        {
            // Example: this border is [5,6] and the other is [3,4,5]. The shared 5 is dropped from
            // this border, and the other's vertices are then prepended, giving [3,4,5,6].
            if (first == otherBorder.last)
            {
                InsertBefore(otherBorder);
                return true;
            }
            
            if (last == otherBorder.first)
            {
                // Example: this border is [1,2] and the other is [2,3]. This border's final 2 is
                // removed, and appending the other gives [1,2,3].
                InsertAfter(otherBorder);
                return true;
            }

            return false;
        }

        public IEnumerator<int> GetEnumerator()
        {
            return _vertices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void InsertBefore(RegionBorder border)
        {
            // Assumes that we are merging with an existing border
            _vertices.RemoveFirst();
            // The other border is walked backwards while each vertex is added at the front, so its
            // original order is kept.
            for (var node = border._vertices.Last; node != null; node = node.Previous)
            {
                _vertices.AddFirst(node.Value);
            }
        }

        private void InsertAfter(RegionBorder border)
        {
            // Assumes that we are merging with an existing border
            _vertices.RemoveLast();
            foreach (var v in border._vertices)
            {
                _vertices.AddLast(v);
            }
        }
    }
}
