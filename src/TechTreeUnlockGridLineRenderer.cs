/*
 * Precomputes, for every tech tree in every category, line segments linking each unlock's cell to
 * the cells of the unlocks that require it, and shows the stored set for the tree the grid asks
 * for. BuildGraph makes one Node per unlock at its column and tier row and adds each dependant to
 * the node of every unlock it requires. InitializePositionsForTree then routes each link vertical,
 * horizontal, vertical, spreading parallel lines by _lineSpacing and lowering horizontal runs that
 * overlap others in the same row. Initialize must run before UpdatePositions gets a tree, or the
 * lookup throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class TechTreeUnlockGridLineRenderer : MonoBehaviour
    {
        [SerializeField] private GridLayoutGroup _grid;
        [SerializeField] private UILineRenderer _lineRenderer;
        /// <summary>
        /// Vertical distance from a cell centre at which lines start and end.
        /// </summary>
        [SerializeField] private float _lineOffsetFromCellCenter = 50f;
        /// <summary>
        /// Gap between parallel lines sharing a cell edge or a row.
        /// </summary>
        [SerializeField] private float _lineSpacing = 10f;

        private readonly Dictionary<TechTree, Vector2[]> _positions = new Dictionary<TechTree, Vector2[]>();

        public void Initialize()
        {
            var ttcs = GameData.instance.GetAssets<TechTreeCategory>();
            foreach (var ttc in ttcs)
            {
                foreach (var tree in ttc.trees)
                {
                    InitializePositionsForTree(tree);
                }
            }

            ListPool<TechTreeCategory>.Return(ttcs);
        }

        public void UpdatePositions(TechTree tree)
        {
            // A null or destroyed tree turns the renderer off.
            _lineRenderer.enabled = tree;
            if (tree)
            {
                _lineRenderer.positions = this._positions[tree];
            }
        }

        private class Interval
        {
            public Interval(int min, int max)
            {
                this.min = min;
                this.max = max;
            }

            public int min { get; }
            public int max { get; }
            public float y { get; set; }

            /// <summary>
            /// Bounds are exclusive, so runs that only touch share no span: [1,3] and [3,5] do not
            /// overlap.
            /// </summary>
            public bool Overlaps(Interval other)
            {
                return
                    (min > other.min && min < other.max) ||
                    (max > other.min && max < other.max) ||
                    (other.min > min && other.min < max) ||
                    (other.max > min && other.max < max);
            }
        }
        
        private class Node
        {
            public Node(int column, int row)
            {
                this.column = column;
                this.row = row;

                children = new List<Node>();
                leftChildren = new List<Node>();
                rightChildren = new List<Node>();
            }

            public int column {get;}
            public int row { get; }
            public List<Node> children { get; }
            public List<Node> leftChildren { get; }
            public List<Node> rightChildren { get; }

            /// <summary>
            /// Count lines already routed into this node from each side, so each new one enters a
            /// further _lineSpacing from centre.
            /// </summary>
            public int enteringFromLeftCount { get; set; }
            public int enteringFromRightCount { get; set; }

            public void AddChild(Node node)
            {
                children.Add(node);
                // When both children lie right of this node the farther sorts first; other pairs
                // sort by ascending column, so a node at column 2 with children at 0, 2, 4 and 5
                // orders them 0, 2, 5, 4.
                children.Sort((child, otherChild) =>
                {
                    if (child.column > column && otherChild.column > column) return otherChild.column - child.column;
                    return child.column - otherChild.column;
                });
                
                if (column != node.column)
                {
                    if (column > node.column)
                    {
                        leftChildren.Add(node);
                        // Both side lists put the nearest column first, so the nearest child gets
                        // the exit closest to the centre.
                        leftChildren.Sort((child, otherChild) => otherChild.column - child.column);
                    }
                    else
                    {
                        rightChildren.Add(node);
                        rightChildren.Sort((child, otherChild) => child.column - otherChild.column);
                    }
                }
            }
        }

        private void InitializePositionsForTree(TechTree tree)
        {
            var positions = new List<Vector2>();

            var graph = BuildGraph(tree);

            // for every row that we have a line going through, build an interval
            // this way we can test to see if two lines in the same row are overlapping,
            // and adjust one of them
            var intervalMap = new Dictionary<int, List<Interval>>();

            // Used to drop each horizontal run half a cell below the centre of the row it runs
            // through.
            var halfCellHeight = _grid.cellSize.y * 0.5f;
            ForEeachUnlock(tree, (column, row, unlock) =>
            {
                // node.children are the unlocks that list this unlock as required; the loop
                // variable named requirement is one of them.
                var node = graph[unlock];
                foreach (var requirement in node.children)
                {
                    var entranceOffset = 0f;
                    var exitOffset = 0f;
                    if (requirement.column != node.column)
                    {
                        if (requirement.column - node.column > 0)
                        {
                            // A child to the right is entered from its left: its first such line
                            // sits at -10 with spacing 10 and the second at -20, while this node
                            // exits right at +10 for its nearest right child and +20 for the next.
                            entranceOffset = -1 * (++requirement.enteringFromLeftCount) * this._lineSpacing;
                            exitOffset = (1 + node.rightChildren.IndexOf(requirement)) * this._lineSpacing;
                        }
                        else
                        {
                            // Mirror case for a child to the left: entry at +10, +20 and exit at
                            // -10, -20 by nearness.
                            entranceOffset = (++requirement.enteringFromRightCount) * this._lineSpacing;
                            exitOffset = -1 * (1 + node.leftChildren.IndexOf(requirement)) * this._lineSpacing;
                        }
                    }
                    
                    // Horizontal span of the link in columns; same-column links add a zero-width
                    // span that overlaps nothing.
                    var interval = new Interval(Mathf.Min(node.column, requirement.column),
                        Mathf.Max(node.column, requirement.column));

                    var intervals = intervalMap.GetSafe(node.row, null);
                    foreach (var other in intervals)
                    {
                        if (interval.Overlaps(other))
                        {
                            // Each overlapping run pushes this one a spacing lower: one overlap at
                            // y 0 gives -10, a further one at -10 gives -20.
                            interval.y = Mathf.Min(other.y - this._lineSpacing, interval.y);
                        }
                    }

                    intervals.Add(interval);

                    var p0 = new Vector2(requirement.column + 0.5f, requirement.row + 0.5f) * this._grid.cellSize;
                    var p1 = new Vector2(requirement.column + 0.5f, node.row + 0.5f) * this._grid.cellSize;
                    var p2 = new Vector2(node.column + 0.5f, node.row + 0.5f) * this._grid.cellSize;
                    var p3 = new Vector2(node.column + 0.5f, node.row + 0.5f) * this._grid.cellSize;

                    // negate Y so that first row is actually first
                    p0.y = p0.y * -1f;
                    p1.y = p1.y * -1f;
                    p2.y = p2.y * -1f;
                    p3.y = p3.y * -1f;

                    // The line starts above the child's centre, at its entrance offset.
                    p0 += new Vector2(entranceOffset, _lineOffsetFromCellCenter);
                    // p1 and p2 are the corners of the horizontal run, half a cell below this
                    // node's row centre plus the interval's y.
                    p1 += new Vector2(entranceOffset, interval.y - halfCellHeight);
                    p2 += new Vector2(exitOffset, interval.y - halfCellHeight);
                    // The line ends below this node's centre at its exit offset.
                    p3 += new Vector2(exitOffset, -1f * _lineOffsetFromCellCenter);

                    // Points are stored as consecutive pairs, one per segment, so each corner
                    // appears twice; same-column links need a single vertical segment.
                    if (requirement.column == node.column)
                    {
                        positions.Add(p0);
                        positions.Add(p3);
                    }
                    else
                    {
                        positions.Add(p0);
                        positions.Add(p1);
                            
                        positions.Add(p1);
                        positions.Add(p2);
                            
                        positions.Add(p2);
                        positions.Add(p3);
                    }
                }
            });

            // A tree listed in two categories is computed twice and keeps the last result.
            this._positions[tree] = positions.ToArray();
        }

        private Dictionary<TechTreeUnlock, Node> BuildGraph(TechTree tree)
        {
            var graph = new Dictionary<TechTreeUnlock, Node>();
            // All nodes are made before any link, so requirements resolve whatever order the
            // unlocks come in.
            ForEeachUnlock(tree, (column, row, unlock) => { graph[unlock] = new Node(column, row); });

            ForEeachUnlock(tree, (column, row, unlock) =>
            {
                var node = graph[unlock];
                foreach (var requiredUnlock in unlock.requiredUnlocks)
                {
                    if (requiredUnlock == null)
                    {
                        Debug.LogError($"Unlock {unlock.name} has null requirement!");
                        continue;
                    }

                    // Requirements that are not in this tree are skipped, so no lines run to other
                    // trees.
                    if (!graph.ContainsKey(requiredUnlock))
                        continue;

                    // A requirement listed twice links the same dependant twice and produces two
                    // lines.
                    graph[requiredUnlock].AddChild(node);
                }
            });

            return graph;
        }

        private void ForEeachUnlock(TechTree tree, Action<int, int, TechTreeUnlock> action)
        {
            foreach (var unlock in tree.unlocks)
            {
                var column = unlock.GetColumnForTree(tree);
                // The unlock's tier is passed as the row, next to its column in this tree.
                action(column, unlock.tier, unlock);
            }
        }
    }
}
