/*
 * Sets a train's wagon count once at start; the cast throws if the vehicle is not a TrainVehicle.
 */
namespace ProjectAutomata
{
    public class TrainResizeTask : Task
    {
        private int wagonCount;

        public TrainResizeTask(int wagonCount)
        {
            this.wagonCount = wagonCount;
        }

        protected override void StartTask()
        {
            TrainVehicle trainVehicle = (TrainVehicle) vehicle;
            trainVehicle.SetWagonCount(wagonCount);
        }
    }
}
