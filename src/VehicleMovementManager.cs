/*
 * Advances every vehicle's mover each frame, once the world is ready. Each mover's SyncUpdate runs
 * on the main thread, and ParallelFixedUpdate is spread over thread-pool workers in contiguous
 * chunks. _parallelUpdateWaitHandle is reset when a pass starts and set by whichever worker
 * finishes last, found through an interlocked countdown. WaitParallelUpdate lets other code block
 * until that point.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata
{
    public class VehicleMovementManager : ManagerBehaviour<VehicleMovementManager>, ILateWorldReadyListener
    {
        public int desiredVehiclesPerThread = 25;
        public int maxThreadCount = 8;

        [HideInInspector]
        public float deltaTime;

        /// <summary>
        /// Starts signalled, so the first Update and WaitParallelUpdate do not block.
        /// </summary>
        private ManualResetEvent _parallelUpdateWaitHandle = new ManualResetEvent(true);
        private List<IMover> _movers = new List<IMover>();

        [Header("Debug")]
        [SerializeField]
        private int moverAmount;
        [SerializeField]
        private int movingMoverAmount;

        private UpdateThreadState[] _threadStates;
        private WaitCallback _updateThreadCallback;
        private int _vehiclesPerThread;
        private int _runningThreadCount;

        private bool _wordReady;

        public void WaitParallelUpdate()
        {
            _parallelUpdateWaitHandle.WaitOne();
        }

        public void Update()
        {
            if (!_wordReady)
            {
                return;
            }

            // Waits at most one second for the previous pass; on timeout it logs and carries on.
            if (!_parallelUpdateWaitHandle.WaitOne(1000))
            {
                Debug.LogError("Parallel update timeout!");
            }

            var vehicles = ManagerBehaviour<VehicleManager>.instance.vehicles;
            moverAmount = vehicles.Count;
            if (moverAmount == 0)
            {
                // With no vehicles the handle is never reset, so waiters pass straight through.
                return;
            }

            _parallelUpdateWaitHandle.Reset();
            foreach (var vehicle in vehicles)
            {
                var mover = vehicle.mover;
                mover.SyncUpdate();
                _movers.Add(mover);
            }
            deltaTime = Time.deltaTime;

            movingMoverAmount = 0;

            // Example: 60 movers give min(ceil(2.4), 8) = 3 threads of 20 each. 300 movers give 8
            // threads of 38, and the last thread takes the remaining 34.
            _runningThreadCount = Mathf.Min(Mathf.CeilToInt((float)_movers.Count / desiredVehiclesPerThread), maxThreadCount);
            _vehiclesPerThread = Mathf.CeilToInt((float)_movers.Count / _runningThreadCount);

            // grow lazily
            if (_threadStates == null || _threadStates.Length < maxThreadCount)
            {
                _threadStates = new UpdateThreadState[maxThreadCount];
                for (int i = 0; i < _threadStates.Length; i++)
                {
                    _threadStates[i] = new UpdateThreadState();
                }
            }

            // The count is set before any work is queued, so it can only reach zero after every
            // chunk has finished.
            for (int i = 0, end = _runningThreadCount; i < end; i++)
            {
                var state = _threadStates[i];
                state.threadNumber = i;

                // A chunk that could not be queued counts as finished, and if it was the last one
                // the pass is completed here.
                if (!ThreadPool.QueueUserWorkItem(_updateThreadCallback, state))
                {
                    if (Interlocked.Decrement(ref _runningThreadCount) == 0)
                    {
                        OnAllUpdatesFinished();
                    }
                }
            }
        }

        private void MoverUpdateWorker(object state)
        {
            var threadState = (UpdateThreadState)state;
            int threadId = threadState.threadNumber;
            try
            {
                // Each worker covers [threadId * _vehiclesPerThread, end), clamped to the list
                // size.
                int start = threadId * _vehiclesPerThread;
                int end = Mathf.Min(start + _vehiclesPerThread, _movers.Count);

                for (int i = start; i < end; i++)
                {
                    var mover = _movers[i];

                    mover.ParallelFixedUpdate();
                }
            }
            finally
            {
                // Sits in finally so that a throwing mover still counts down and the handle is
                // always set.
                if (Interlocked.Decrement(ref _runningThreadCount) == 0)
                {
                    OnAllUpdatesFinished();
                }
            }
        }

        private void OnAllUpdatesFinished()
        {
            // Runs on whichever thread finished last, and clears the list for the next frame's
            // pass.
            _movers.Clear();
            _parallelUpdateWaitHandle.Set();
        }

        private void Awake()
        {
            // The delegate is cached once so queueing work does not create a new one each frame.
            _updateThreadCallback = MoverUpdateWorker;
        }

        private void LateUpdate()
        {
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            _wordReady = true;
        }

        private class UpdateThreadState
        {
            public int threadNumber;
        }
    }
}
