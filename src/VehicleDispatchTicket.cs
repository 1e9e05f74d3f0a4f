/*
 * Tracks one dispatch request: jobs waiting to be dispatched, jobs underway, vehicles sent out,
 * and a count of deliveries still to make. EnqueueJob counts a delivery and queues a job.
 * DequeueJob hands out the oldest job and listens for its task completions; OnTaskCompleted counts
 * down on each drop-off and raises deliveriesCompleted when the count reaches zero. Cancel stops
 * queued jobs and sends vehicles home, Clear resets the ticket for reuse, and AfterSavegameLoad
 * rebuilds the unsaved job subscriptions from the vehicles' active jobs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    // Tickets are returned to the ticket pool by the dispatcher when:
    // - the ticket has been canceled.
    // - the ticket is done and all of its dispatched vehicles have returned.
    // The ticket must be considered invalid after it has been returned to the pool.
    [SavegameSpecialSerialized]
    public class VehicleDispatchTicket
    {
        public VehicleDispatchTicketState state
        {
            get => _state;
            set => _state = value;
        }

        public VehicleDispatcher dispatcher => _dispatcher;
        public List<Vehicle> dispatchedVehicles => _dispatchedVehicles;
        public int jobsQueued => _jobs.Count;
        public bool hasDeliveries => _deliveryCount > 0;

        public event Action<VehicleDispatchTicketHandle> deliveriesCompleted;

        [SavegameSerialized] private VehicleDispatchTicketState _state;
        [SavegameSerialized] private VehicleDispatcher _dispatcher;
        [SavegameSerialized] private List<Vehicle> _dispatchedVehicles = new List<Vehicle>();
        [SavegameSerialized] private List<Job> _jobs = new List<Job>();
        /// <summary>
        /// Not saved; rebuilt from the vehicles' active jobs in AfterSavegameLoad.
        /// </summary>
        private List<Job> _ongoingJobs = new List<Job>();
        [SavegameSerialized] private int _deliveryCount;
        /// <summary>
        /// Created once in the constructor and reused for every subscription and unsubscription on
        /// jobs' taskCompleted events.
        /// </summary>
        private System.Action<Job, Task> _onTaskCompletedDelegate;

        public VehicleDispatchTicket() {
            _onTaskCompletedDelegate = OnTaskCompleted;
        }

        public void InitializeTicket(VehicleDispatcher dispatcher)
        {
            _state = VehicleDispatchTicketState.NEW;
            _dispatcher = dispatcher;
        }

        public void Clear()
        {
            _state = VehicleDispatchTicketState.INVALID;
            _dispatcher = null;
            _dispatchedVehicles.Clear();
            _jobs.Clear();
            _ongoingJobs.Clear();
            _deliveryCount = 0;
            // Dropping all listeners keeps subscribers from an earlier use from hearing a reused
            // ticket.
            deliveriesCompleted = null;
        }

        public void EnqueueJob(Job job)
        {
            // Each queued job counts as one delivery; the count falls only when a DropoffTask
            // completes.
            ++_deliveryCount;
            _jobs.Add(job);
        }

        public Job DequeueJob()
        {
            if (_jobs.Count == 0)
            {
                return null;
            }

            // Jobs leave in the order they were queued.
            var job = _jobs[0];
            _jobs.RemoveAt(0);

            job.taskCompleted += _onTaskCompletedDelegate;
            _ongoingJobs.Add(job);
            return job;
        }

        private void OnTaskCompleted(Job job, Task task)
        {
            // remove if job finished
            if (job.tasks.Count == 0)
            {
                job.taskCompleted -= _onTaskCompletedDelegate;
                _ongoingJobs.Remove(job);
            }

            // invoke event for last successful delivery
            if (task is DropoffTask)
            {
                // With two queued jobs, each ending in one drop-off, the count goes 2 → 1 → 0 and
                // the event fires on the second drop-off only. The handle comes from the pooled
                // ticket manager for this instance.
                if (--_deliveryCount == 0)
                {
                    deliveriesCompleted?.Invoke(ManagerBehaviour<AdvancedPooledEntityManager<VehicleDispatchTicketHandle, VehicleDispatchTicket>>.instance.GetHandle(this));
                }
            }
        }

        public void RegisterVehicle(Vehicle vehicle)
        {
            _dispatchedVehicles.Add(vehicle);
        }

        public bool DeregisterVehicle(Vehicle vehicle)
        {
            return _dispatchedVehicles.Remove(vehicle);
        }

        public void Cancel()
        {
            _state = VehicleDispatchTicketState.CANCELED;

            foreach (var item in _jobs)
            {
                item.CancelJob();
            }
            // Queued jobs are canceled and dropped. Ongoing jobs only lose the handler, so their
            // later task completions no longer touch the count.
            _jobs.Clear();

            foreach (var item in _ongoingJobs)
            {
                item.taskCompleted -= _onTaskCompletedDelegate;
            }
            _ongoingJobs.Clear();

            foreach (var vehicle in _dispatchedVehicles)
            {
                // Null entries and vehicles already heading home are left alone; every other
                // vehicle gets a GoHomeJob.
                if (!(vehicle?.IsGoingHome() ?? false))
                {
                    vehicle?.ExecuteJob(new GoHomeJob());
                }
            }
        }

        public void AfterSavegameLoad()
        {
            // Destroyed vehicles are dropped, going backwards so removal does not skip entries.
            for (int i = _dispatchedVehicles.Count - 1; i >= 0; --i)
            {
                var vehicle = _dispatchedVehicles[i];
                if (vehicle)
                {
                    var job = vehicle.activeJob;
                    {
                        if (job != null)
                        {
                            job.taskCompleted += _onTaskCompletedDelegate;
                            _ongoingJobs.Add(job);
                        }
                    }
                }
                else
                {
                    _dispatchedVehicles.RemoveAt(i);
                }
            }
        }
    }
}
