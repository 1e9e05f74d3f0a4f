/*
 * Holds the outcome of one path search and lets other threads wait for it. Initialize stores start
 * and target, zeroes the cost, clears the ready and found flags, creates an unsignalled wait
 * handle and marks the path active. SearchFinished then fills tiles, cost and analysis data, runs
 * the post-process delegate, sets isReady and signals the handle, which releases WaitForReady.
 * Reset marks the path inactive and empties both lists, so a reused Path has to go through
 * Initialize again before it accepts results.
 */
using System.Threading;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameSpecialSerialized]
    public class Path {
        [SavegameSerialized]
        private int _start;
        [SavegameSerialized]
        private int _target;
        [SavegameSerialized]
        private int _cost = 0;
        [SavegameSerialized]
        private bool _isReady = false;
        [SavegameSerialized]
        private bool _wasFound = false;
        [SavegameSerialized]
        private List<int> _tiles;
        [SavegameSerialized]
        private List<Vector3> _pathPostProcessed;
        [SavegameSerialized]
        private bool _isActive = false;

        /// <summary>
        /// Not among the saved fields; each Initialize makes a new handle, and only SearchFinished
        /// sets it.
        /// </summary>
        private ManualResetEvent readyEvent;

        public int start { get { return _start; } private set { _start = value; } }
        public int target { get { return _target; } private set { _target = value; } }
        public int cost { get { return _cost; } private set { _cost = value; } }
        public bool isReady { get { return _isReady; } private set { _isReady = value; } }
        public bool wasFound { get { return _wasFound; } private set { _wasFound = value; } }
        public List<int> tiles { get { return _tiles; } private set { _tiles = value; } }
        public List<Vector3> pathPostProcessed { get { return _pathPostProcessed;} private set { _pathPostProcessed = value; } }
        public bool isActive {get {return _isActive;}}
        public PathfinderAnalysisFrame[] analysisData {get; private set;}
        public PathPostProcessDelegate postProcessDelegate {get; private set;}

        public Path() {
            tiles = new List<int>();
            pathPostProcessed = new List<Vector3>();
        }

        public void ForceInvalidation() {
            _wasFound = false;
        }

        public void Initialize(int start, int target, PathPostProcessDelegate postProcessDelegate) {
            this.start = start;
            this.target = target;
            this.cost = 0;

            this.isReady = false;
            this.wasFound = false;
            readyEvent = new ManualResetEvent(false);
            this.postProcessDelegate = postProcessDelegate;

            this._isActive = true;
        }

        public void SearchFinished(IEnumerable<int> path, int cost, PathfinderAnalysisFrame[] analysisData = null) {
            // Between Reset and the next Initialize, results are logged as an error and dropped,
            // and the path stays unready.
            if(!_isActive) {
                Debug.LogError("Trying to set data to an inactive path");
                return;
            }

            wasFound = (path != null);
            if(wasFound) {
                // Appends, so the list has to be empty beforehand, as Reset leaves it.
                tiles.AddRange(path);
            }
            this.cost = cost;
            this.analysisData = analysisData;

            // Runs even when no route was found, in which case it receives the tiles list
            // unchanged.
            if(postProcessDelegate != null) {
                postProcessDelegate(tiles, pathPostProcessed);
            }
            isReady = true;
            readyEvent.Set();
        }

        public void Reset() {
            _isActive = false;
            this.tiles.Clear();
            this.pathPostProcessed.Clear();
        }

        /// <summary>
        /// A timeout other than -1 is in milliseconds. The WaitOne result is dropped, so after
        /// returning the caller has to check isReady to tell a timeout from a finished search.
        /// </summary>
        public void WaitForReady(int timeout = -1) {
            if(timeout == -1)
                readyEvent.WaitOne();
            else
                readyEvent.WaitOne(timeout);
        }
    }
}
