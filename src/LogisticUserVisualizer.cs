/*
 * Draws connection lines from a logistic user to the other users in its network graph, looked up
 * by building prefab in the owner's logistic network.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class LogisticUserVisualizer : LogisticVisualizer
	{
		public LogisticNetworkUser user { get { return _user.Get(this); } }

		protected override System.Collections.Generic.IEnumerable<LogisticNetworkUser> connectedUsers
		{
			get
			{
				if (_graph == null) {
					return System.Linq.Enumerable.Empty<LogisticNetworkUser>();
				}
				return _graph.users;
			}
		}

		protected override bool IsConnected (LogisticNetworkUser otherUser)
		{
			return otherUser && _graph?.AreConnected(otherUser, this.user) == true;
		}

		protected override void Update ()
		{
			// The graph is looked up each frame until found; until then no users are listed and
			// none counts as connected.
			if (_graph == null) {
				this.building.buildingOwner.logisticNetwork.TryGetGraphForPrefab(this.building.prefab, out _graph);
			}

			base.Update ();
		}

		private NetworkGraph _graph;
		private LazyComponentRef<LogisticNetworkUser> _user;
	}
}
