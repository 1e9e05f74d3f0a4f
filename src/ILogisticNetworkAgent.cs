/*
 * Actor component that coordinates one actor's logistic network graphs. Users register and
 * deregister, graphs are looked up per building prefab or per user in try form, and product
 * requests at endpoints are added, removed, listed and reordered by priority. Each request can be
 * asked for its predecessor and successor, and every priority change has a matching Can check.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ILogisticNetworkAgent : IActorComponent
	{
		List<NetworkGraph> graphs { get; }

		bool isReady { get; }

		void RegisterUser(LogisticNetworkUser user);

		void DeregisterUser(LogisticNetworkUser user);

		bool TryGetGraphForPrefab(Building prefab, out NetworkGraph graph);

		bool TryGetGraphForUser(LogisticNetworkUser user, out NetworkGraph graph);

		/// <summary>
		/// Returns the created LogisticRequest, the handle later passed to RemoveRequest, the
		/// priority methods and the successor and predecessor lookups.
		/// </summary>
		LogisticRequest AddRequest(LogisticNetworkEndpoint endpoint, ProductDefinition product, int amount);

		void RemoveRequest(LogisticRequest request);

		bool IsEndpointServingAnyRequest(LogisticNetworkEndpoint endpoint, ProductDefinition product);

		/// <summary>
		/// Both overloads take an optional list that defaults to null and return a list; the second
		/// narrows the result to one product.
		/// </summary>
		List<LogisticRequest> GetRequests(List<LogisticRequest> preAlloc = null);

		List<LogisticRequest> GetRequests(ProductDefinition product, List<LogisticRequest> preAlloc = null);

		/// <summary>
		/// Each priority move is paired with a Can check, so a caller can test whether the request
		/// can move before changing it.
		/// </summary>
		bool CanIncreaseRequestPriority(LogisticRequest request);

		void IncreaseRequestPriority(LogisticRequest request);

		bool CanDecreaseRequestPriority(LogisticRequest request);

		void DecreaseRequestPriority(LogisticRequest request);

		bool TryGetRequestSuccessor(LogisticRequest request, out LogisticRequest successor);

		bool TryGetRequestPredecessor(LogisticRequest request, out LogisticRequest predecessor);
	}
}
