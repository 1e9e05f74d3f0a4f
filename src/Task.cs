/*
 * Base class for one step of a vehicle job. Initialize binds the vehicle and the job and clears
 * the started flag. Update calls StartTask once, then UpdateTask on every call; when UpdateTask
 * returns false it calls EndTask and reports false. Because the default UpdateTask returns false,
 * a task that overrides only StartTask finishes within the same Update.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public abstract class Task
    {
        protected Vehicle vehicle;
        protected Job job;
        /// <summary>
        /// Subclasses set this in LoadedFromSavegame so that a start already done before saving is
        /// not repeated.
        /// </summary>
        protected bool _isStarted = false;

        protected Task()
        {
        }

        public bool Update()
        {
            if(!_isStarted)
            {
                StartTask();
                _isStarted = true;
            }

            if(!UpdateTask())
            {
                EndTask();
                return false;
            }
            return true;
        }

        public void Initialize(Vehicle vehicle, Job job)
        {
            this.vehicle = vehicle;
            this.job = job;
            this._isStarted = false;
        }

        protected virtual void StartTask()
        {
        }

        /// <summary>
        /// Return false to finish task.
        /// </summary>
        protected virtual bool UpdateTask()
        {
            return false;
        }

        protected virtual void EndTask()
        {
            // Clearing the flag lets the same instance start again when a job reuses it; overrides
            // must call this base method.
            _isStarted = false;
        }

        public virtual void LoadedFromSavegame()
        {

        }
    }
}
