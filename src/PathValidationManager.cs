/*
 * Revalidates registered cached paths on thread pool workers, one slice of the list per cycle.
 * RegisterPath and DeregisterPath change the list on the main thread. Once the world is ready and
 * the timer runs out, LateUpdate copies up to maxValidationThreads times maxPathsPerThread paths,
 * starting from a rolling index, into a snapshot list. It splits the snapshot into contiguous
 * ranges and queues one ValidationWorker per range. Each worker stores ValidatePath's result in
 * isValid, and the last worker to finish sets the handle the next cycle waits on.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using System;

namespace ProjectAutomata {
    public class PathValidationManager : ManagerBehaviour<PathValidationManager>, ILateWorldReadyListener {
        // Not serialized
        private WaitCallback _validationThreadCallback;
        private List<ThreadState> _threadStates;

        private List<CachedPath> _cachedPaths = new List<CachedPath>();
        /// <summary>
        /// Mirrors _cachedPaths for fast duplicate checks; the two collections have to change
        /// together.
        /// </summary>
        private HashSet<CachedPath> _lookup = new HashSet<CachedPath>();
        private List<CachedPath> _cachedPathsForValidation = new List<CachedPath>();
        private ManualResetEvent _validationWaitHandle = new ManualResetEvent(true);
        private int _runningThreadCount;

        private int _validationStartIndex;

        public int maxValidationThreads = 4;
        public int maxPathsPerThread = 50;
        public float _validationInterval;
        public float _validationTime = 4.5f;
        private float _validationTimer;
        private bool _isWorldReady;

        private class ThreadState {
            public int startIndex;
            public int endIndex;
            public int threadId;
        }

        public void RegisterPath(CachedPath path) {
            if(_lookup.Contains(path)) {
                Debug.LogError("Trying to add the same path twice");
                return;
            }
            _lookup.Add(path);
            _cachedPaths.Add(path);
        }

        public void DeregisterPath(CachedPath path) {
            if(!_lookup.Contains(path)) {
                Debug.LogError("Trying to remove a path that was not registered");
                return;
            }
            _lookup.Remove(path);
            _cachedPaths.Remove(path);
        }

        private void LateUpdate() {
            _validationTimer -= Time.unscaledDeltaTime;
            if(!_isWorldReady || _validationTimer > 0.0f || _cachedPaths.Count == 0)
                return;

            var threadStateCount = _threadStates.Count;
            for(int i = threadStateCount; i < maxValidationThreads; i++) {
                _threadStates.Add(new ThreadState() {
                    endIndex = 0, startIndex = 0
                });   
            }

            // Sets the cycle length so a full pass takes about _validationTime seconds. With 4
            // threads, 50 paths each and 1000 paths, 200 / (1000 / 4.5) gives 0.9 s, which is five
            // cycles per pass. With 100 paths the result, 9 s, is capped at 4.5.
            _validationInterval = Mathf.Min(maxValidationThreads * maxPathsPerThread / (_cachedPaths.Count / _validationTime), _validationTime);
            _validationTimer = _validationInterval;

            // Check if previous validation cycle is already done
            _validationWaitHandle.WaitOne(1000);
            if(_runningThreadCount > 0) {
                Debug.LogError("Validation threads took too long or stalled");
                return;
            }
            
            _cachedPathsForValidation.Clear();
            // For example, 450 paths with start index 400 give min(200, 50) = 50 paths.
            var pathsForValidation = Mathf.Min(maxPathsPerThread * maxValidationThreads, _cachedPaths.Count - _validationStartIndex);
            // Removals can leave the start index at or past the end; it then wraps to 0 and this
            // cycle is skipped.
            if(pathsForValidation <= 0) {
                _validationStartIndex = 0;
                return;
            }

            // Prepare list of cached paths for this validation cycle (based on startIndex)
            for(int i = 0; i < pathsForValidation; i++) {
                if(_validationStartIndex + i >= _cachedPaths.Count)
                    break;
                
                _cachedPathsForValidation.Add(_cachedPaths[_validationStartIndex + i]);
            }

            if(_cachedPathsForValidation.Count == 0) {
                Debug.LogError("No paths for validation enqueued");
                return;
            }

            // Example: 130 paths at 50 per thread give CeilToInt(2.6) = 3 workers, each taking
            // CeilToInt(130 / 3) = 44, so the ranges are 0-44, 44-88 and 88-130.
            var numberOfRequiredThreads = Mathf.Min(Mathf.CeilToInt(_cachedPathsForValidation.Count / (float)maxPathsPerThread), maxValidationThreads);
            var pathsPerThread = Mathf.CeilToInt(_cachedPathsForValidation.Count / (float)numberOfRequiredThreads);

            _validationWaitHandle.Reset();
            int startIndex = 0;
            // Set to the full count before any work is queued, so an early finisher cannot reach
            // zero and set the handle while others are still being queued.
            _runningThreadCount = numberOfRequiredThreads;
            for(int idx = 0; idx < numberOfRequiredThreads; idx++) {
                _threadStates[idx].startIndex = startIndex;
                _threadStates[idx].endIndex = Mathf.Min(startIndex + pathsPerThread, _cachedPathsForValidation.Count);
                _threadStates[idx].threadId = idx;
                startIndex = _threadStates[idx].endIndex;
                if(ThreadPool.QueueUserWorkItem(_validationThreadCallback, _threadStates[idx])) {
                    // Advances by pathsPerThread for each queued worker; 450 paths, index 400 and
                    // one worker of 50 give (400 + 50) % 450 = 0.
                    _validationStartIndex = (_validationStartIndex + pathsPerThread) % _cachedPaths.Count;
                } else {
                    // Failed to queue work, decrement _runningThreadCount so thread doesn't stall on waithandle
                    Interlocked.Decrement(ref _runningThreadCount);
                }
            }
        }

        private void ValidationWorker(object state) {
            try {
                var validationState = (ThreadState)state;
                for(int i = validationState.startIndex; i < validationState.endIndex; i++) {
                    _cachedPathsForValidation[i].isValid = _cachedPathsForValidation[i].ValidatePath();
                }
            } catch(Exception) {
            } finally {
                // Only the worker that brings the count to zero signals the next cycle.
                if(Interlocked.Decrement(ref _runningThreadCount) == 0) {
                    _validationWaitHandle.Set();
                }
            }
        }

        private void Awake() {
            this._threadStates = new List<ThreadState>();
            this._validationThreadCallback = new WaitCallback(ValidationWorker);
        }

        // ILateWorldReadyListener
        public void OnLateWorldBecameReady(bool isLoadedFromSavegame) {
            this._isWorldReady = true;
        }
    }
}
