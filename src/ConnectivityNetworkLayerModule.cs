/*
 * Defines the base class for optional behaviours that sit on the same GameObject as a
 * ConnectivityNetworkLayer and hook into its placement, removal, tile updates, pathfinding,
 * visualization and save data. Awake finds the sibling layer, and the network is reached through
 * that layer. Apart from the abstract Initialize, the base versions do nothing or return a
 * permissive default, such as true, 0, -1 or the cost or state they were given. A subclass
 * overrides only the hooks it needs. Visualization offsets are kept in a two-slot array indexed by
 * VisualizationOffsetType.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata {
    public abstract class ConnectivityNetworkLayerModule : MonoBehaviour {
        public enum VisualizationOffsetType {
            MAIN,
            ADDITIONAL
        }
        /// <summary>
        /// Slot 0 holds the MAIN offset and slot 1 the ADDITIONAL offset, matching the enum values
        /// above; both start at 0 until SetVisualizationStateOffset runs.
        /// </summary>
        protected int[] visualizationStateOffsets = new int[] { 0, 0 };

        /// <summary>
        /// Goes through layer, so it can only be used after Awake has assigned layer.
        /// </summary>
        public ConnectivityNetwork network {
            get { return layer.network; }
        }
        public ConnectivityNetworkLayer layer { get; private set; }
        public virtual int callOrder {
            get { return 0; }
        }

        /// <summary>
        /// Overrides need to call base.Awake, or layer is never assigned and network cannot be
        /// reached.
        /// </summary>
        public virtual void Awake () {
            layer = GetComponent<ConnectivityNetworkLayer>();
        }
        protected virtual void OnDestroy () {}

        public virtual int visualizationBits {
            get { return 0; }
        }
        public virtual int additionalVisualizationBits {
            get { return 0; }
        }
        public virtual void RegisterVisualizationStates (ConnectivityNetworkLayerVisualizations viz) {}
        /// <summary>
        /// Writes both slots together; GetVisualizationStateOffsets reads back the same two slots
        /// in the same order.
        /// </summary>
        public virtual void SetVisualizationStateOffset (int main, int additional) {
            visualizationStateOffsets[(int)VisualizationOffsetType.MAIN] = main;
            visualizationStateOffsets[(int)VisualizationOffsetType.ADDITIONAL] = additional;
        }
        public void GetVisualizationStateOffsets (out int main, out int additional) {
            main = visualizationStateOffsets[(int)VisualizationOffsetType.MAIN];
            additional = visualizationStateOffsets[(int)VisualizationOffsetType.ADDITIONAL];
        }
        /// <summary>
        /// Returning value unchanged leaves the state alone. ConnectivityNetworkLayerVisualizations
        /// feeds each module's result into the next module. In its OR-combining path, returning the
        /// input adds no bits.
        /// </summary>
        public virtual ulong ApplyVisualizationState (ulong value, int tile, ref ulong additional) { return value; }

        /// <summary>
        /// The default accepts every path and gives no error text.
        /// </summary>
        public virtual bool ValidatePathPlacement (List<int> path, out string validationError) {
            validationError = null;
            return true;
        }
        public virtual bool Validate (int from, int to) { return true; }
        public virtual bool ValidateNonAdjacentPathSegment (int tile1, int tile2) { return true; }
        public virtual bool CanConnect (int tile1, int tile2) { return true; }
        public virtual double GetPathCost (List<int> path) { return 0.0; }
        public virtual void OnPrePlacePath (ref List<int> path, ref byte[] connectivity, IActor owner = null) {}
        public virtual void OnPostPlacePath (ref List<int> path, ref byte[] connectivity, IActor owner = null) {}
        public virtual void OnPrePlace (int tile, byte connectivity, IActor owner = null) {}
        public virtual void OnPostPlace (int tile, byte connectivity, IActor owner = null) {}
        public virtual void OnPreRemove (int tile) {}
        public virtual void OnPostRemove (int tile, byte prevConnectivity) {}
        public virtual void OnPreUpdateTile (int tile) {}
        public virtual void OnPostUpdateTile (int tile) {}
        public virtual void OnPreDoUpdateTile (int tile) {}
        public virtual void OnPostDoUpdateTile (int tile) {}
        public virtual void OnPreTileCacheUpdate (int tile) {}
        public virtual void OnPostTileCacheUpdate (int tile) {}
        /// <summary>
        /// The cost hooks receive the cost computed so far and return it unchanged. An override can
        /// raise or lower it for the step from one tile to the next.
        /// </summary>
        public virtual int OnVehiclePathfinderGetCost (int from, int to, int currentCost) { return currentCost; }
        public virtual int OnBuildPathfinderGetCost (int from, int to, int currentCost) { return currentCost; }
        public virtual int OnVehiclePathfinderGetAdditionalCost (int from, int to, int approachedFrom, AStarOpenListNode node, int cost) { return cost; }
        public virtual int OnBuildPathfinderGetAdditionalCost (int from, int to, int approachedFrom, AStarOpenListNode node, int cost) { return cost; }
        public virtual void OnVehiclePathfinderGetAdditionalConnections (int tile, List<int> lst) {}
        public virtual void OnBuildPathfinderGetAdditionalConnections (int tile, List<int> lst) {}
        public virtual void OnPathfinderInitialize () {}
        public virtual bool IsTraversable (int fromX, int fromY, int toX, int toY) { return true; }

        public virtual void Serialize (BinaryWriter writer) {}
        public virtual void Deserialize (BinaryReader reader) {}
        public virtual void AfterSavegameLoad () {}
        /// <summary>
        /// This is the only member every subclass must implement; the flag says whether the world
        /// came from a savegame.
        /// </summary>
        public abstract void Initialize (bool isLoadedFromSavegame);
        public virtual void OnGetMovementCoefficient (int tile, ref float currentCoeff) {}
        public virtual bool Get (int index) { return false; }
        /// <summary>
        /// Returns -1 when not overridden.
        /// </summary>
        public virtual int GetOwner (int tile) { return -1; }
    }
}
