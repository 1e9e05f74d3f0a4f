/*
 * Connection contract for a building. It gives the building's own coordinates and facing, the
 * tiles where it links to networks, and connections filtered by network, tier, input and output.
 * It also returns extra parking or leaving paths and any node in a named network. Position and
 * rotation parameters default to -1 and Direction.Invalid.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public interface IConnectionManager
    {
        int myX { get; }
        int myY { get; }
        Direction myDir { get; }

        List<int> CalculateConnectivityTiles(int x = -1, int y = -1, Direction rotation = Direction.Invalid, bool onlyAdditional = false, string connectivity = null, bool includeInvisible = false, List<int> lst = null);

        IEnumerable<Connection> FindConnectionsForNetwork(string network, int tier = -1, bool inputs = true, bool outputs = true);
        IEnumerable<BuildingNetworkConnections> GetConnectionIndices(int x = -1, int y = -1, Direction rotation = Direction.Invalid, bool includeInvisibleTiles = true, bool onlyAdditional = false);
        ReadOnlyList<Vector3> GetAdditionalPath(string network, AdditionalPathType pathType);
        int GetAnyNodeInNetwork(string networkName);
    }
}
