/*
 * A graph node holding grid coordinates, a tile index, and blocks for up to 12 connections and
 * their costs, which the constructor reserves once from a shared ManagedList; Init sets only
 * position and index, so it never allocates.
 */
namespace ProjectAutomata {
    public class PathfinderGraphNode {
        public const int maxConnectionCount = 12;

        public int x;
        public int y;
        public int index; // index equivalent to Tile ID

        public ManagedListPointer<int> connections;
        public ManagedListPointer<int> costs;

        public PathfinderGraphNode(ManagedList<int> dataStore) {
            connections = dataStore.Allocate(maxConnectionCount);
            costs = dataStore.Allocate(maxConnectionCount);
        }

        public void Init(int x, int y, int index) {
            this.x = x;
            this.y = y;
            this.index = index;
        }
    }
}
