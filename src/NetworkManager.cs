/*
 * Abstract base for a tile network. Each instance registers itself with World.Networks under
 * networkName when it awakes, and subclasses supply tile membership, connectivity and the two
 * pathfinders.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class NetworkManager : MonoBehaviour
    {
        [NonLocalizedField]
        public string networkName;

        public abstract PathfinderInstance vehiclePathfinder { get; }

        public abstract PathfinderInstance buildingPathfinder { get; }

        public virtual void Awake()
        {
            World.Networks.Register(networkName, this);
        }

        public abstract bool At(int index);

        public abstract bool IsConnected(int index1, int index2);

        public virtual float GetMovementCoefficient(int tile, IActor actor)
        {
            return 1f;
        }

        /// <summary>
        /// By default distance is the number of tiles in the path, start and end included, so [a,
        /// b, c] gives 3.
        /// </summary>
        public virtual int CalculateDistance(List<int> path)
        {
            return path.Count;
        }
    }
}
