/*
 * Implements A* search and tools to inspect it. PathfinderBase.FindPath takes a Path from a pool
 * and runs the subclass search inline or on the thread pool, returning the Path at once.
 * AStarPathfinder seeds an open list with the start and repeatedly dequeues a node. ExpandNode
 * adds or improves that node's neighbours under the graph's read lock, until a node with zero
 * heuristic appears or a limit stops the search. Search nodes are keyed by a packed 64-bit index
 * that can record how a tile was entered. PathfinderAnalysisFrame stores per-step tile colours,
 * which PathfindingDebugUI replays as cubes and GenerateFrameImages renders into textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using OpenListMap = System.Collections.Generic.Dictionary<ulong, ProjectAutomata.AStarOpenListNode>;

namespace ProjectAutomata
{
    /// <summary>
    /// A* search node. nodeIndex derives from tileIndex, approachedFrom and indexingMethod, and
    /// cost is costHeuristic plus costPath. The Set methods recompute these; code that assigns
    /// fields directly must call RecalcNodeIndex and RecalcCost itself. owner is the node this one
    /// was reached from, and the start owns itself.
    /// </summary>
    public class AStarOpenListNode : IPriorityQueueValue<int>
    {
        public int tileIndex;
        public int approachedFrom = -1;
        public NodeIndexingMethod indexingMethod;
        public ulong nodeIndex;
        public int costHeuristic;
        public int costPath;
        public int cost;
        public AStarOpenListNode owner;

        public void SetTileIndex(int tileIndex)
        {
            this.tileIndex = tileIndex;
            RecalcNodeIndex();
        }

        public void SetApproachedFrom(int approachedFrom)
        {
            this.approachedFrom = approachedFrom;
            RecalcNodeIndex();
        }

        public void SetIndexingMethod(NodeIndexingMethod indexingMethod)
        {
            this.indexingMethod = indexingMethod;
            RecalcNodeIndex();
        }

        public void SetCostHeuristic(int costHeuristic)
        {
            this.costHeuristic = costHeuristic;
            RecalcCost();
        }

        public void SetCostPath(int costPath)
        {
            this.costPath = costPath;
            RecalcCost();
        }

        public void RecalcNodeIndex()
        {
            nodeIndex = AStarPathfinder.PackNodeIndex(tileIndex, approachedFrom, indexingMethod);
        }

        public void RecalcCost()
        {
            cost = costHeuristic + costPath;
        }

        public int index { get; set; }
        public int priority => cost;
        public int enqueueIndex { get; set; }
    }

    //A* pathfinding
    public sealed class AStarPathfinder : PathfinderBase
    {
        /// <summary>
        /// These static pools are shared by every AStarPathfinder. Nodes get no onReturn, but
        /// FindPath and ExpandNode assign all eight public fields after each Get, so no value from
        /// an earlier search is read.
        /// </summary>
        private static ObjectPool<AStarOpenListNode> openListNodePool = new ObjectPool<AStarOpenListNode>(
            constructor: () => new AStarOpenListNode());
        private static ObjectPool<HashSet<ulong>> ulongHashSetPool = new ObjectPool<HashSet<ulong>>(
            constructor: () => new HashSet<ulong>(), onReturn: hashSet => hashSet.Clear());

        public AStarPathfinder()
        {

        }

        /// <summary>
        /// Builds the key of a search node, with the tile in the low 32 bits. REGULAR gives one
        /// node per tile. APPROACH_TILE gives one per tile and predecessor, e.g. tile 5 entered
        /// from 4 gives (4 &lt;&lt; 32) | 5 = 17179869189. APPROACH_DIR gives one per tile and
        /// entry direction. An unlisted method returns 0.
        /// </summary>
        public static ulong PackNodeIndex(int tile, int approachedFrom, NodeIndexingMethod indexingMethod)
        {
            switch (indexingMethod)
            {
                case NodeIndexingMethod.APPROACH_DIR:
                {
                    var nodeIndex = (ulong)tile;
                    // The start has no predecessor and gets 255 as its direction, so tile 23 there
                    // gives (255 << 32) | 23 = 1095216660503.
                    var direction = approachedFrom == -1 ? 255 : Tile.GetDirection(approachedFrom, tile);
                    var dirVal = (ulong) (uint) direction;

                    dirVal <<= 32;
                    nodeIndex |= dirVal;

                    return nodeIndex;
                }
                case NodeIndexingMethod.APPROACH_TILE:
                {
                    var nodeIndex = (ulong) tile;
                    // An approachedFrom of -1 converts to all ones, so the high half becomes
                    // 0xFFFFFFFF, which unpacks back to -1.
                    var approachedFromLong = (ulong) approachedFrom;

                    approachedFromLong <<= 32;
                    nodeIndex |= approachedFromLong;

                    return nodeIndex;
                }
                case NodeIndexingMethod.REGULAR:
                {
                    return (ulong)tile;
                }
            }

            return 0ul;
        }

        /// <summary>
        /// Inverse of PackNodeIndex; under APPROACH_DIR the value returned in approachedFrom is the
        /// packed direction, not a tile. An unlisted method leaves both outputs at -1.
        /// </summary>
        public static void UnpackNodeIndex(ulong index, NodeIndexingMethod indexingMethod, 
            out int tile, out int approachedFrom)
        {
            tile = approachedFrom = -1;

            switch (indexingMethod)
            {
                //both are stored in 32-bits
                case NodeIndexingMethod.APPROACH_TILE:
                case NodeIndexingMethod.APPROACH_DIR:
                {
                    // Shifting left and then right by 32 clears the high half and leaves the tile,
                    // e.g. 17179869189 gives tile 5 and approachedFrom 4.
                    tile = (int)(index << 32 >> 32);
                    approachedFrom = (int)(index >> 32);

                    break;
                }
                case NodeIndexingMethod.REGULAR:
                {
                    //the entire 64-bit integer itself is the tile index
                    tile = (int) index;
                    approachedFrom = -1;

                    break;
                }
            }
        }

        /// <summary>
        /// Runs one A* search on the calling thread and reports through path.SearchFinished; every
        /// collection is taken from a pool and returned at the end. expandedSet is the closed set
        /// of node keys, openListMap finds open nodes by key so a cheaper route can update them,
        /// and expandedNodeSet keeps expanded node objects, which owner chains still reference.
        /// </summary>
        protected override void FindPath(Path path, IPathfinderGraph graph, PathfinderArguments arguments, 
            PathfinderAdditionalCostFunc additionalCostFunc)
        {
            var expandedSet = ulongHashSetPool.Get();
            var openList = PriorityQueuePool<AStarOpenListNode, int>.Get();
            var openListMap = DictionaryPool<ulong, AStarOpenListNode>.Get();
            var expandedNodeSet = ListPool<AStarOpenListNode>.Get();
            var analysisData = ListPool<PathfinderAnalysisFrame>.Get();
            var heuristics = arguments.heuristics;

            graph.GetCoordinates(path.start, out var intX, out var intY);
            graph.GetCoordinates(path.target, out var targetX, out var targetY);

            var openListNode = openListNodePool.Get();

            openListNode.approachedFrom = -1;
            openListNode.indexingMethod = arguments.indexingMethod;
            openListNode.tileIndex = path.start;
            openListNode.RecalcNodeIndex();
            // The start estimate runs from the start to the target; if it is zero, the start
            // itself counts as reached on the first dequeue.
            openListNode.costHeuristic = arguments.heuristics(intX, intY, targetX, targetY);
            openListNode.costPath = 0;
            openListNode.RecalcCost();
            // A self-owned node marks the start: ReconstructPath stops there, and ExpandNode gives
            // it direction 255 instead of a previous direction.
            openListNode.owner = openListNode;
            openListMap.Add(openListNode.nodeIndex, openListNode);
            openList.Enqueue(openListNode);

            // panic counts dequeued nodes; reaching arguments.panic ends the search as a failure
            // even if a path exists.
            var panic = 0;
            AStarOpenListNode foundGoalNode = null;

            try
            {
                //while the open list is not empty and we haven't found our target nor the path is inactive
                while (panic < arguments.panic && openList.Count > 0 && path.isActive)
                {
                    panic++;

                    //get first node in open list
                    var lowest = openList.Dequeue();

                    //remove from open list map
                    openListMap.Remove(lowest.nodeIndex);

                    if (lowest == null)
                    {
                        Debug.LogError("A* lowest cost algorithm broke down!");
                    }

                    // In analysis mode each step records a frame, painting closed tiles red, then
                    // open tiles blue, then the route to the dequeued node green, in that order.
                    if (arguments.analysis)
                    {
                        var frame = new PathfinderAnalysisFrame();

                        foreach (var index in expandedSet)
                        {
                            UnpackNodeIndex(index, arguments.indexingMethod, out var tile, out var approachedFrom);

                            frame.SetAnalysisColor(tile, Color.red);
                        }

                        foreach (var openListNodeX in openList)
                        {
                            frame.SetAnalysisColor(openListNodeX.tileIndex, Color.blue);
                        }

                        foreach (var tile in ReconstructPath(lowest))
                        {
                            frame.SetAnalysisColor(tile, Color.green);
                        }

                        analysisData.Add(frame);
                    }

                    //if we found the target then break the loop
                    if (lowest.costHeuristic == 0)
                    {
                        // The goal is recognised by a zero heuristic, not by comparing with
                        // path.target, so the heuristic must return 0 at the target and nowhere
                        // else a stop is wanted.
                        foundGoalNode = lowest;
                        break;
                    }

                    expandedSet.Add(lowest.nodeIndex);
                    expandedNodeSet.Add(lowest);

                    ExpandNode(lowest, graph, arguments, expandedSet, openList, openListMap, heuristics, targetX, 
                        targetY, additionalCostFunc);
                }
            }
            catch (Exception e)
            {
                //handling errors like this so that it doesn't destroy the entire system
                Debug.LogException(e);
            }

            // If the path was deactivated, no result is reported, but the pooled collections are
            // still returned below.
            if (path.isActive)
            {
                if (foundGoalNode == null)
                {
                    // Failure reports a null route and int.MinValue as its cost. ToArray copies
                    // the frames because the list itself goes back to ListPool below.
                    path.SearchFinished(null, int.MinValue, analysisData.ToArray());
                }
                else
                {
                    // ReconstructPath is an iterator, so the owner chain is walked only when the
                    // sequence is enumerated; Reverse gives start-first order unless reversedPath
                    // keeps the goal first.
                    var constructedPath = ReconstructPath(foundGoalNode);
                    //we reconstruct path from the target to start

                    path.SearchFinished(arguments.reversedPath ? constructedPath : constructedPath.Reverse(),
                        foundGoalNode.costPath, analysisData.ToArray());
                }
            }

            //deallocate memory
            for (var i = 0; i < expandedNodeSet.Count; i++)
            {
                openListNodePool.Return(expandedNodeSet[i]);
            }

            while (openList.Count > 0)
            {
                openListNodePool.Return(openList.Dequeue());
            }

            ulongHashSetPool.Return(expandedSet);
            ListPool<AStarOpenListNode>.Return(expandedNodeSet);
            ListPool<PathfinderAnalysisFrame>.Return(analysisData);
            PriorityQueuePool<AStarOpenListNode, int>.Return(openList);
            DictionaryPool<ulong, AStarOpenListNode>.Return(openListMap);
        }

        /// <summary>
        /// Relaxes each connection of originNode's graph node. A neighbour is skipped if a turn or
        /// adjacency rule rejects it, its key is closed, or a cost function returns int.MaxValue.
        /// Otherwise it joins the open list, or its open entry improves when the new path cost is
        /// lower.
        /// </summary>
        private static void ExpandNode(AStarOpenListNode originNode, IPathfinderGraph graph, 
            PathfinderArguments arguments, HashSet<ulong> closedList, 
            PriorityQueue<AStarOpenListNode, int> openList, OpenListMap openListMap,
            PathfinderHeuristics heuristics, int targetX, int targetY,
            PathfinderAdditionalCostFunc additionalCostFunc)
        {
            var lockObject = graph.GetLockObject();

            // The read lock keeps UpdateGraphNode, which takes the write lock, from changing
            // connections and costs during the reads below; the finally releases it, also on the
            // early return.
            lockObject.EnterReadLock();

            try
            {
                var graphNode = graph.GetGraphNode(originNode.tileIndex);

                // A null node, such as an emptied slot or any tile of NullPathfinderGraph, has no
                // way out, so this tile is a dead end.
                if (graphNode == null || graphNode.connections.count == 0)
                {
                    //cannot expand from this node
                    return;
                }

                var curTileX = graphNode.x;
                var curTileY = graphNode.y;

                // Neighbour keys encode the tile being expanded from.
                var approachedFrom = originNode.tileIndex;
                // The tile before originNode's: the cost functions get it, so they can tell a turn.
                var previousTile = originNode.owner.tileIndex;

                //we do not need re-validation since we're inside read lock (no one can modify the graph now)
                graph.GetCoordinates(originNode.tileIndex, out var prevTileX, out var prevTileY);
                // These points give the step into originNode; for the start, owner is itself, so
                // both points coincide and 255 is used instead of a direction.
                graph.GetCoordinates(previousTile, out var prevPrevTileX, out var prevPrevTileY);

                var previousDirection = originNode == originNode.owner 
                    ? (Direction) 255
                    : (Direction) Tile.GetDirectionNonAdjacent(prevPrevTileX, prevPrevTileY, prevTileX, prevTileY);

                //iterate all the connections
                for (var i = 0; i < graphNode.connections.count; i++)
                {
                    //iterate based on the current settings
                    var j = arguments.reverseIteration ? graphNode.connections.count - i - 1 : i;
                    // connections[j] and costs[j] belong to the same edge; with reverseIteration
                    // and 4 connections, i = 0 reads j = 3.
                    var connectionTile = graphNode.connections[j];
                    var connectionCost = graphNode.costs[j];

                    graph.GetCoordinates(connectionTile, out var connectionTileX, out var connectionTileY);

                    // The key is built from originNode's tile.
                    var neighborNodeIndex = PackNodeIndex(connectionTile, approachedFrom, arguments.indexingMethod);

                    //if prohibited, check if it's turn/straight
                    if (arguments.prohibitNon45DegreeTurns)
                    {
                        // The step to the neighbour must continue straight or turn 45 degrees from
                        // the step into originNode; from the start, the previous direction is 255.
                        var nextDirection = (Direction) Tile.GetDirectionNonAdjacent(curTileX, curTileY, 
                            connectionTileX, connectionTileY);

                        //is it turn/straight?
                        if (!ConnectivityUtils.IsTurn45DegreeOrStraight(previousDirection, nextDirection))
                            continue;
                    }

                    //are non adjacent tiles disabled?
                    if (arguments.disableNonAdjacent)
                    {
                        // This is Chebyshev distance: (3,3) to (5,3) gives 2 and is skipped, while
                        // the diagonal (4,4) gives 1 and stays.
                        var distanceX = curTileX - connectionTileX;
                        var distanceY = curTileY - connectionTileY;

                        distanceX = (distanceX >= 0 ? distanceX : distanceX * -1);
                        distanceY = (distanceY >= 0 ? distanceY : distanceY * -1);

                        //is our neighbor non-adjacent?
                        if (distanceX > 1 || distanceY > 1)
                            continue;
                    }

                    //hashing at this lvl to save performance, we do not hash elsewhere
                    if (closedList.Contains(neighborNodeIndex))
                        continue;

                    //calculate path costs based on movement cost
                    var additionalCost = additionalCostFunc?.Invoke(graphNode.index, connectionTile, 
                                          previousTile, originNode) ?? 0;

                    // int.MaxValue from either cost function blocks the edge; any other value,
                    // including a negative one, is added to the graph's edge cost.
                    if (additionalCost == int.MaxValue)
                        continue;

                    var argumentsAdditionalCost = arguments.additionalCostFnc?.Invoke(graphNode.index, 
                                         connectionTile, previousTile, originNode) ?? 0;

                    if (argumentsAdditionalCost == int.MaxValue)
                        continue;

                    connectionCost += additionalCost + argumentsAdditionalCost;

                    // This is the neighbour's cost from the start, e.g. originNode at 10 plus an
                    // edge of 3 with 2 extra gives 15.
                    var newNodePathCost = connectionCost + originNode.costPath;

                    //is this node already visited?
                    if (openListMap.TryGetValue(neighborNodeIndex, out var neighborOpenListNode))
                    {
                        //this node is already visited before
                        //we check cost to see if we can optimally take this path...
                        if (newNodePathCost < neighborOpenListNode.costPath)
                        {
                            //if it's optimal then we update the node parent
                            neighborOpenListNode.SetCostPath(newNodePathCost);
                            // SetCostPath also recomputes cost, and UpdatePriority repositions the
                            // node under it; an equal cost keeps the existing owner.
                            neighborOpenListNode.owner = originNode;
                            openList.UpdatePriority(neighborOpenListNode);
                        }

                        //otherwise we don't do anything if this is not an optimal path to take
                    }
                    else
                    {
                        //this node hasn't been visited, so we add it as a new node
                        neighborOpenListNode = openListNodePool.Get();

                        // Every field is set before Enqueue so the queue sees the final cost, and
                        // the map key is recomputed from approachedFrom.
                        neighborOpenListNode.tileIndex = connectionTile;
                        neighborOpenListNode.indexingMethod = arguments.indexingMethod;
                        neighborOpenListNode.approachedFrom = approachedFrom;
                        neighborOpenListNode.RecalcNodeIndex();
                        neighborOpenListNode.costPath = newNodePathCost;
                        neighborOpenListNode.costHeuristic = 
                            heuristics(targetX, targetY, connectionTileX, connectionTileY);
                        neighborOpenListNode.owner = originNode;
                        neighborOpenListNode.RecalcCost();

                        openList.Enqueue(neighborOpenListNode);
                        openListMap.Add(neighborOpenListNode.nodeIndex, neighborOpenListNode);
                    }
                }
            }
            finally
            {
                lockObject.ExitReadLock();
            }
        }

        /// <summary>
        /// Follows owner links back to the self-owned start, goal first: for start 0 reached
        /// through 1 into goal 2, it yields 2, 1, 0.
        /// </summary>
        private static IEnumerable<int> ReconstructPath(AStarOpenListNode goalNode)
        {
            var node = goalNode;

            while (node != node.owner)
            {
                yield return node.tileIndex;

                node = node.owner;
            }

            yield return node.tileIndex;
        }
    }

    /// <summary>
    /// Colours of one search step, keyed by tile index.
    /// </summary>
    public class PathfinderAnalysisFrame
    {
        public Dictionary<int, Color> colorData = new Dictionary<int, Color>();

        /// <summary>
        /// Makes one texture per frame by colouring a white width × height canvas from the frame,
        /// then from postEmboss, which wins on shared tiles, and scaling it up through a render
        /// texture. Tile indices serve as pixel indices, so they must be below width * height, and
        /// SetPixels fills rows from the bottom. Width 20, height 10 and scale 10 give 200 × 100
        /// images.
        /// </summary>
        public static Texture2D[] GenerateFrameImages(PathfinderAnalysisFrame[] analysisFrames, 
            IPathfinderGraph graph, Dictionary<int, Color> postEmboss = null, int scale = 10)
        {
            var frameImages = new Texture2D[analysisFrames.Length];

            graph.GetGraphDimensions(out var width, out var height);

            var mainTexture = new Color[width * height];
            var postEmbossTexture = new Color[width * height];

            for (int i = 0; i < mainTexture.Length; i++)
            {
                mainTexture[i] = Color.white;
            }

            for (var i = 0; i < analysisFrames.Length; i++)
            {
                var analysisFrame = analysisFrames[i];
                var frameTexture = new Texture2D(width, height);
                var renderTexture = new RenderTexture(width * scale, height * scale, 0);
                var frameImage = new Texture2D(width * scale, height * scale);

                // The scratch canvas is reset to white for each frame, so one frame's colours
                // don't carry into the next.
                Array.Copy(mainTexture, postEmbossTexture, mainTexture.Length);

                foreach (var kv in analysisFrame.colorData)
                {
                    postEmbossTexture[kv.Key] = kv.Value;
                }

                if (postEmboss != null)
                {
                    foreach (var kv in postEmboss)
                    {
                        postEmbossTexture[kv.Key] = kv.Value;
                    }
                }

                frameTexture.SetPixels(postEmbossTexture);
                frameTexture.Apply(updateMipmaps: false, makeNoLongerReadable: false);
                // Point filtering keeps each tile a solid scale × scale block when Blit enlarges
                // it, instead of a blurred gradient.
                frameTexture.filterMode = FilterMode.Point;
                Graphics.Blit(frameTexture, renderTexture);

                RenderTexture.active = renderTexture;
                frameImage.ReadPixels(new Rect(0, 0, width * scale, height * scale), 0, 0);
                RenderTexture.active = null;

                frameImages[i] = frameImage;
            }

            return frameImages;
        }

        public void Reset()
        {
            colorData.Clear();
        }

        public void SetAnalysisColor(int tile, Color color)
        {
            colorData.SetSafe(tile, color);
        }
    }

    /// <summary>
    /// Pressing L while selecting picks the building under the mouse and lists its path queries. A
    /// chosen query is rerun with analysis so its frames can be stepped through or played back as
    /// coloured cubes.
    /// </summary>
    public class PathfindingDebugUI : MonoBehaviour
    {
        [Header("Debug")]
        public IPathfindingDebuggable debuggable;
        public PathQueryUI[] availableQueries;
        public PathQueryUI currentQuery;
        public PathfinderAnalysisFrame[] analysisData;
        private bool isSelecting;
        private int currentQueryFrame;
        private GameObject debugVisualizationRoot;

        [Serializable]
        public class PathQueryUI
        {
            public DebugPathQuery pathQuery;

            public string name => pathQuery.name;
        }

        public string selectedText => debuggable != null ? debuggable.ToString() : "NULL";

        public string pathQueryStateInfo
        {
            get
            {
                if (currentQuery == null)
                    return string.Empty;

                var result = "Query: " + currentQuery.name + " - " + "Frame " + currentQueryFrame;

                return result;
            }
        }

        public void Update()
        {
            // The query list is rebuilt from the debuggable every frame, not just when one is
            // picked.
            if (debuggable != null)
            {
                UpdateDebuggable();
            }

            if (isSelecting)
            {
                // L ends selection whether or not a suitable building is under the mouse; a
                // building without an IPathfindingDebuggable sets debuggable to null.
                if (Input.GetKeyDown(KeyCode.L))
                {
                    if (ManagerBehaviour<BuildingManager>.instance.HasBuilding(MousePos.tileIndex))
                    {
                        var building = ManagerBehaviour<BuildingManager>.instance.GetBuilding(MousePos.tileIndex);

                        if (building != null)
                        {
                            debuggable = building.GetComponent<IPathfindingDebuggable>();
                            currentQuery = null;

                            UpdateDebuggable();
                        }
                    }

                    isSelecting = false;
                }
            }
        }

        private void UpdateDebuggable()
        {
            if (debuggable == null)
                availableQueries = new PathQueryUI[0];
            else
                availableQueries = debuggable.GetPathQueries().Select(pq => new PathQueryUI()
                {
                    pathQuery = pq,
                }).ToArray();
        }

        public void StartSelecting()
        {
            isSelecting = true;
        }

        public void SelectQuery(PathQueryUI query)
        {
            currentQuery = query;
            // Starting at -1 makes the IncrementFrame call below show frame 0.
            currentQueryFrame = -1;

            var pathfinder = debuggable.GetPathfinderInstance();

            var args = pathfinder.standardArguments.Clone();
            args.options |= PathfinderOptions.ANALYSIS;
            var path = pathfinder.FindPath(query.pathQuery.start, query.pathQuery.end, args);

            // analysisData is read only after waiting, since a search can finish on the thread
            // pool after FindPath returns.
            path.WaitForReady(-1);

            analysisData = path.analysisData;

            IncrementFrame();
        }

        public void IncrementFrame()
        {
            currentQueryFrame++;

            if (currentQueryFrame >= analysisData.Length)
                currentQueryFrame--;

            UpdateAnalysisVisualization();
        }

        public void DecrementFrame()
        {
            currentQueryFrame--;

            if (currentQueryFrame < 0)
                currentQueryFrame = 0;

            UpdateAnalysisVisualization();
        }

        public void OnDisable()
        {
            if(debugVisualizationRoot != null)
                Destroy(debugVisualizationRoot);
        }

        public void Play()
        {
            StartCoroutine(PlayRoutine());
        }

        /// <summary>
        /// Shows each frame from the first, one per 0.1 s of real time, so playback continues while
        /// game time is paused or scaled.
        /// </summary>
        private System.Collections.IEnumerator PlayRoutine()
        {
            for (int i = 0; i < analysisData.Length; i++)
            {
                currentQueryFrame = i;

                UpdateAnalysisVisualization();

                yield return new WaitForSecondsRealtime(0.1f);
            }
        }

        private void UpdateAnalysisVisualization()
        {
            // Each call replaces the previous cubes: the old root is destroyed, and a new root
            // holds one cube per coloured tile.
            if(debugVisualizationRoot != null)
                Destroy(debugVisualizationRoot);

            debugVisualizationRoot = new GameObject("DebugVisualizationRoot");

            var data = analysisData[currentQueryFrame];

            foreach (var kv in data.colorData)
            {
                var GO = GameObject.CreatePrimitive(PrimitiveType.Cube);

                GO.transform.position = World.Pos(kv.Key);

                var block = new MaterialPropertyBlock();

                block.SetColor("_Color", kv.Value);
                GO.GetComponent<Renderer>().SetPropertyBlock(block);

                GO.transform.parent = debugVisualizationRoot.transform;
            }
        }
    }

    public abstract class PathfinderBase : IPathfinder {
        /// <summary>
        /// The Path is returned at once; with multithreaded set, the search runs later on the
        /// thread pool, so callers must wait before reading its result.
        /// </summary>
        public Path FindPath(int start, int target, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc) {
            var path = Pathfinding.pathPool.Get();
            path.Initialize(start, target, arguments.postProcessDelegate);
            if(arguments.multithreaded) {
                // The lambda captures path, graph, arguments and additionalCostFunc, so these must
                // stay usable until the background search ends.
                Utils.ThreadPoolQueue(
                    (state) => {
                        FindPath(path, graph, arguments, additionalCostFunc);
                    }, null
                );
            } else {
                FindPath(path, graph, arguments, additionalCostFunc);
            }
            return path;
        }

        protected abstract void FindPath(Path path, IPathfinderGraph graph, PathfinderArguments arguments, PathfinderAdditionalCostFunc additionalCostFunc);
    }
}
