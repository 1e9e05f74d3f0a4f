/*
 * Land version of the transport job, using the base behaviour unchanged.
 */
namespace ProjectAutomata
{
	public class LandTransportJob : TransportJob<LandTransportJob>
	{

	}
}
