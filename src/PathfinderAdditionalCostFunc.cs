/*
 * Extra integer cost for a step from one node to another, given the node it was approached from
 * and the open-list node.
 */
namespace ProjectAutomata
{
	public delegate int PathfinderAdditionalCostFunc(int from, int to, int approachedFrom, AStarOpenListNode node);
}
