/*
 * Supplies air transport jobs to the generic dispatcher by taking them from the shared
 * AirTransportJob pool.
 */
namespace ProjectAutomata
{
    public class AirTransportJobVehicleDispatcher : TransportJobVehicleDispatcher<AirTransportJob>
    {
        protected override AirTransportJob CreateTransportJob()
        {
            return JobPool<AirTransportJob>.GetPooled();
        }
    }
}
