/*
 * Farm uses DisconnectedGathererHub behaviour unchanged and declares nothing of its own.
 */
namespace ProjectAutomata
{
	public class Farm : DisconnectedGathererHub
	{
	}
}
