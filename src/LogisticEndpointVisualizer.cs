/*
 * Draws connection lines from a logistic endpoint to the users it lists, counting a user as
 * connected when its transport has a road path to this building's logistics.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class LogisticEndpointVisualizer : LogisticVisualizer
	{
		public LogisticNetworkEndpoint endpoint { get { return _endpoint.Get(this); } }

		protected override System.Collections.Generic.IEnumerable<LogisticNetworkUser> connectedUsers
		{
			get
			{
				return this.endpoint.connectedUsers;
			}
		}

		private LazyComponentRef<LogisticNetworkEndpoint> _endpoint;

		protected override bool IsConnected (LogisticNetworkUser user)
		{
			return user && user.transport.HasPath(this.logistics, ConnectivityNetworks.Road);
		}
	}
}
