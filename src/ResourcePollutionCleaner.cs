/*
 * Registers a resource node's tile as a pollution cleaner with the set radius and amount, on
 * ground, water or both, depending on where the node can spawn. Awake records the tile and terrain
 * and hooks node removal. OnLateWorldBecameReady turns the cleaner on if the node can be
 * harvested, and removing the node turns it off. The registered flag makes DisableCleaner remove
 * only what EnableCleaner added.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;
using ProjectAutomata;

using Terrain = ProjectAutomata.PollutionManager.Terrain;
namespace ProjectAutomata
{
    public class ResourcePollutionCleaner : MonoBehaviour, ILateWorldReadyListener
    {
        public float cleanAmount;
        public int radius;

        private ResourceNode node;

        public bool shoudClean
        {
            get => ShouldClean(node);
        }

        public ResourceNode resourceNode
        {
            get => node;
        }

        /// <summary>
        /// Starts with no flags set (0) and gains GROUND and/or WATER in Awake.
        /// </summary>
        public Terrain terrain { get; private set; }

        public List<int> affectedTiles => _affectedTiles;
        private List<int> _affectedTiles = new List<int>();

        private bool registered;
        #region Operations
        void Awake()
        {
            // Lists only the node's own tile; the radius is passed to the manager separately.
            _affectedTiles.Add(Tile.GetIndex(transform.position));

            node = GetComponent<ResourceNode>();

            if (!node)
            {
                Debug.LogError("Could not find resource node. Destroying script");
                Destroy(this);
            }

            if (node.generation.canSpawnOnLand)
            {
                this.terrain |= Terrain.GROUND;
            }
            
            if (node.generation.canSpawnOnWater)
            {
                this.terrain |= Terrain.WATER;
            }


            node.OnRemoved += NodeRemoved;
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            EnableCleaner();
        }

        public void EnableCleaner()
        {
            // Missing or unharvestable nodes are not registered.
            if (shoudClean)
            {
                registered = true;
                PollutionManager.instance.RegisterCleaner(affectedTiles, radius, cleanAmount, terrain);
            }
        }

        public void DisableCleaner()
        {
            if (registered)
            {
                registered = false;
                // Uses the same radius, amount and terrain as the registration, so the removal
                // matches what was added.
                PollutionManager.instance.RemoveCleaner(affectedTiles, radius, cleanAmount, terrain);
            }
        }

        void NodeRemoved(ResourceNode node)
        {
            DisableCleaner();
        }


        public bool ShouldClean(ResourceNode node)
        {
            // Unity's bool conversion treats a destroyed node as false.
            return node && node.canBeHarvested;
        }
        #endregion
    }

}
