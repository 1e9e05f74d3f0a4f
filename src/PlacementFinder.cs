/*
 * Support for searching building placements. Placement carries a candidate's tile, rotation,
 * pooled paths and score, and PlacementContext says who builds, where, and what paths must reach.
 * A PlacementFinder subclass generates candidates and passes each to TryEnqueueResult. That method
 * validates the candidate, scores the site, finds paths, scores them and combines the two. Scores
 * at or above the threshold are queued at once; weaker ones wait until FlushLowScoreResults queues
 * them best first. A consumer polls HasResult and TryGetResult, which re-validates the head, drops
 * the rest and stops the search. Locks on the queue and on the state guard data shared with
 * callers on other threads.
 */
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

using UnityEngine;

namespace ProjectAutomata
{
    public class Placement
    {
        public int index { get; set; }

        public int tile { get; set; }

        public Direction rotation { get; set; }

        public List<Path> paths { get; } = new List<Path>();

        public float score { get; set; }

        /// <summary>
        /// Hands every path back to the pathfinding pool, so the placement's paths must not be used
        /// after this.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0, count = paths.Count; i < count; i++)
            {
                Path path = paths[i];
                Pathfinding.pathPool.Return(path);
            }

            paths.Clear();
        }
    }


    public class PlacementContext
    {
        public IActor owner { get; set; }

        public RegionZone zone { get; set; }

        public IPlacementArea placementArea { get; set; }

        public Warehouse warehouse { get; set; }

        public Building hub { get; set; }

        public PlacementConnectionTargetType connectionsTargetType { get; set; }
        public int connectionsTarget { get; set; }

        public PlacementContext()
        {
            // TILE target; paired with a negative connectionsTarget this asks for no connecting
            // paths at all.
            connectionsTargetType = PlacementConnectionTargetType.TILE;
        }

    }

    public abstract class PlacementFinder : ScriptableObject, IPlacementFinder
    {
        public PlacementValidator validator;
        public PlacementEvaluator evaluator;

        public IActor actor { get; private set; }

        public PlacementFinderState state
        {
            get
            {
                lock (_stateLock)
                {
                    return _state;
                }
            }
            protected set
            {
                lock (_stateLock)
                {
                    _state = value;
                }
            }
        }


        [Range(0, 1)]
        public float evaluationThreshold = 0.9f;

        private PlacementValidator _validatorInstance;
        private PlacementEvaluator _evaluatorInstance;

        /// <summary>
        /// Also serves as the lock object for itself.
        /// </summary>
        private Queue<Placement> _results = new Queue<Placement>();
        /// <summary>
        /// Candidates under the threshold, held until FlushLowScoreResults queues or disposes them.
        /// </summary>
        private List<Placement> _lowScoreResults = new List<Placement>();
        private PlacementFinderState _state;

        private readonly object _stateLock = new object();

        /// <summary>
        /// Must run before searching. It clones the validator and evaluator assets, so the
        /// pathfinder and connection buffer stay on this finder's copies and not on the shared
        /// assets.
        /// </summary>
        public void Initialize(IActor actor, IAiPlayerPathfinder pathfinder)
        {
            this.actor = actor;

            _validatorInstance = Instantiate(validator);
            _validatorInstance.Initialize(pathfinder);
            _evaluatorInstance = Instantiate(evaluator);
        }

        /// <summary>
        /// Only a searching finder moves to STOPPING; any other state is left unchanged.
        /// </summary>
        public void Stop()
        {
            lock (_stateLock)
            {
                if (_state == PlacementFinderState.SEARCHING)
                    _state = PlacementFinderState.STOPPING;
            }
        }

        public bool HasResult()
        {
            lock (_results)
            {
                return _results.Count > 0;
            }
        }

        public abstract void FindPlacement(Building prefab, PlacementContext context, List<IPlacementFinderDecorator> decorators = null);

        /// <summary>
        /// The head is re-validated with freshly computed affected tiles. If it fails, it is
        /// disposed and false is returned, leaving the other queued results for the next call.
        /// </summary>
        public bool TryGetResult(Building prefab, PlacementContext context, out Placement placement)
        {
            placement = null;

            lock (_results)
            {
                if (_results.Count == 0)
                    return false;

                placement = _results.Dequeue();
                if (!ValidatePlacement(placement, prefab, context))
                {
                    placement.Dispose();
                    return false;
                }

                // On success the remaining candidates are disposed and the search is stopped.
                // Candidates arriving afterwards are then disposed in EnqueueResult instead of
                // queued.
                foreach (Placement p in _results)
                    p.Dispose();

                _results.Clear();

                Stop();
            }

            return true;
        }

        /// <summary>
        /// True once the candidate sits in either list; false means it was neither queued nor held
        /// here.
        /// </summary>
        protected bool TryEnqueueResult(Placement placement, Building prefab, PlacementContext context, List<int> affectedTiles)
        {
            if (!ValidatePlacement(placement, prefab, context, affectedTiles))
                return false;

            _evaluatorInstance.EvaluatePlacement(placement, actor, prefab, context, affectedTiles, out PlacementEvaluation placementEvaluation);

            if (placementEvaluation.discard)
                return false;

            if (!FindPathsForPlacement(placement, prefab, context, affectedTiles))
                return false;

            _evaluatorInstance.EvaluatePaths(placement, actor, prefab, context, affectedTiles, out PlacementEvaluation pathsEvaluation);

            if (pathsEvaluation.discard)
                return false;

            _evaluatorInstance.CombineEvaluations(prefab, placementEvaluation, pathsEvaluation, out PlacementEvaluation combinedEvaluation);

            placement.score = combinedEvaluation.score;

            // With threshold 0.9, a score of 0.85 waits in the low-score list while 0.95 is queued
            // immediately.
            if (placement.score < evaluationThreshold)
                _lowScoreResults.Add(placement);
            else
                EnqueueResult(placement);

            return true;
        }

        protected void FlushLowScoreResults()
        {
            // Locks are taken in the same order as in EnqueueResult, queue first and then state,
            // so the two cannot wait on each other.
            lock (_results)
            {
                lock (_stateLock)
                {
                    int count = _lowScoreResults.Count;
                    // If the search was stopped meanwhile, held candidates are disposed instead of
                    // queued.
                    if (_state == PlacementFinderState.SEARCHING)
                    {
                        _lowScoreResults.Sort((x, y) =>
                        {
                            // Descending score with ascending index for ties. Scores 0.6 at index
                            // 3, 0.8 at index 5 and 0.6 at index 1 are queued as indices 5, 1, 3.
                            int scoreDiff = y.score.CompareTo(x.score);
                            if (scoreDiff != 0)
                                return scoreDiff;

                            return x.index.CompareTo(y.index);
                        });
                        for (int i = 0; i < count; i++)
                        {
                            Placement placement = _lowScoreResults[i];
                            EnqueueResult(placement);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < count; i++)
                        {
                            Placement placement = _lowScoreResults[i];
                            Dispose(placement);
                        }
                    }

                    _lowScoreResults.Clear();
                }
            }
        }

        private void EnqueueResult(Placement placement)
        {
            lock (_results)
            {
                // A candidate arriving after the search left SEARCHING is disposed rather than
                // queued.
                if (state != PlacementFinderState.SEARCHING)
                {
                    Dispose(placement);
                    return;
                }

                _results.Enqueue(placement);
            }
        }

        protected bool ValidatePlacement(Placement placement, Building prefab, PlacementContext context,
                                         List<int> affectedTiles = null)
        {
            // A null list means this call owns a pooled tile list: it is fetched here and returned
            // afterwards, while a caller's list is left alone.
            bool isRootCall = affectedTiles == null;
            if (isRootCall)
                affectedTiles = GetAffectedTilesPooled(placement, prefab);

            bool isValid = _validatorInstance.ValidatePlacement(placement, prefab, context, affectedTiles);

            if (isRootCall)
                ListPool<int>.Return(affectedTiles);

            return isValid;
        }

        protected bool FindPathsForPlacement(Placement placement, Building prefab, PlacementContext context, List<int> affectedTiles)
        {
            return _validatorInstance.FindPathsForPlacement(placement, prefab, context, affectedTiles);
        }

        private List<int> GetAffectedTilesPooled(Placement placement, Building prefab)
        {
            List<int> affectedTiles = ListPool<int>.Get();
            prefab.topology.GetAffectedTiles(placement.tile, placement.rotation, affectedTiles);
            return affectedTiles;
        }

        /// <summary>
        /// Subclasses decide how to release a placement; the finder calls this for each candidate
        /// it drops.
        /// </summary>
        public abstract void Dispose(Placement placement);
    }
}
