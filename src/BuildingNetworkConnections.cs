/*
 * One named network's connection tiles for a building, as returned by GetConnectionIndices.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public struct BuildingNetworkConnections
    {
        public string network;
        public bool preventDemolish;
        public List<int> tiles;
    }
}
