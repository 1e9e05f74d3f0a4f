/*
 * A per-actor component that collects logistic requests (endpoint, product, amount, priority) and
 * periodically matches them with senders on network graphs, one graph per building prefab. When
 * the world is ready, it builds a graph for each building prefab that carries a
 * LogisticNetworkUser and clones the resolver. From then on, Update refreshes the shared path
 * cache and resolves requests at a fixed interval, product by product in ascending priority value.
 * The resolver's actions are turned into started tickets. _productRequestMapping is an index
 * derived from _requests and is rebuilt whenever a request is added, removed, reprioritized or
 * changes product.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class LogisticNetworkAgent : ActorComponent, ILogisticNetworkAgent, ILateWorldReadyListener
	{
		public static bool debugNetwork = false;

		public List<NetworkGraph> graphs { get; private set; } = new List<NetworkGraph>();

		public GameObject requestsGameObject { get; private set; }

		public RequestResolver resolver;

		/// <summary>
		/// In-game days between resolves, converted to real seconds through secondsPerDay. For
		/// example, 1 day at 60 seconds per day resolves every 60 seconds.
		/// </summary>
		public float daysToUpdate = 1.0f;

		public bool ignoreRequests;

		[SavegameSerialized]
		List<LogisticRequest> _requests = new List<LogisticRequest>();
		Dictionary<ProductDefinition, List<LogisticRequest>> _productRequestMapping = new Dictionary<ProductDefinition, List<LogisticRequest>>();
		Dictionary<Building, NetworkGraph> _graphsByPrefab = new Dictionary<Building, NetworkGraph>();
		List<LogisticNetworkUser> _possibleSenders = new List<LogisticNetworkUser>();
		List<LogisticNetworkUser> _connectedUsers = new List<LogisticNetworkUser>();
		List<LogisticRequestAction> _actions = new List<LogisticRequestAction>();
		List<LogisticNetworkEndpoint> _forbiddenEndpoints = new List<LogisticNetworkEndpoint>();
		LogisticTicketFactory _ticketFactory = new LogisticTicketFactory();

		float _realtimeUpdateDelay;

		PathCache _pathCache;

		[SavegameSerialized]
		int _nextRequestPriority = 0;

		public bool isReady { get; private set; } = false;

		private void Awake()
		{
			_pathCache = new PathCache(1.5f, 4.5f, null);
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			_realtimeUpdateDelay = daysToUpdate * ManagerBehaviour<TimeManager>.instance.secondsPerDay;
			isReady = true;

			InitializeGraphs();

			// The field is replaced by a clone, so the assigned resolver asset itself is never
			// initialized or changed.
			resolver = GameObject.Instantiate(resolver);
			resolver.Initialize(_pathCache);

			UpdateProductRequests();
		}

		void InitializeGraphs()
		{
			// Only prefabs with a LogisticNetworkUser get a graph; RegisterUser and DeregisterUser
			// ignore users of any other prefab.
			foreach (Building prefab in GameData.instance.GetAssetsRO(typeof(Building)))
			{
				LogisticNetworkUser networkUser = prefab.GetComponent<LogisticNetworkUser>();
				if (networkUser)
				{
					NetworkGraph graph = new NetworkGraph();
					graph.Initialize(prefab, _pathCache, ignoreRequests);
					graphs.Add(graph);
					_graphsByPrefab[prefab] = graph;
				}
			}
		}

		public void RegisterUser(LogisticNetworkUser user)
		{
			if (TryGetGraphForUser(user, out NetworkGraph graph))
			{
				graph.RegisterUser(user);
			}
		}

		public void DeregisterUser(LogisticNetworkUser user)
		{
			if (TryGetGraphForUser(user, out NetworkGraph graph))
			{
				graph.DeregisterUser(user);
			}
		}

		public bool TryGetGraphForPrefab(Building prefab, out NetworkGraph graph)
		{
			return _graphsByPrefab.TryGetValue(prefab, out graph);
		}

		public bool TryGetGraphForUser(LogisticNetworkUser user, out NetworkGraph graph)
		{
			return TryGetGraphForPrefab(user.building.prefab, out graph);
		}

		public LogisticRequest AddRequest(LogisticNetworkEndpoint endpoint, ProductDefinition product, int amount)
		{
			LogisticRequest request = ManagerBehaviour<PooledEntityManager<LogisticRequest>>.instance.GetEntity();
			// Post-increment: the first request gets 0 and the next gets 1, so newer requests sort
			// later.
			request.Initialize(endpoint, product, amount, _nextRequestPriority++, null);
			// The request is allowed on every graph built so far; before OnLateWorldBecameReady
			// there are none.
			foreach (NetworkGraph graph in graphs)
			{
				request.AllowGraph(graph.prefab);
			}
			_requests.Add(request);
			request.onProductChanged += RequestProductChanged;
			UpdateProductRequests();
			return request;
		}

		public void RemoveRequest(LogisticRequest request)
		{
			_requests.Remove(request);
			UpdateProductRequests();
			DestroyRequest(request);
		}

		void DestroyRequest(LogisticRequest request)
		{
			request.onProductChanged -= RequestProductChanged;
			if (ManagerBehaviour<PooledEntityManager<LogisticRequest>>.instance != null)
			{
				ManagerBehaviour<PooledEntityManager<LogisticRequest>>.instance.ReturnEntity(request);
			}
		}

		void RequestProductChanged(LogisticRequest obj)
		{
			UpdateProductRequests();
		}

		void UpdateProductRequests()
		{
			_productRequestMapping.Clear();
			// Walks backwards, so RemoveAt does not shift entries that have not been visited yet.
			for(int index = _requests.Count - 1; index >= 0; index--)
			{
				LogisticRequest request = _requests[index];
				// ReferenceEquals catches only a true null, not a destroyed Unity object.
				if (object.ReferenceEquals(request.endpoint, null))
				{
					Debug.LogError("Found request with null endpoint!");
					_requests.RemoveAt(index);
					DestroyRequest(request);
					continue;
				}

				// Requests with no product stay in _requests but are left out of the index, so
				// they are never resolved.
				if (object.ReferenceEquals(request.product, null))
				{
					continue;
				}

				_productRequestMapping.GetSafe(request.product).Add(request);
			}

			foreach (var kvp in _productRequestMapping)
			{
				// Ascending by priority value; for example, priorities 2, 0, 1 are resolved in the
				// order 0, 1, 2.
				kvp.Value.Sort((r1, r2) => r1.priority.CompareTo(r2.priority));
			}
		}

		public bool IsEndpointServingAnyRequest(LogisticNetworkEndpoint endpoint, ProductDefinition product)
		{
			// For the local player with logistic requests switched off, no endpoint serves
			// anything.
			if ((object)actor == (object)Player.localPlayer && !GameOptions.logisticRequestsEnabled)
			{
				return false;
			}

			if (!_productRequestMapping.TryGetValue(product, out List<LogisticRequest> requests))
			{
				return false;
			}

			foreach (LogisticRequest request in requests)
			{
				// Only requests of the same owner count, and not the endpoint's own request,
				// fulfilled ones or inactive ones.
				if ((object)endpoint.building.buildingOwner != (object)request.actor)
				{
					continue;
				}

				if (request.endpoint == endpoint)
				{
					continue;
				}

				if (request.fulfilledOrWillBeSoon)
				{
					continue;
				}

				if (!request.active)
				{
					continue;
				}

				LogisticRequest endpointRequest = endpoint.GetRequest(product);
				// The endpoint's own active request wins when its value is lower. For example, own
				// priority 1 against another request at 4 skips that request.
				if (endpointRequest != null && endpointRequest.priority < request.priority && endpointRequest.active)
				{
					continue;
				}

				return true;
			}
			return false;
		}

		public List<LogisticRequest> GetRequests(List<LogisticRequest> preAlloc = null)
		{
			// Results are appended to preAlloc, so existing contents are kept.
			ListPool<LogisticRequest>.GetIfNull(ref preAlloc);
			preAlloc.AddRange(_requests);
			return preAlloc;
		}

		public List<LogisticRequest> GetRequests(ProductDefinition product, List<LogisticRequest> preAlloc = null)
		{
			ListPool<LogisticRequest>.GetIfNull(ref preAlloc);
			if (_productRequestMapping.TryGetValue(product, out List<LogisticRequest> requests))
			{
				preAlloc.AddRange(requests);
			}
			return preAlloc;
		}

		public bool CanIncreaseRequestPriority(LogisticRequest request)
		{
			return TryGetRequestSuccessor(request, out LogisticRequest successor);
		}

		public void IncreaseRequestPriority(LogisticRequest request)
		{
			if (!TryGetRequestSuccessor(request, out LogisticRequest successor))
			{
				return;
			}

			// Swapping the two values keeps the set of priorities unchanged; the index is then
			// re-sorted.
			int tmpPriority = request.priority;
			request.priority = successor.priority;
			successor.priority = tmpPriority;
			UpdateProductRequests();
		}

		public bool CanDecreaseRequestPriority(LogisticRequest request)
		{
			return TryGetRequestPredecessor(request, out LogisticRequest predecessor);
		}

		public void DecreaseRequestPriority(LogisticRequest request)
		{
			if (!TryGetRequestPredecessor(request, out LogisticRequest predecessor))
			{
				return;
			}

			int tmpPriority = request.priority;
			request.priority = predecessor.priority;
			predecessor.priority = tmpPriority;
			UpdateProductRequests();
		}

		public bool TryGetRequestSuccessor(LogisticRequest request, out LogisticRequest successor)
		{
			successor = null;
			if (!_productRequestMapping.TryGetValue(request.product, out List<LogisticRequest> requests))
			{
				// Throws when no request for this product is indexed, for example when the request
				// was never added.
				throw new InvalidOperationException();
			}

			foreach (LogisticRequest potentialSuccessor in requests)
			{
				// The successor has the smallest value above the request's. With priorities 0, 3
				// and 7 and a request at 3, the successor is 7 and the predecessor is 0.
				if (potentialSuccessor.priority <= request.priority)
				{
					continue;
				}

				if (successor == null || potentialSuccessor.priority < successor.priority)
				{
					successor = potentialSuccessor;
				}
			}

			return successor != null;
		}

		public bool TryGetRequestPredecessor(LogisticRequest request, out LogisticRequest predecessor)
		{
			predecessor = null;
			if (!_productRequestMapping.TryGetValue(request.product, out List<LogisticRequest> requests))
			{
				throw new InvalidOperationException();
			}

			foreach (LogisticRequest potentialPredecessor in requests)
			{
				if (potentialPredecessor.priority >= request.priority)
				{
					continue;
				}

				if (predecessor == null || potentialPredecessor.priority > predecessor.priority)
				{
					predecessor = potentialPredecessor;
				}
			}

			return predecessor != null;
		}

		private void Update()
		{
			if (!isReady)
			{
				return;
			}
			// The same gate as IsEndpointServingAnyRequest: the local player's requests are not
			// processed while the option is off.
			if ((object)actor == (object)Player.localPlayer && !GameOptions.logisticRequestsEnabled)
			{
				return;
			}

			_pathCache.UpdatePaths(true);

			// The countdown only runs once the path cache is ready, so resolving never starts on
			// unready paths.
			if (!_pathCache.isReady)
			{
				return;
			}

			_realtimeUpdateDelay = _realtimeUpdateDelay - Time.deltaTime;
			if (_realtimeUpdateDelay > 0)
			{
				return;
			}

			// The full interval is restored rather than carrying over the overshoot below zero.
			_realtimeUpdateDelay = daysToUpdate * ManagerBehaviour<TimeManager>.instance.secondsPerDay;
			ResolveRequests();
		}

		void ResolveRequests()
		{
			foreach (var request in _productRequestMapping)
			{
				// The list is reset per product, so it collects the endpoints of this and all
				// earlier active requests for the same product.
				_forbiddenEndpoints.Clear();
				foreach (LogisticRequest endpoint in request.Value)
				{
					if (!endpoint.active)
					{
						continue;
					}

					_forbiddenEndpoints.Add(endpoint.endpoint);
					// Fulfilled requests still add their endpoint to the forbidden list before
					// being skipped.
					if (endpoint.fulfilledOrWillBeSoon)
					{
						continue;
					}
					_possibleSenders.Clear();
					_connectedUsers.Clear();
					_actions.Clear();

					foreach (Building possibleGraph in endpoint.possibleGraphs)
					{
						// The indexer throws if a request allows a prefab that has no graph.
						NetworkGraph graph = _graphsByPrefab[possibleGraph];
						graph.GetSenders(endpoint.endpoint, endpoint.product, _possibleSenders);
						foreach (LogisticNetworkUser connectedUser in endpoint.endpoint.connectedUsers)
						{
							if (connectedUser.building.prefab == possibleGraph)
							{
								_connectedUsers.Add(connectedUser);
							}
						}
					}
					
					ResolveRequest(endpoint, _forbiddenEndpoints);
					// Lower-priority requests for this product are only resolved once this one succeeded.
					if (!endpoint.fulfilledOrWillBeSoon)
					{
						break;
					}
				}
			}
		}

		void ResolveRequest(LogisticRequest request, List<LogisticNetworkEndpoint> forbiddenEndpoints)
		{
			resolver.ResolveRequest(request, _connectedUsers, _possibleSenders, forbiddenEndpoints, _actions);
			// Every ticket created from this request's actions is attached to the request.
			List<LogisticActionTicketHandle> tickets = _ticketFactory.CreateAndStartTickets(_actions, null);
			foreach (LogisticActionTicketHandle action in tickets)
			{
				request.AddTicket(action);
			}
		}

		void OnDrawGizmos()
		{
			foreach (NetworkGraph graph in this.graphs)
			{
				graph.OnDrawGizmos();
			}
		}
	}
}
