/*
 * Supplies land transport jobs to the generic dispatcher by taking them from the shared
 * LandTransportJob pool.
 */
namespace ProjectAutomata
{
    public class LandTransportJobVehicleDispatcher : TransportJobVehicleDispatcher<LandTransportJob>
    {
        protected override LandTransportJob CreateTransportJob()
        {
            return JobPool<LandTransportJob>.GetPooled();
        }
    }
}
