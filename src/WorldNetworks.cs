using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// The world's networks by name; each NetworkManager registers itself on Awake.
	/// </summary>
	public class WorldNetworks : WorldComponent
	{
		private readonly Dictionary<string, NetworkManager> _networks = new Dictionary<string, NetworkManager>();

		public void Register(string networkName, NetworkManager network)
		{
			_networks[networkName] = network;
		}

		/// <summary>
		/// Null for a name that no network registered.
		/// </summary>
		public NetworkManager GetNetwork(string networkName)
		{
			return networkName != null && _networks.TryGetValue(networkName, out var network) ? network : null;
		}
	}
}
