using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProjectAutomata
{
    /// <summary>
    /// Tiles are int indices. Both find methods may return null when no path exists, so check the
    /// result before use. A null previousPaths means there are no earlier paths to avoid.
    /// </summary>
    public interface IAiPlayerPathfinder
    {
        /// <summary>
        /// Finds a path between two tiles.
        /// </summary>
        /// <param name="start">Start tile.</param>
        /// <param name="target">End tile.</param>
        /// <param name="actor">Actor to which the path belongs to.</param>
        /// <param name="blockedTiles">Tiles that should not be considered.</param>
        /// <param name="previousPaths">
        /// Other paths to take into account, so that the path doesn't
        /// pass over the same tiles twice.
        /// </param>
        /// <returns>Path between start and target tiles. Can be null no such path exists.</returns>
        Path FindPath(int start, int target, IActor actor, List<int> blockedTiles, List<Path> previousPaths = null);

        /// <summary>
        /// Finds a path between a tile and the nearest state road.
        /// </summary>
        /// <remarks>
        /// The end of the path will be an input node of any state road.
        /// </remarks>
        /// <param name="start">Start tile.</param>
        /// <param name="actor">Actor to which the path belongs to.</param>
        /// <param name="blockedTiles">Tiles that should not be considered.</param>
        /// <param name="previousPaths">
        /// Other paths to take into account, so that the path doesn't
        /// pass over the same tiles twice.
        /// </param>
        /// <returns>Path between tile and any state road. Can be null no such path exists.</returns>
        Path FindPathToStateRoad(int start, IActor actor, List<int> blockedTiles, List<Path> previousPaths = null);

        /// <summary>
        /// Validate if a path can be placed:
        /// i.e. no tiles are water, slope, nor occupied.
        /// </summary>
        /// <param name="tiles">Tiles of the path to be checked.</param>
        /// <returns>True if tiles can be placed as a path.</returns>
        bool ValidatePathPlacement(List<int> tiles);
    }
}
