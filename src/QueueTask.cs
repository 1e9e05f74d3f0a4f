/*
 * Enters the vehicle into a VehicleQueue as GOING_BACK_HOME and keeps running for as long as
 * vehicle.queue evaluates to true.
 */
namespace ProjectAutomata
{
    public class QueueTask : Task
    {
        private VehicleQueue _vehicleQueue;

        public QueueTask(VehicleQueue vehicleQueue)
        {
            Setup(vehicleQueue);
        }

        public QueueTask()
        {
        }

        public void Setup(VehicleQueue queue)
        {
            _vehicleQueue = queue;
        }

        protected override void StartTask()
        {
            // Without a queue nothing is enqueued, and how long the task runs depends only on
            // vehicle.queue.
            if(_vehicleQueue == null)
            {
                return;
            }
            _vehicleQueue.Queue(vehicle, VehicleQueueType.GOING_BACK_HOME);
        }

        protected override bool UpdateTask()
        {
            return vehicle.queue;
        }

        public override void LoadedFromSavegame()
        {
            // After a load, the task counts as started only if the vehicle is still queued with
            // this type; otherwise the next Update enqueues it again.
            _isStarted = vehicle.queue?.Contains(vehicle, VehicleQueueType.GOING_BACK_HOME) == true;
        }
    }
}
