/*
 * Keeps the connectivity networks both as a list marked for savegame handling and as a name
 * lookup. OnWorldPrepared resets both collections, and for a new game it passes every
 * ConnectivityNetwork asset from game data to ConnectivityNetwork.Create. ConnectivityNetworks
 * caches the "Road" and "Rail" networks by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameManagerObject(queue = 90)]
    public class ConnectivityNetworkManager : ManagerBehaviour<ConnectivityNetworkManager>, IWorldPreparedListener {
        [SavegameEntityList]
        public List<ConnectivityNetwork> networkEntities;
        public Dictionary<string, ConnectivityNetwork> networks;

        public ConnectivityNetwork GetNetwork (string name) {
            ConnectivityNetwork network = null;
            networks.TryGetValue(name, out network);
            return network;
        }

        public void Register (ConnectivityNetwork network) {
            // The reference check stops the same object from being listed twice. The name check
            // keeps the first network under a name, so a later network with that name is listed
            // but cannot be looked up by name.
            if (!Utils.ContainsReference(networkEntities, network)) networkEntities.Add(network);
            if (!networks.ContainsKey(network.networkName)) networks.Add(network.networkName, network);
        }

        public void OnWorldPrepared (bool isLoadedFromSavegame) {
            networkEntities = new List<ConnectivityNetwork>();
            networks = new Dictionary<string, ConnectivityNetwork>();
            // A loaded game returns before any assets are created and before instance is assigned
            // here.
            if (isLoadedFromSavegame) return;
            instance = this;
            var dataNetworks = GameData.instance.GetAssetsRO(typeof(ConnectivityNetwork));
            foreach (Object o in dataNetworks) {
                ConnectivityNetwork.Create(o as ConnectivityNetwork);
            }
        }
    }

    public static class ConnectivityNetworks {
        static ConnectivityNetwork _road, _rail;

        public static ConnectivityNetwork Road {
            get {
                // Only a non-null result is cached; until one is found, the lookup runs again on
                // each access. Once cached, the value is never cleared.
                if (_road == null && ConnectivityNetworkManager.instance) _road = ConnectivityNetworkManager.instance.GetNetwork("Road");
                return _road;
            }
        }

        public static ConnectivityNetwork Rail {
            get {
                if (_rail == null && ConnectivityNetworkManager.instance) _rail = ConnectivityNetworkManager.instance.GetNetwork("Rail");
                return _rail;
            }
        }
    }
}
