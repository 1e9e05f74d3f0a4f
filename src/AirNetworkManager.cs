/*
 * Models an air network in which every tile counts as part of the network and any two tiles count
 * as connected. Start must run before vehiclePathfinder is read, because until then the property
 * returns null; buildingPathfinder always returns null.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
  public class AirNetworkManager : NetworkManager
  {
    PathfinderInstance _vehiclePathfinder;
    NullPathfinderGraph _vehiclePathfinderGraph;

    public override PathfinderInstance vehiclePathfinder
    {
      get
      {
        return this._vehiclePathfinder;
      }
    }

    public override PathfinderInstance buildingPathfinder
    {
      get
      {
        return null;
      }
    }

    public void Start()
    {
      var pathFinderArguments = new PathfinderArguments();
      pathFinderArguments.options = pathFinderArguments.options |
        PathfinderOptions.MULTITHREADED;

      this._vehiclePathfinderGraph = new NullPathfinderGraph(World.Size, World.Size);
      // The path validator accepts every path, so the pathfinder never rejects a route it has
      // found.
      this._vehiclePathfinder = new PathfinderInstance(Pathfinding.Null, this._vehiclePathfinderGraph, pathFinderArguments, this.ValidatePath);
    }

    private bool ValidatePath(List<int> path)
    {
      return true;
    }

    public override bool At(int index)
    {
      return true;
    }

    public override bool IsConnected(int index1, int index2)
    {
      return true;
    }

    public override int CalculateDistance(List<int> path)
    {
      // Distance is measured straight from the first tile to the second and ignores any later
      // tiles; a path with fewer than two entries throws.
      return (int)Tile.Distance(path[0], path[1]);
    }

  }
}
