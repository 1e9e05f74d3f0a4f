/*
 * Resolves the target to the live network that the network manager returns for the configured
 * network's name, ignores settlement and seed, and names the target by that network's name.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Targets/Network")]
	public class NetworkPrAndMarketingEventTargetType : PrAndMarketingEventTargetType
	{
		[GameDataObjectProperty(typeof(ConnectivityNetwork))]
		public ConnectivityNetwork network;

		public override object GetTargetObject(SettlementBase settlement, int seed)
		{
			return ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(this.network.networkName);
		}

		public override string GetTargetObjectName(object targetObject)
		{
			// The cast expects the object returned by GetTargetObject above.
			return ((ConnectivityNetwork)targetObject).networkName;
		}
	}
}
