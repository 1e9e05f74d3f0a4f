/*
 * Answers whether the agent is interested in a given Region.
 */
namespace ProjectAutomata
{
	public interface IExpansionAgent
	{
		bool IsInterestedIntoRegion(Region region);
	}
}
