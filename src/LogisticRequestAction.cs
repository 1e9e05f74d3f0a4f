/*
 * One planned logistic transfer: origin and destination endpoints with their network users, the
 * product and amount, and the travel distance.
 */
namespace ProjectAutomata
{
	public struct LogisticRequestAction
	{
		public LogisticNetworkEndpoint origin;

		public LogisticNetworkEndpoint destination;

		public LogisticNetworkUser originUser;

		public LogisticNetworkUser destinationUser;

		public ProductDefinition product;

		public int amount;

		public int travelDistance;
	}
}
