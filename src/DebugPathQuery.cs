/*
 * Serializable named pathfinding request from a start tile to an end tile, with arguments.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public struct DebugPathQuery
    {
        public string name;
        public int start;
        public int end;
        public PathfinderArguments args;
    }
}
