/*
 * Keeps the users of one prefab type on a logistics network and a PathCache of paths between each
 * pair of them. Registering a user asks the cache for paths both ways to every earlier user, and
 * deregistering removes them. Sender queries keep users that are not the target, have paths both
 * ways, can provide the product and are enabled. The endpoint variants work from the endpoint's
 * connected users and filter by owner. Initialize has to run first, as it sets the cache and the
 * network used in every path key.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ProjectAutomata
{
    public class NetworkGraph
    {
        private Building _prefab;

        private LogisticNetworkUser _prefabNetworkUser;

        private List<LogisticNetworkUser> _users = new List<LogisticNetworkUser>();

        /// <summary>
        /// Passed to CanProvide when choosing senders; Initialize always overwrites this default.
        /// </summary>
        private bool _ignoreProductRequests = true;

        private PathCache _paths;

        private NetworkManager _network;


        public Building prefab => _prefab;

        public LogisticNetworkUser prefabNetworkUser => _prefabNetworkUser;

        public ReadOnlyList<LogisticNetworkUser> users => new ReadOnlyList<LogisticNetworkUser>(_users);


        public void Initialize(Building prefab, PathCache pathCache, bool ignoreRequests)
        {
            _prefab = prefab;
            _paths = pathCache;
            _ignoreProductRequests = ignoreRequests;

            _prefabNetworkUser = _prefab.GetComponent<LogisticNetworkUser>();

            // A prefab without a LogisticNetworkUser is logged and leaves _network unset.
            if (!_prefabNetworkUser)
            {
                Debug.LogError($"Creating graph for {prefab.buildingName} with no {nameof(LogisticNetworkUser)}!");
                return;
            }

            _network = _prefabNetworkUser.logisticNetwork;
        }


        /// <summary>
        /// Paths to every existing user are requested both ways before the new user is added, so
        /// none is requested from a user to itself. With three users already present, six one-way
        /// entries are asked for.
        /// </summary>
        public void RegisterUser(LogisticNetworkUser user)
        {
            foreach (LogisticNetworkUser otherUser in _users)
            {
                _paths.AddPath(otherUser.logistics, user.logistics, _network);
            }

            _users.Add(user);
        }

        public void DeregisterUser(LogisticNetworkUser user)
        {
            // Removed first so that the loop below never meets the user itself.
            _users.Remove(user);

            foreach (LogisticNetworkUser otherUser in _users)
            {
                _paths.RemovePath(otherUser.logistics, user.logistics, _network);
            }
        }


        /// <summary>
        /// Keeps users other than the target that have found paths both ways to it, can provide the
        /// product and are enabled, and appends them to the given or pooled list.
        /// </summary>
        public List<LogisticNetworkUser> GetSenders(LogisticNetworkUser target, ProductDefinition product, List<LogisticNetworkUser> users = null)
        {
            ListPool<LogisticNetworkUser>.GetIfNull(ref users);

            foreach (LogisticNetworkUser user in _users)
            {
                if (user == target)
                {
                    continue;
                }
                if (!_paths.HasPath(user.logistics, target.logistics, _network) || !_paths.HasPath(target.logistics, user.logistics, _network))
                {
                    continue;
                }
                if (!user.CanProvide(product, _ignoreProductRequests))
                {
                    continue;
                }
                if (!IsEnabled(user))
                {
                    continue;
                }
                users.Add(user);
            }

            return users;
        }


        /// <summary>
        /// Runs the per-user query from each connected user that shares the endpoint's owner and is
        /// connected to its owner. It keeps senders with that same owner and skips ones already
        /// listed.
        /// </summary>
        public List<LogisticNetworkUser> GetSenders(LogisticNetworkEndpoint endpoint, ProductDefinition product, List<LogisticNetworkUser> users = null)
        {
            ListPool<LogisticNetworkUser>.GetIfNull(ref users);

            List<LogisticNetworkUser> receivers = ListPool<LogisticNetworkUser>.Get();
            foreach (LogisticNetworkUser user in endpoint.connectedUsers)
            {
                if (!object.ReferenceEquals(user.building.buildingOwner, endpoint.building.buildingOwner))
                {
                    continue;
                }
                if (!user.IsConnectedToOwner())
                {
                    continue;
                }
                // GetSenders appends, so the scratch list is emptied for each connected user.
                receivers.Clear();
                GetSenders(user, product, receivers);
                foreach (LogisticNetworkUser receiver in receivers)
                {
                    if (!object.ReferenceEquals(receiver.building.buildingOwner, endpoint.building.buildingOwner))
                    {
                        continue;
                    }
                    if (!users.Contains(receiver))
                    {
                        users.Add(receiver);
                    }
                }
            }

            ListPool<LogisticNetworkUser>.Return(receivers);

            return users;
        }

        /// <summary>
        /// Returns the first connected user built from this graph's prefab, in the order
        /// endpoint.connectedUsers yields them.
        /// </summary>
        public bool TryGetInRange(LogisticNetworkEndpoint endpoint, out LogisticNetworkUser found)
        {
            found = null;

            foreach (LogisticNetworkUser user in endpoint.connectedUsers)
            {
                if (user.building.prefab == prefab)
                {
                    found = user;
                    return true;
                }
            }

            return false;
        }

        public bool TryGetPath(LogisticNetworkUser from, LogisticNetworkUser to, out List<int> path)
        {
            return _paths.TryGetPath(from.logistics, to.logistics, _network, out path);
        }

        /// <summary>
        /// Copies every connected user with no filtering.
        /// </summary>
        public List<LogisticNetworkUser> GetUsersInRange(LogisticNetworkEndpoint endpoint, List<LogisticNetworkUser> users = null)
        {
            ListPool<LogisticNetworkUser>.GetIfNull(ref users);

            foreach (LogisticNetworkUser user in endpoint.connectedUsers)
            {
                users.Add(user);
            }

            return users;
        }

        /// <summary>
        /// Keeps same-owner, enabled users whose transport has a path to the endpoint on their
        /// endpoint network. This uses the user's own transport rather than this graph's path
        /// cache.
        /// </summary>
        public List<LogisticNetworkUser> GetConnectedUsers(LogisticNetworkEndpoint endpoint, List<LogisticNetworkUser> users = null)
        {
            ListPool<LogisticNetworkUser>.GetIfNull(ref users);

            foreach (LogisticNetworkUser user in endpoint.connectedUsers)
            {
                if (!object.ReferenceEquals(user.building.buildingOwner, endpoint.building.buildingOwner))
                {
                    continue;
                }
                if (!IsEnabled(user))
                {
                    continue;
                }
                if (!user.transport.HasPath(endpoint.logistics, user.endpointNetwork))
                {
                    continue;
                }
                users.Add(user);
            }

            return users;
        }


        private bool IsEnabled(LogisticNetworkUser u)
        {
            return u.building.IsStateFlagSet(BuildingStateFlags.UserEnabled);
        }


        public void UpdateGraph()
        {
            // Each path still passes PathCache's cooldown check, so recalculation may not happen
            // on this call.
            _paths.UpdatePaths(true);
        }

        /// <summary>
        /// Same two-way test that GetSenders applies.
        /// </summary>
        public bool AreConnected(LogisticNetworkUser first, LogisticNetworkUser second)
        {
            return _paths.HasPath(first.logistics, second.logistics, _network)
                && _paths.HasPath(second.logistics, first.logistics, _network);
        }

        /// <summary>
        /// Visits each unordered pair once and tests only the i-to-j direction.
        /// </summary>
        public void OnDrawGizmos()
        {
            for (int i = 0; i < _users.Count-1; i++)
            {
                for (int j = i+1; j < _users.Count; j++)
                {
                    if (_paths.HasPath(_users[i].logistics, _users[j].logistics, _network))
                    {
                        Gizmos.DrawLine(_users[i].building.transform.position + Vector3.up, _users[j].building.transform.position + Vector3.up);
                    }
                }
            }
        }
    }
}
