/*
 * Decides through a swappable strategy whether a cached path needs rebuilding, and runs requested
 * rebuilds one at a time with a delay between starts. Start picks a filtering strategy when
 * _filterUpdatedTiles is set and a simple one otherwise. It also subscribes to tile update events,
 * and each event is passed to the strategy's RegisterChange with the current unscaled time.
 * Rebuild only enqueues a task and returns it with a null path. A later Update dequeues the task,
 * copies its arguments into a fresh object with MULTITHREADED added, and stores the returned Path
 * on the task.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class PathRebuildManager : ManagerBehaviour<PathRebuildManager> {
        /// <summary>
        /// Shared by Rebuild's caller and the manager; path stays null until Update starts the
        /// search.
        /// </summary>
        public class PathRecalcTask {
            public Path path;
            public PathfinderInstance pathfinder;
            public int start;
            public int target;
            public PathfinderArguments arguments;

            /// <summary>
            /// False while the task is queued, while its search is unfinished, and when no route
            /// was found.
            /// </summary>
            public bool success {
                get {
                    return path != null && path.isReady && path.wasFound;
                }
            }
        }

        // Serialized
        [SerializeField]
        private float _updatePersistance = 600.0f;
        [SerializeField]
        private GameObject _roadPrefab;
        [SerializeField]
        private float _tileUpdateDelay;
        [SerializeField]
        private bool _filterUpdatedTiles = true;
        /// <summary>
        /// Minimum seconds between starting two tasks, applied through _recalcTimer.
        /// </summary>
        [SerializeField]
        private float _recalcDelay;
        /// <summary>
        /// When true, a task starts only after the previous task's path is ready; when false, only
        /// the delay paces tasks.
        /// </summary>
        [SerializeField]
        private bool _waitForTask;
        
        // Not serialized
        private Queue<PathRecalcTask> _tasks = new Queue<PathRecalcTask>();
        private PathRecalcTask _currentTask;
        private float _recalcTimer;
        private IRoadRebuildUpdateStrategy _rebuild;
        /// <summary>
        /// Arguments object for the most recent task; each task gets a fresh one that its
        /// arguments are copied into rather than kept.
        /// </summary>
        private PathfinderArguments _argumentsCache;

        #region Unity Lifecycle methods
        private void Start() {
            if(_filterUpdatedTiles) {
                var tierModule = _roadPrefab.GetComponentInChildren<TierModule>();
                float movementCoefficient = tierModule != null ? tierModule.tiers[tierModule.tiers.Length - 1].movementCoefficient : 1.0f;
                _rebuild = new FilteringRoadRebuildUpdate(_tileUpdateDelay, _updatePersistance, movementCoefficient);
            } else {
                _rebuild = new SimpleRoadRebuildUpdate(_tileUpdateDelay);
            }

            _argumentsCache = new PathfinderArguments();

            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<TileUpdateEvent>(this, HandleTileUpdateEvent);
        }

        public override void OnDestroy() {
            if(ManagerBehaviour<EventDispatcher>.instance)
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<TileUpdateEvent>(this);
        }
        #endregion
        
        #region Event Handlers
        private void HandleTileUpdateEvent(TileUpdateEvent e) {
            _rebuild.RegisterChange(Time.unscaledTime, e.allTiles);
        }
        #endregion

        public bool NeedsRebuild(CachedPath cachedPath) {
            return _rebuild.NeedsRebuild(cachedPath);
        }

        /// <summary>
        /// A null arguments value is resolved to the pathfinder's standardArguments when the task
        /// starts, not now.
        /// </summary>
        public PathRecalcTask Rebuild(PathfinderInstance pathfinder, int start, int target, PathfinderArguments arguments) {
            PathRecalcTask task = new PathRecalcTask() {
                path = null,
                start = start,
                target = target,
                pathfinder = pathfinder,
                arguments = arguments
            };
            _tasks.Enqueue(task);
            return task;
        }

        public void Update() {
            // The timer keeps falling while the queue is empty, so after an idle spell a new task
            // starts on the next Update.
            _recalcTimer -= Time.unscaledDeltaTime;
            bool hasTaskFinished = (_currentTask == null || !_waitForTask || (_currentTask.path != null && _currentTask.path.isReady)); 
            if(_tasks.Count > 0) {
                // At most one task starts per Update. With _recalcDelay 0.5 and three tasks
                // queued, they start at about 0, 0.5 and 1.0 seconds.
                if(hasTaskFinished && _recalcTimer < 0.0f) {
                    _currentTask = _tasks.Dequeue();
                    var args = _currentTask.arguments ?? _currentTask.pathfinder.standardArguments;
                    // Each task gets its own copy, so a search still in the background keeps the
                    // values it started with.
                    _argumentsCache = new PathfinderArguments();
                    args.CopyTo(_argumentsCache);
                    // The flag is added to the copy only, so the task's own arguments and the
                    // standard arguments keep their options.
                    _argumentsCache.options = _argumentsCache.options | PathfinderOptions.MULTITHREADED;
                    _currentTask.path = _currentTask.pathfinder.FindPath(_currentTask.start, _currentTask.target, _argumentsCache);
                    _recalcTimer = _recalcDelay;
                }
            }
        }
    }
}
