/*
 * Adapts one tile of a ConnectivityNetwork to the demolish interfaces. Instances come from a
 * static pool. Init binds the network and tile, looks up the tile's visualization and records each
 * child MeshRenderer's shared material. Highlighting swaps those renderers to the demolish
 * material, and un-highlighting puts the recorded materials back. OnDemolish removes the tile from
 * the network's reality layer, and DestroyDemolishable hands the instance back to the pool.
 * Equality depends only on the network and tile index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class ConnectivityDemolishable : IDemolishable, IDemolishableRenderer
    {
        private ConnectivityNetwork _network;
        private int _tileIndex;
        /// <summary>
        /// Maps each renderer under the visualization to the material it had when Init ran.
        /// OnDisableHighlight reads this map to undo the highlight.
        /// </summary>
        private Dictionary<MeshRenderer, Material> materialBackup = new Dictionary<MeshRenderer, Material>();

        public GameObject visualization;
        public double refundAmount { get { return 0d; } } // Connectivity nodes have no refund amount since they can not be bought
        GameObject IDemolishable.visualization { get { return visualization; } }
        public bool requiresPopup => false;
        /// <summary>
        /// Any network name other than "Roads" gets the rail sound.
        /// </summary>
        public string demolishSound => _network.networkName == "Roads" ? "DemolishRoad" : "DemolishRail";
        public Transform transform => visualization.transform;
        public IDemolishableRenderer demolishableRenderer => this;

        private void OnReturnToPool()
        {
            OnDisableHighlight();
        }

        public void Init(ConnectivityNetwork network, int tileIndex)
        {
            _network = network;
            _tileIndex = tileIndex;

            visualization = _network.realityLayer.viz.GetVisualization(_tileIndex);
            // Pooled instances are reused, so renderers recorded for a previous tile have to be
            // dropped here.
            materialBackup.Clear();
            List<MeshRenderer> renderers = ListPool<MeshRenderer>.Get();
            visualization.GetComponentsInChildren<MeshRenderer>(renderers);
            foreach (MeshRenderer rend in renderers)
            {
                materialBackup.Add(rend, rend.sharedMaterial);
            }
            ListPool<MeshRenderer>.Return(renderers);
        }

        public void OnDemolish(IActor demolisher)
        {
            _network.realityLayer.Remove(_tileIndex);
        }

        public void OnEnableHighlight()
        {
            List<MeshRenderer> renderers = ListPool<MeshRenderer>.Get();
            visualization.GetComponentsInChildren<MeshRenderer>(renderers);
            foreach (MeshRenderer rend in renderers)
            {
                // Setting sharedMaterial swaps the material reference without creating a
                // per-renderer material instance.
                rend.sharedMaterial = DemolishBuildMode.instance.demolishMaterial;
            }
            ListPool<MeshRenderer>.Return(renderers);
        }

        public void OnDisableHighlight()
        {
            List<MeshRenderer> renderers = ListPool<MeshRenderer>.Get();
            visualization.GetComponentsInChildren<MeshRenderer>(renderers);
            foreach (MeshRenderer rend in renderers)
            {
                // Each renderer found here must already have been recorded by Init, because the
                // dictionary indexer throws for a key it does not hold.
                rend.sharedMaterial = materialBackup[rend];
            }
            ListPool<MeshRenderer>.Return(renderers);
        }

        #region Implimenting IDemolishableRenderer
        public void UpdateHighlightRenderer()
        {

        }
        #endregion

        public void DestroyDemolishable()
        {
            pool.Return(this);
        }
        #region Find/Create Demolishable Database
        /// <summary>
        /// The pool is given PoolCreate and PoolReturn as its callbacks. PoolReturn un-highlights
        /// an instance as it goes back, so a reused instance never starts out tinted.
        /// </summary>
        public static ObjectPool<ConnectivityDemolishable> pool = new ObjectPool<ConnectivityDemolishable>(PoolCreate, PoolReturn);

        private static ConnectivityDemolishable PoolCreate()
        {
            return new ConnectivityDemolishable();
        }

        private static void PoolReturn(ConnectivityDemolishable obj)
        {
            obj.OnReturnToPool();
        }



        #endregion

        #region Dictionary required


        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is ConnectivityDemolishable)) return false;

            ConnectivityDemolishable other = (ConnectivityDemolishable)obj;
            // Two separate instances for the same tile of the same network compare equal. Lookups
            // therefore find an entry no matter which pooled object was used to add it.
            return other._tileIndex == this._tileIndex && other._network == this._network;
        }

        public override int GetHashCode()
            => Utils.CombineHashCodes(_network != null ? _network.GetHashCode() : 0, _tileIndex.GetHashCode());
        #endregion
    }
}
